using System;
using System.IO;
using System.Xml;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// The SAX-style reader behind the <see cref="ICalculatorBase"/> saxDeserialise… members:
    /// it walks the XML that <see cref="DRABETRO_XmlWriter"/> writes and hands each attribute,
    /// element and text to the object that the element stands for.
    /// </summary>
    public class DRABETRO_XmlReader : IDisposable
    {
        private XmlReader _reader;

        public DRABETRO_XmlReader(TextReader input)
        {
            // Whitespace and comments are dropped so only real text reaches saxDeserialiseContent.
            // Character checking is off to match the writer's settings.
            _reader = XmlReader.Create(input, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, CheckCharacters = false });
        }

        /// <summary>Name of the current element or attribute.</summary>
        public string Name { get { return XmlConvert.DecodeName(_reader.LocalName); } }

        /// <summary>Value of the current attribute or text.</summary>
        public string Value { get { return _reader.Value; } }

        public bool MoveToFirstAttribute()
        {
            return _reader.MoveToFirstAttribute();
        }

        public bool MoveToNextAttribute()
        {
            return _reader.MoveToNextAttribute();
        }

        /// <summary>
        /// Moves past the current element and all it holds.
        /// </summary>
        public void SkipElement()
        {
            _reader.MoveToElement();
            _reader.Skip();
        }

        /// <summary>
        /// Moves to the next element start; false at the end of the document.
        /// </summary>
        internal bool MoveToElementStart()
        {
            // After an attribute walk the reader sits on an attribute node. Going back to its
            // element lets the check below see it.
            if (_reader.NodeType == XmlNodeType.Attribute)
                _reader.MoveToElement();
            if (_reader.NodeType == XmlNodeType.Element)
                return true;
            while (_reader.Read())
                if (_reader.NodeType == XmlNodeType.Element)
                    return true;
            return false;
        }

        /// <summary>
        /// Reads the element the reader stands on into <paramref name="target"/>: its attributes
        /// through saxDeserialiseAttribute, its text through saxDeserialiseContent and each child
        /// element into the object that saxDeserialiseElement gives for it (skipped when none).
        /// A child that is an <see cref="ICalculator"/> reads its element itself through Deserialize.
        /// </summary>
        internal void ReadElement(ICalculatorBase target)
        {
            // With no element left, the target is left untouched.
            if (!MoveToElementStart())
                return;

            // This is read before moving onto the attributes, since on an attribute node
            // IsEmptyElement is false.
            bool isEmpty = _reader.IsEmptyElement;
            if (_reader.MoveToFirstAttribute())
            {
                do
                {
                    // An attribute the target does not take is only logged, and reading goes on.
                    if (!target.saxDeserialiseAttribute(Name, _reader.Value))
                        HelperFuncs.Writeline(string.Format("Attribute '{0}' not read by {1}", Name, target));
                } while (_reader.MoveToNextAttribute());
                _reader.MoveToElement();
            }

            // Steps into the content. A self-closed element has no end tag, so this already moves
            // past it.
            _reader.Read();
            if (isEmpty)
                return;

            // Every child branch consumes its own end tag, so the first end tag met here is this
            // element's. EOF stops the loop on a cut-off document.
            while (_reader.NodeType != XmlNodeType.EndElement && !_reader.EOF)
            {
                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ICalculatorBase child = target.saxDeserialiseElement(Name);
                        if (child == null || child.saxIgnoreMe())
                            SkipElement();
                        else if (child is ICalculator)
                        {
                            (child as ICalculator).Deserialize(this);
                        }
                        else
                            ReadElement(child);
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        target.saxDeserialiseContent(_reader.Value);
                        _reader.Read();
                        break;
                    default:
                        // Other node kinds, such as processing instructions, are stepped over.
                        _reader.Read();
                        break;
                }
            }
            // Consumes this element's end tag, leaving the caller on the next sibling.
            _reader.Read();
        }

        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }
    }
}
