/*
 * Defines a single subsidy entry: a source name, a per-unit or total type, a value, an amount, the
 * year it runs to and whether it is fixed. A new entry gets a fresh ID, the per-unit type and the
 * source Other. It takes its Value and Amount settings from the unit grant input question. Changes
 * to IsFixed are raised again as a PropertyChanged for IsFixed on the entry itself.
 */
using Interfaces;
using DRABETRO.BL.Core;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using SelleRia;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Subsidy per unit / Total.
    /// </summary>
    public class cSubsidyValue : cProValBase
    {
        cSubsidyValues SS;
        public cSubsidyValue(ICalculator parent, int propID) : this(parent, (PropertyInfo)null, propID) { }

        public cSubsidyValue(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            SS = parent as cSubsidyValues;

            // The parent must be a cSubsidyValues; any other parent, including null, throws.
            if (SS == null)
                throw new ArgumentException(@"I expected ""parent"" to be a cSubsidyValues.");

            ID.SetValue(Guid.NewGuid());
            Type.SetValue(PER_UNIT);
            Source.SetValue(International.LocalisedWithComment("Other", ""));

            // Value and Amount are both configured from the same question, so they share its
            // settings.
            IQuestion grantQ = AllQuestionData["UnitType.UnitGrantInput"];

            SetProperties(Value, grantQ);
            SetProperties(Amount, grantQ);
            IsFixed.Value.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFixed)));
        }

        /// <summary>
        /// Raised with the answer's name when the subsidy is fixed or freed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [PropID(6433)]
        public AnswerLight<Guid> ID { get; internal set; }

        [PropID(6434)]
        public Answer<string> Source { get; internal set; }

        [PropID(6435)]
        public Answer<string> Type { get; internal set; }

        [PropID(6436)]
        public Answer<decimal> Value { get; internal set; }

        [PropID(6437)]
        public Answer<decimal> Amount { get; internal set; }

        [PropID(6438)]
        public Answer<short?> ToYear { get; internal set; }

        [PropID(6439)]
        public AnswerLight<bool> IsFixed { get; internal set; }
        /// <summary>
        /// Always true; nothing is checked.
        /// </summary>
        public bool CanBeSetAside
        {
            get
            {
                // do not need a formula here whatsoever.
                return true;
            }
        }

        /// <summary>
        /// Renders the entry as Source/Type:ToYear = Value, with an empty ToYear when it has no
        /// value.
        /// </summary>
        public override string ToString()
        {
            return $"{Source.GetValue()}/{Type.GetValue()}:{ToYear.GetValue()} = {Value.GetValue()}";
        }
    }
}
