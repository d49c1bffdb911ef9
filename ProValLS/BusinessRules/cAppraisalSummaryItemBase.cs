/*
 * Holds the display settings of one appraisal summary item as PropID-tagged answers (alignment,
 * format, question, tooltip and visibility), plus a Guid identifier.
 */
using System.Reflection;
using DRABETRO.BL.Core;
using System.Windows;
using System;

namespace ProValLS.BusinessRules
{
    public class cAppraisalSummaryItemBase : cProValBase
    {
        public cAppraisalSummaryItemBase(ICalculator parent, int propID) : this(parent, null, propID)
        {

        }

        public cAppraisalSummaryItemBase(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            // Every item starts visible. The shorter constructor also reaches this line, passing a
            // null parent property.
            Visible.SetValue(true);
        }

        public Guid ID { get; set; }

        [PropID(6674)]
        public AnswerLight<TextAlignment> Alignment { get; internal set; }

        [PropID(6673)]
        public AnswerLight<string> Format { get; internal set; }

        [PropID(6675)]
        public AnswerLight<string> Question { get; internal set; }

        [PropID(6677)]
        public AnswerLight<string> ToolTip { get; internal set; }

        [PropID(6676)]
        public AnswerLight<bool> Visible { get; internal set; }
    }
}
