/*
 * One row of sensitivity output: a header and the nullable values ValueMinusOne, Value and
 * ValuePlusOne, each paired with its own format string. The item also keeps a typed link to the
 * input/output collection that owns it.
 */
using Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRABETRO.BL.Core;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cSensitivityScenarioInputOutputItem : CalculatorBase
    {
        #region Constructors
        public cSensitivityScenarioInputOutputItem(cSensitivityScenarioInputOutput parent)
            : base(parent)
        {
            // Kept alongside the base parent so the owner can be reached as a
            // cSensitivityScenarioInputOutput; this is the only place it is set.
            _Parent_ = parent;
        }



        #endregion //Constructors


        #region Answers

        public enum Props
        {
            ID = 1123211,
            ValueMinusOne = 1123212,
            Value = 1123213,
            ValuePlusOne = 1123214,
            ValueMinusOneFormat = 1123215,
            ValueFormat = 1123216,
            ValuePlusOneFormat = 1123217,
            Header = 1123218,
        }

        /// <summary>
        /// Excluded from XML and JSON output, so serialized items carry no link back to their
        /// owner.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public cSensitivityScenarioInputOutput _Parent_ { get; private set; }

        [PropID((int)Props.Header)]
        public AnswerLight<string> Header { get; internal set; }

        [PropID((int)Props.ValueMinusOne)]
        public AnswerLight<double?> ValueMinusOne { get; internal set; }

        [PropID((int)Props.Value)]
        public AnswerLight<double?> Value { get; internal set; }

        [PropID((int)Props.ValuePlusOne)]
        public AnswerLight<double?> ValuePlusOne { get; internal set; }

        [PropID((int)Props.ValueMinusOneFormat)]
        public AnswerLight<string> ValueMinusOneFormat { get; internal set; }

        [PropID((int)Props.ValueFormat)]
        public AnswerLight<string> ValueFormat { get; internal set; }

        [PropID((int)Props.ValuePlusOneFormat)]
        public AnswerLight<string> ValuePlusOneFormat { get; internal set; }

        /// <summary>
        /// Adds nothing to the base step, so items are written exactly as CalculatorBase writes
        /// them.
        /// </summary>
        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            base.Serialize(writer);
        }

        #endregion //Answers
    }
}
