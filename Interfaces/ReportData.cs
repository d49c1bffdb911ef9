/*
 * Reads report definitions from an XML file and turns each report element into a ReportData
 * object, filling its properties from the element's attributes and child elements. It also builds
 * compiled XSL transforms from the stored stylesheet text. ExtractReportData reads and parses the
 * whole file, then hands each report element to ExtractReportDataFromReportNode. Stylesheet text
 * is stored with its quotes doubled and its CDATA markers restored, and GetTransformer undoes the
 * quote doubling before it compiles. The Get…Transformer helpers cache a successful transform on
 * the IReport, so each stylesheet is compiled once per report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace Interfaces
{
    public class ReportData : IReport
    {
        public ReportData()
        {
            // Each instance gets a fresh id, and the private setter keeps it from being reassigned
            // outside this class.
            rID = Guid.NewGuid();
        }

        /// <summary>
        /// Swaps the CDATA delimiters for placeholder tokens when serialising and back otherwise,
        /// so stored text cannot end an enclosing CDATA section early; for example "a]]&gt;b"
        /// becomes "a###CDATA_ENDS###b". A round trip restores the input only if it didn't already
        /// contain the tokens.
        /// </summary>
        public static string convertCData(string data, bool serialising = true)
        {
            if (serialising)
            {
                data = data.Replace("<![CDATA[", "###CDATA_STARTS###");
                data = data.Replace("]]>", "###CDATA_ENDS###");
            }
            else
            {
                data = data.Replace("###CDATA_STARTS###", "<![CDATA[");
                data = data.Replace("###CDATA_ENDS###", "]]>");
            }
            return data;
        }

        /// <summary>
        /// Because this is an iterator, the file check, the read and the parse don't run until
        /// enumeration starts, so their exceptions surface at the caller's first MoveNext.
        /// </summary>
        public static IEnumerable<IReport> ExtractReportData(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Unable to extract report: Missing File", fileName);
            }

            string xml = null;

            using (var sr = new StreamReader(fileName))
            {
                xml = sr.ReadToEnd();
            }

            // An empty file is reported as FileNotFoundException rather than left to fail in
            // XDocument.Parse.
            if (string.IsNullOrEmpty(xml))
            {
                throw new FileNotFoundException("Unable to extract report: Empty File", fileName);
            }

            var root = XDocument.Parse(xml);
            // Descendants matches report elements at any depth, in document order.
            var reports = (from node in root.Descendants("drabetroReport") select node).ToList();

            foreach (var reportNode in reports)
            {
                yield return ExtractReportDataFromReportNode(reportNode);
            }
        }

        private static ReportData ExtractReportDataFromReportNode(XElement reportNode)
        {
            var reportData = new ReportData();

            var attributes = reportNode.Attributes();

            foreach (var attribute in attributes)
            {
                // Empty attributes are skipped and names not listed below are ignored, so those
                // properties keep their defaults (null, 0, false). Bad text makes the Parse calls
                // throw; for example "300" in type overflows byte.
                if (!string.IsNullOrEmpty(attribute.Value))
                {
                    if (attribute.Name == "name")
                    {
                        reportData.rName = attribute.Value;
                    }
                    else if (attribute.Name == "baseTable")
                    {
                        reportData.rBaseTable = attribute.Value;
                    }
                    else if (attribute.Name == "minimumSelectedAppraisalCount")
                    {
                        reportData.rMinimumSelectedAppraisalCount = int.Parse(attribute.Value);
                    }
                    else if (attribute.Name == "maximumSelectedAppraisalCount")
                    {
                        reportData.rMaximumSelectedAppraisalCount = int.Parse(attribute.Value);
                    }
                    else if (attribute.Name == "readOnly")
                    {
                        reportData.rReadOnly = bool.Parse(attribute.Value);
                    }
                    else if (attribute.Name == "type")
                    {
                        reportData.rType = byte.Parse(attribute.Value);
                    }
                }
            }

            var reportNodes = reportNode.Elements();

            foreach (var element in reportNodes)
            {
                // Value joins all descendant text, so an element that holds only child markup with
                // no text is skipped.
                if (!string.IsNullOrEmpty(element.Value))
                {
                    if (element.Name == "xsltHtml")
                    {
                        // Quotes are doubled, so a"b is stored as a""b; GetTransformer reverses
                        // this before compiling. The SQL query at 118 gets only the CDATA restore.
                        reportData.XsltHtml = convertCData(element.Value.Replace("\"", "\"\"").Replace("'", "''"), false);
                    }
                    else if (element.Name == "xsltExcel")
                    {
                        reportData.XsltExcel = convertCData(element.Value.Replace("\"", "\"\"").Replace("'", "''"), false);
                    }
                    else if (element.Name == "tagName")
                    {
                        reportData.rTagName = convertCData(element.Value.Replace("\"", "\"\"").Replace("'", "''"), false);
                    }
                    else if (element.Name == "sqlQuery")
                    {
                        reportData.rSqlQuery = convertCData(element.Value, false);
                    }
                }
            }

            return reportData;
        }

        public string rName { get; set; }

        public Guid? rParentID { get; set; }

        public Guid rID { get; private set; }

        public int rMinimumSelectedAppraisalCount { get; set; }

        public int rMaximumSelectedAppraisalCount { get; set; }

        public byte rType { get; set; }

        public bool IsChecked { get; set; }

        public bool IsCompiling { get; set; }

        public bool rReadOnly { get; set; }

        public string XsltHtml { get; set; }

        public string XsltExcel { get; set; }

        public string rTagName { get; set; }

        public string rBaseTable { get; set; }

        public string rSqlQuery { get; set; }

        public bool HasHtmlReport
        {
            get { return !string.IsNullOrEmpty(XsltHtml); }
        }

        public bool HasExcelReport
        {
            get { return !string.IsNullOrEmpty(XsltExcel); }
        }

        public string Name
        {
            get { return rName; }
        }

        public string TagName
        {
            get { return rTagName; }
        }

        /// <summary>
        /// The transform properties are explicit interface members, reachable only through IReport,
        /// and serve as cache slots for the helpers below.
        /// </summary>
        XslCompiledTransform IReport.HtmlTransformer { get; set; }

        XslCompiledTransform IReport.ExcelTransformer { get; set; }

        /// <summary>
        /// A null result (empty or unparsable stylesheet) is not cached, so every later call tries
        /// to compile again.
        /// </summary>
        public static XslCompiledTransform GetHtmlTransformer(IReport report)
        {
            if(report.HtmlTransformer == null)
            {
                report.HtmlTransformer = GetTransformer(report.XsltHtml);
            }
            return report.HtmlTransformer;
        }
        public static XslCompiledTransform GetExcelTransformer(IReport report)
        {
            if (report.ExcelTransformer == null)
            {
                report.ExcelTransformer = GetTransformer(report.XsltExcel);
            }
            return report.ExcelTransformer;
        }

        public static XslCompiledTransform GetTransformer(string reportXsl)
        {
            if (string.IsNullOrEmpty(reportXsl))
            {
                return null;
            }

            // Remove Any Lead/Trail Spaces.
            reportXsl = (reportXsl ?? "").Trim();

            // Initialising the report transform object.
            var reportObj = new XslCompiledTransform();

            try
            {
                // Load the xml into memory.
                var reportSettings = new XsltSettings { EnableScript = true };

                // This reverses the doubling from extraction; for example x=''a'' becomes x='a'.
                var reportXml = reportXsl.Replace("\"\"", "\"").Replace("''", "'"); // Perform conversion for inline quotation

                // Validate
                var document = new System.Xml.XmlDocument();
                // If parsing fails, a second pass collapses the remaining '' pairs; for example
                // '''' becomes '' after the first pass and ' after this one.
                try
                {
                    document.LoadXml(reportXml);
                    reportObj.Load(document, reportSettings, new System.Xml.XmlUrlResolver());
                }
                catch (System.Xml.XmlException)
                {
                    // Perform conversion for doubled single quotes
                    var reportXsl2 = reportXml.Replace("''", "'");
                    document.LoadXml(reportXsl2);
                    reportObj.Load(document, reportSettings, new System.Xml.XmlUrlResolver());
                }
            }
            catch (System.Xml.XmlException)
            {
                // Only XML parse errors give null here; other exceptions from Load, such as
                // XsltException, reach the caller.
                return null;
            }

            return reportObj;
        }
    }
}
