/*
 * Calculator object holding one Int16 answer, ToYear, which the constructor sets to
 * Helper.MAX_LTCF_YEARS. The year-panel section creates one per row and binds it two-way between
 * the panel's ToValue and a ToYear entry's Year.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using ProValLS.BusinessRules;
using Helper = ProValLS.BusinessRules.Helper;

namespace ProValPlugin
{
    public class ToYearValueDummyObject : CalculatorBase
    {
        public const Int32 _PropID = 39898433;

        /// <summary>
        /// Public list of nullable Int16 answers.
        /// </summary>
        public List<Answer<Nullable<Int16>>> _answers = new List<Answer<Nullable<System.Int16>>>();

        public ToYearValueDummyObject(ICalculator parent)
            : base(parent)
        {
            this.ToYear.SetValue((short)Helper.MAX_LTCF_YEARS);
        }

        [PropID(_PropID)]
        public Answer<Int16> ToYear { get; internal set; }

        public override String ToString()
        {
            return string.Format("ToYear - {0}", this.ToYear.GetValue());
        }
    }
}
