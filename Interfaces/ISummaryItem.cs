/*
 * A summary item that names two numerator and two divisor questions, a custom function, display
 * text, a report name, a number format and a show flag; its section and order are read-only.
 */
using System;

namespace Interfaces
{
    public interface ISummaryItem
    {
        Guid siID { get; }
        string siNumerator1QuestionName { get; set; }
        string siNumerator2QuestionName { get; set; }
        string siDivisor1QuestionName { get; set; }
        string siDivisor2QuestionName { get; set; }
        string siCustomFunction { get; set; }
        string siDisplay { get; set; }
        string siReportName { get; set; }
        bool siShow { get; set; }
        string siNumberFormat { get; set; }

        // ========================

        string siSectionName { get; }
        short siOrder { get; }
    }
}
