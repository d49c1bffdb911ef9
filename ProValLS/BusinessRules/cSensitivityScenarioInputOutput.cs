/*
 * A collection of result items that also carries its own settings: the question it tracks, a
 * variation, lower and upper bounds, and whether the values are percentages.
 */
using Interfaces;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cSensitivityScenarioInputOutput : ThreadSafeCollection<cSensitivityScenarioInputOutputItem>
    {
        public enum Props
        {
            ID = 1113111,
            Question = 1113112,
            Variation = 1113113,
            LowerBound = 1113114,
            UpperBound = 1113115,
            IsPercentage = 1113116
        }

        #region Constructors
        /// <summary>
        /// Passes null for the parent property, and this is the only constructor, so the class can
        /// only be created from a parent alone.
        /// </summary>
        public cSensitivityScenarioInputOutput(ICalculator parent)
            : base(parent, null)
        {
        }
        #endregion //COnstructors

        [PropID((int)Props.ID)]
        public AnswerLight<Guid> ID { get; internal set; }

        [PropID((int)Props.Question)]
        public AnswerLight<IQuestion> Question { get; internal set; }

        [PropID((int)Props.Variation)]
        public AnswerLight<double?> Variation { get; internal set; }

        [PropID((int)Props.IsPercentage)]
        public AnswerLight<bool> IsPercentage { get; internal set; }

        /// <summary>
        /// The bounds are declared after IsPercentage even though their ids come first in Props;
        /// the PropID attribute, not declaration order, links each property to its id.
        /// </summary>
        [PropID((int)Props.LowerBound)]
        public AnswerLight<double?> LowerBound { get; internal set; }

        [PropID((int)Props.UpperBound)]
        public AnswerLight<double?> UpperBound { get; internal set; }
    }
}
