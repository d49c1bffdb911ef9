/*
 * Describes one row of a summary: display text, a report name, an untyped value and its format. It
 * also has a visibility flag, which is set to true on every new row. ID is a plain Guid property,
 * not one of the numbered answers.
 */
using DRABETRO.BL.Core;
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cSummaryBaseItem : cProValBase
    {
        public Guid ID { get; set; }
        public cSummaryBaseItem(ICalculator parent, int propID) : this(parent, (PropertyInfo)null, propID) { }
        public cSummaryBaseItem(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            IsVisible.SetValue(true);
        }

        [PropID(6440)]
        public AnswerLight<string> Display { get; internal set; }

        [PropID(6444)]
        public AnswerLight<string> ReportName { get; internal set; }

        [PropID(6442)]
        public AnswerLight<object> Value { get; internal set; }

        [PropID(6443)]
        public AnswerLight<string> Format { get; internal set; }

        [PropID(6441)]
        public AnswerLight<bool> IsVisible { get; internal set; }
    }
}
