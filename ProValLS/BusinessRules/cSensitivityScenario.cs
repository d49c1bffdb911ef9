/*
 * A named sensitivity scenario with a Guid, a type, input and output collections, product types
 * and a computing flag. Each answer is tied to its Props number through PropID.
 */
using Interfaces;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using Maths = Microsoft.VisualBasic.Financial;

namespace ProValLS.BusinessRules
{
    public class cSensitivityScenario : CalculatorBase
    {
        /// <summary>
        /// A plain field outside the PropID answers; it starts as true for every new scenario.
        /// </summary>
        public bool IsActive = true;
        /// <summary>
        /// Each member supplies the PropID of the answer with the same name, so this enum and the
        /// attributes below must change together.
        /// </summary>
        public enum Props
        {
            ID = 1112111,
            Name = 1112112,
            Type = 1112113,
            Inputs = 1112114,
            Outputs = 1112115,
            ProductTypes = 1112116,
            IsComputing = 1112117
        }

        #region Constructors
        public cSensitivityScenario(ICalculator parent)
            : base(parent)
        {

        }
        #endregion //Constructors

        #region Answers

        [PropID((int)Props.ID)]
        public AnswerLight<Guid> ID { get; internal set; }

        [PropID((int)Props.Name)]
        public AnswerLight<string> Name { get; internal set; }

        [PropID((int)Props.Type)]
        public AnswerLight<SensitivityScenarioTypes> Type { get; internal set; }

        /// <summary>
        /// Inputs and Outputs share one collection type; only their PropID tells them apart.
        /// </summary>
        [PropID((int)Props.Inputs)]
        public cSensitivityScenarioInputOutputs Inputs { get; internal set; }

        [PropID((int)Props.Outputs)]
        public cSensitivityScenarioInputOutputs Outputs { get; internal set; }

        [PropID((int)Props.ProductTypes)]
        public cSensitivityScenarioProductTypes ProductTypes { get; internal set; }

        [PropID((int)Props.IsComputing)]
        public AnswerLight<bool> IsComputing { get; internal set; }

        


        #endregion //Answers
    }
}
