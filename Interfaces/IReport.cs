/*
 * A report definition with HTML and Excel XSLT texts, an SQL query, and minimum and maximum counts
 * of selected appraisals. It also holds settable compiled transformers and checked and compiling
 * flags.
 */
using System;
using System.Xml.Xsl;

namespace Interfaces
{
    public interface IReport
    {
        string rName { get; }

        Guid? rParentID { get; }

        Guid rID { get; }

        int rMinimumSelectedAppraisalCount { get; }

        int rMaximumSelectedAppraisalCount { get; }

        byte rType { get; }

        bool IsChecked { get; set; }

        bool IsCompiling { get; set; }

        bool rReadOnly { get; }

        string XsltHtml { get; }

        string XsltExcel { get; }

        string rSqlQuery { get; }

        string TagName { get; }

        /// <summary>
        /// Both transformers are settable, so a compiled XslCompiledTransform can be stored on the
        /// report and reused.
        /// </summary>
        XslCompiledTransform HtmlTransformer { get; set; }

        XslCompiledTransform ExcelTransformer { get; set; }

        // ========================

        bool HasHtmlReport { get; }

        bool HasExcelReport { get; }

        string Name { get; }
    }
}
