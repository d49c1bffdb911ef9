/*
 * Calculator object holding two string answers, Source and Type, each tagged with its own PropID
 * constant. ToString joins their values as "Source/Type". Each ID has a DependsOn-tagged method,
 * and both methods have empty bodies.
 */
using DRABETRO.BL.Core;
using System;


namespace ProValPlugin
{
    public class SubsidyValueDummyObject : CalculatorBase
    {
        /// <summary>
        /// Property IDs that link the PropID attributes to the DependsOn attributes below.
        /// </summary>
        public const Int32 Prop_SourceID = 36899433;
        public const Int32 Prop_TypeID = 36899435;
        public SubsidyValueDummyObject(ICalculator parent)
            : base(parent)
        {
        }

        [PropID(Prop_SourceID)]
        public Answer<String> Source { get; internal set; }

        [PropID(Prop_TypeID)]
        public Answer<String> Type { get; internal set; }

        [DependsOn(Prop_SourceID)]
        public void SourceChanged()
        {
        }

        [DependsOn(Prop_TypeID)]
        public void TypeChanged()
        {
        }

        public override String ToString()
        {
            return string.Format("{0}/{1}", this.Source.GetValue(), this.Type.GetValue());
        }

        public QueueNode QueueNode_SourceChanged { get; set; }

        public QueueNode QueueNode_TypeChanged { get; set; }
    }
}
