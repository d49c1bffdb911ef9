/*
 * Shows an appraisal as HTML inside this section by running it through two XSL transforms. The
 * appraisal XML first goes through a stylesheet read from TwoCashflowConverter.xsl, which is
 * compiled once and cached. It then goes through the stylesheet the caller passes in, and the
 * resulting HTML is loaded into a report viewer placed in sectionBrowser. SetXsl returns true once
 * the viewer is loaded; on XML errors it logs the surrounding stylesheet lines and returns false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using LandscapeHelper;
using ProValLS.BusinessRules;
using Tools;
using Landscape.Data;
using Microsoft.Win32;
using System.Windows;
using System.Web;
using ProValPlugin.Sections;
using DRABETRO.UI.Controls;
using System.Windows.Controls;

namespace ProValPlugin.SectionXsl {
    /// <summary>
    /// Interaction logic for SectionPreview.xaml
    /// </summary>
    public partial class SectionPreview : CustomSection {
        public string Html { get; private set; }
        public SectionPreview()
            : base() {
            InitializeComponent();
        }
        private static XslCompiledTransform _2cfTransformer;
        private static XslCompiledTransform TwoCashflowTransformer {
            get {
                // The stylesheet is compiled on first use only and then shared by every instance;
                // the file name is resolved against the process's current directory.
                if (_2cfTransformer == null) {
                    _2cfTransformer = XslTransformer.GetCompiledTransform(
                        File.ReadAllText("TwoCashflowConverter.xsl"));
                }
                return _2cfTransformer;
            }
        }

        internal static string GetAppraisalXmlWith2CashflowData(string appraisalXml)
        {
            try
            {
                // The utf-16 XML declaration written into the transform output is removed; on any
                // failure the untransformed appraisal XML is returned instead, so callers always
                // receive XML.
                return XslTransformer.Transform(appraisalXml,
                    TwoCashflowTransformer).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
            }
            catch (Exception ex)
            {
                ex.Break();
                return appraisalXml;
            }
        }

        public bool SetXsl(IHaveAppraisal proval, string xsl) {
            XslCompiledTransform myXslTransform = new XslCompiledTransform();
            try {
                XsltSettings xslsets = new XsltSettings();
                // Embedded scripts and the document() function are turned off for the
                // caller-supplied stylesheet.
                xslsets.EnableScript = false;
                xslsets.EnableDocumentFunction = false;
                var xsts = GetAppraisalXmlWith2CashflowData(proval.Appraisal.GetAppraisalXml(true));
				// Load the XML data you want to base your new XML file on.
				XmlDocument theDom = new XmlDocument();
				theDom.LoadXml(xsts);

				// Doubled double quotes collapse to one, so ""x"" becomes "x"; both spellings of
				// the non-breaking space are then dropped, since XML does not define the named
				// &nbsp; entity.
				xsl = xsl.Replace("\"\"", "\"");
                xsl = xsl.Replace("&nbsp;", "");
                xsl = xsl.Replace("&#160;", "");
                // Load the style sheet you will be transforming the XML with.
                XmlDocument xsltDom=new XmlDocument();
                try
                {
                    xsltDom.LoadXml(xsl);                        
                }
                catch (XmlException)
                {
                    //Might be in breaking into multiple lines, if so this might fix that issue.
				    xsltDom.LoadXml(xsl.Replace("''", "'"));
				}
				 
				// the .Load method accepts any object implementing IXPathNavigable
				myXslTransform.Load(xsltDom, xslsets, null);
                using (System.IO.StringWriter stringWriter = new System.IO.StringWriter()) {
                    // Execute the transform and write the results to the string writer.
                    try {
                        // When the transform throws, the message is appended to the writer, so the
                        // viewer shows it after any output written before the failure.
                        myXslTransform.Transform(theDom, null, stringWriter);
                    } catch (Exception) {
                        stringWriter.Write("There was a problem previewing this appraisal please click Edit to continue.");
                    }
                    var timeout = Landscape.Data.Connection.GetGlobal("ReportTimeoutSeconds");
                    double timeoutSeconds = 120d;
                    // A missing or non-numeric ReportTimeoutSeconds global falls back to 120
                    // seconds.
                    if (!double.TryParse(timeout, out timeoutSeconds)) {
                        timeoutSeconds = 120d;
                    }

                    var arguments = Connection.GetGlobal("PDF report arguments");
                    var browser = new DrabetroReportViewer("Appraisal preview", timeoutSeconds, arguments) {
                        ShowToolbar = Visibility.Collapsed,
                    };
                    // Each call replaces the viewer left by the previous call.
                    sectionBrowser.Content = browser;
                    browser.NavigateToString(stringWriter.ToString());
                }
                return true;
            } catch (XmlException xmlException) {
                try {
                    int lineCount = 0;
                    int start = 0;
                    int end = 0;
                    for (int i = 0; i < xsl.Length; i++) {
                        if (xsl[i] == '\n') {
                            lineCount++;
                        }
                        if (lineCount == xmlException.LineNumber - 2) {
                            start = i;
                        } else if (lineCount == xmlException.LineNumber + 2) {
                            end = i;
                            break;
                        }
                    }
                    // If the text has too few newlines to reach LineNumber+2, end stays 0 and
                    // nothing is logged.
                    if (end != 0) {
                        System.Converter.WriteToLog(() => xsl.Substring(start, end - start));
                    }
                } catch (Exception e) {
                    e.Break();
                }
                myXslTransform = null;
            } catch (Exception e) {
                // Any other failure is logged in full, and the method falls through to return
                // false.
                System.Converter.WriteToLog(() => e.ToString());

                DebugOnlyBase.Break();
                myXslTransform = null;
            }
            return false;
        }
    }
}
