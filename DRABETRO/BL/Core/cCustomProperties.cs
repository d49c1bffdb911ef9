/*
 * Keeps named answers in a dictionary and takes a lock on that dictionary for every access. During
 * SAX reading, each element name gets the answer already stored under that name, or a new text
 * answer that is stored first. When writing, a snapshot of the entries is taken and each answer is
 * written under its own name. Dispose disposes every answer and empties the map before the base
 * class disposes.
 */
using System.Collections.Generic;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// The answers that a calculator holds by name rather than as properties (custom questions).
    /// Each is written as an element of its name, and read back as a text answer.
    /// </summary>
    public class cCustomProperties : CalculatorBase
    {
        /// <summary>
        /// Keyed by element name; the same name read twice gives the same answer object.
        /// </summary>
        private readonly Dictionary<string, AnswerLightBase> _answers = new Dictionary<string, AnswerLightBase>();

        public cCustomProperties(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public int Count
        {
            get { lock (_answers) return _answers.Count; }
        }

        public bool ContainsKey(string name)
        {
            lock (_answers)
                return _answers.ContainsKey(name);
        }

        /// <summary>
        /// Gives null for an unknown name, because TryGetValue leaves the out value at its default.
        /// </summary>
        public AnswerLightBase GetAnswer(string name)
        {
            AnswerLightBase answer;
            lock (_answers)
                _answers.TryGetValue(name, out answer);
            return answer;
        }

        /// <summary>
        /// An existing name is overwritten, not rejected as Dictionary.Add would do.
        /// </summary>
        public void AddNew(string name, AnswerLightBase answer)
        {
            lock (_answers)
                _answers[name] = answer;
        }

        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            KeyValuePair<string, AnswerLightBase>[] answers;
            // Copying under the lock lets the writing run without holding it, and the loop never
            // enumerates the live dictionary.
            lock (_answers)
                answers = new List<KeyValuePair<string, AnswerLightBase>>(_answers).ToArray();
            foreach (KeyValuePair<string, AnswerLightBase> entry in answers)
                entry.Value.Serialize(writer, entry.Key);
        }

        public override ICalculatorBase saxDeserialiseElement(string name)
        {
            AnswerLightBase answer = GetAnswer(name);
            // An unknown name becomes a string answer of the custom-question unit type, so the
            // element's content is read back as text.
            if (answer == null)
            {
                answer = new AnswerLight<string>(this, null, (int)Props.UnitType_CustomQuestion);
                AddNew(name, answer);
            }
            return answer;
        }

        public override void Dispose()
        {
            // Disposing and clearing happen under one lock, so no lookup sees an answer that is
            // disposed but still stored.
            lock (_answers)
            {
                foreach (AnswerLightBase answer in _answers.Values)
                    answer.Dispose();
                _answers.Clear();
            }
            base.Dispose();
        }
    }
}
