/*
 * Checks XSL transformation: an inline sheet turned into text, and a report saved to a temporary
 * XML file, read back and used to transform a document.
 */
using Tools;
using Xunit;

namespace Landscape.Tests
{
    public class XslTransformerTests
    {
        [Fact]
        public void TransformsXmlWithAnXslSheet()
        {
            const string xml = "<scheme><unit rent='100'/><unit rent='250'/></scheme>";
            const string xsl = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:output method='text'/>
  <xsl:template match='/scheme'>units=<xsl:value-of select='count(unit)'/>;rent=<xsl:value-of select='sum(unit/@rent)'/></xsl:template>
</xsl:stylesheet>";
            // count(unit) gives 2 and sum(unit/@rent) gives 100 + 250 = 350.
            Assert.Equal("units=2;rent=350", XslTransformer.Transform(xml, xsl));
        }

        [Fact]
        public void AnImportedReportKeepsItsQuotedText()
        {
            const string xsl = @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:output method=""text""/>
  <xsl:template match=""/scheme""><xsl:value-of select=""concat('Rent: ', @rent)""/></xsl:template>
</xsl:stylesheet>";
            string file = System.IO.Path.GetTempFileName();
            // The sheet is stored as the text of the xsltHtml element.
            new System.Xml.Linq.XElement("drabetroReport", new System.Xml.Linq.XAttribute("name", "Rents"), new System.Xml.Linq.XElement("xsltHtml", xsl)).Save(file);
            // Single also checks that the file yields exactly one report.
            var report = System.Linq.Enumerable.Single(Interfaces.ReportData.ExtractReportData(file));
            // The file is deleted before the transform, so the report must already hold its sheet.
            System.IO.File.Delete(file);

            var output = new System.IO.StringWriter();
            Interfaces.ReportData.GetHtmlTransformer(report).Transform(System.Xml.XmlReader.Create(new System.IO.StringReader("<scheme rent='100'/>")), null, output);

            // The quoted literal 'Rent: ' outlasts saving and reading the file.
            Assert.Equal("Rent: 100", output.ToString());
        }

        [Fact]
        public void AnImportedReportGivesItsTagName()
        {
            string file = System.IO.Path.GetTempFileName();
            // Only a tagName element is written here, with no sheet.
            new System.Xml.Linq.XElement("drabetroReport", new System.Xml.Linq.XAttribute("name", "Rents"), new System.Xml.Linq.XElement("tagName", "rents")).Save(file);
            var report = System.Linq.Enumerable.Single(Interfaces.ReportData.ExtractReportData(file));
            System.IO.File.Delete(file);

            Assert.Equal("rents", report.TagName);
        }
    }
}
