using System;
using System.IO;
using System.Xml;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// The writer behind <see cref="ISerializable.Serialize"/>: elements and attributes,
    /// in the form that <see cref="DRABETRO_XmlReader"/> reads back.
    /// </summary>
    public class DRABETRO_XmlWriter : IDisposable
    {
        /// <summary>
        /// With no declaration and Auto conformance, a fragment with several top-level elements can
        /// be written. Character checking is off to match the reader.
        /// </summary>
        private static readonly XmlWriterSettings settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            ConformanceLevel = ConformanceLevel.Auto,
            CheckCharacters = false
        };

        private XmlWriter _writer;

        public DRABETRO_XmlWriter(TextWriter output)
        {
            _writer = XmlWriter.Create(output, settings);
        }

        /// <summary>
        /// Write each answer's current value as its default value too.
        /// </summary>
        public bool SerialiseAsDefault { get; set; }

        public void WriteStartDocument()
        {
            _writer.WriteStartDocument();
        }

        public void WriteEndDocument()
        {
            _writer.WriteEndDocument();
        }

        public void WriteStartElement(string name)
        {
            // Characters not allowed in XML names are escaped, e.g. "a b" becomes "a_x0020_b". The
            // reader's Name undoes this with DecodeName.
            _writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
        }

        public void WriteEndElement()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// The values come sanitised (<see cref="HelperFuncs.Sanitise"/>): they are written as they are.
        /// </summary>
        public void WriteAttributeString(string name, string value)
        {
            _writer.WriteStartAttribute(XmlConvert.EncodeLocalName(name));
            // Nothing is escaped here, so a quote or '<' in value reaches the output as is. Null
            // gives an empty attribute.
            _writer.WriteRaw(value ?? string.Empty);
            _writer.WriteEndAttribute();
        }

        public void WriteAttribute(string name, object value)
        {
            // Invariant culture keeps 1.5 as "1.5" whatever the thread culture.
            WriteAttributeString(name, HelperFuncs.Sanitise(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value), true));
        }

        public void WriteRaw(string data)
        {
            _writer.WriteRaw(data);
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                // CloseOutput is left at its default, so the TextWriter stays open for the caller.
                _writer.Flush();
                _writer.Dispose();
                _writer = null;
            }
        }
    }
}
