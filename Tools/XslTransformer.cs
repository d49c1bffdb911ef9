/*
 * Applies an XSLT stylesheet to XML text and returns the result as a string. String inputs are
 * parsed and passed down to the XmlDocument overload, which writes into a StringWriter.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;


namespace Tools
{
	public class XslTransformer
	{
		#region Public Methods.
		public static XslCompiledTransform GetCompiledTransform(string xsl)
		{
			XmlDocument xmlXSL = new XmlDocument();
			xmlXSL.LoadXml(xsl);

			XslCompiledTransform xsltTransform = new XslCompiledTransform();
			XsltSettings transformSettings = new XsltSettings();
			// Permits msxsl:script blocks in the stylesheet, which default settings disable.
			transformSettings.EnableScript = true;
			xsltTransform.Load(xmlXSL, transformSettings, new XmlUrlResolver());

			return xsltTransform;
		}

		public static string Transform(string xml, string xsl)
		{
			// Recompiles the stylesheet each call; reuse GetCompiledTransform's result for
			// repeated transforms.
			return Transform(xml, GetCompiledTransform(xsl));
		}

		public static string Transform(string xml, XslCompiledTransform xslDocument)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			return Transform(xmlDocument, xslDocument);
		}

		public static string Transform(XmlDocument xmlDocument, XslCompiledTransform xslDocument)
		{
			using (StringWriter sw = new StringWriter())
			{
				// A null argument list passes no xsl:param values.
				xslDocument.Transform(xmlDocument, null, sw);
				return sw.ToString();
			}
		}
		#endregion
	}
}
