/*
 * Runs a local HTTP server that turns appraisal data into HTML or Excel reports and serves
 * organisation logos for those reports. SetupWebServer picks a free port and creates the single
 * shared instance. Start binds the REPORT, REPORTXML, REPORTEXCEL and RESOURCES prefixes and hands
 * the listener to a thread-pool loop. That loop sends each request through GetResponse, which
 * parses the query string and dispatches to a render method. RenderReport stores the last report
 * XML, which the XML and Excel endpoints then read, so a report must be rendered before those two
 * return anything useful.
 */
using System.Xml;
using System.Xml.Xsl;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using Landscape.Data;
using Landscape.Data.Helper;
using Landscape.ProVal;
using MibeTo;
using DRABETRO.BL.Core;
using System.Windows.Media.Imaging;
using Interfaces;
using LandscapeHelper;
using System.Threading;
using ProValPlugin.SectionXsl;

namespace ProValPlugin.WebServer {
    public class LSWebServer : IDisposable {

        #region GENERATING REPORT
        /// <summary>
        /// Each thread gets its own builder, created on first use. RenderError and the
        /// report-combining step reuse it and clear it first. ToString copies the text out, so
        /// later reuse does not change strings already returned.
        /// </summary>
        [ThreadStatic] private static StringBuilder _threadSafeStringBuilder;
        private static StringBuilder threadSafeStringBuilder {
            get {
                if (_threadSafeStringBuilder == null) {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Holds the one active server; SetupWebServer disposes and replaces it.
        /// </summary>
        public static LSWebServer currentWebServer { get; set; }
		/// <summary>
		/// Probes ports downward from 1234 with a throwaway listener on the root prefix until one
		/// starts, then starts the real server on that port. For example, if 1234 is taken and 1233
		/// is free, Start(1233) is called. The probe listener is disposed by the using block before
		/// Start binds the same port. Any exception other than HttpListenerException leaves the
		/// method through DebugOnlyBase.Break.
		/// </summary>
		public static void SetupWebServer () {
            try {
                if (currentWebServer != null) {
                    currentWebServer.Dispose();
                    currentWebServer = null;
                }
                int port = 1234;
                // There is no lower bound; the loop ends only when a port binds.
                while (true) {
                    using (HttpListener listener = new HttpListener()) {
                        try {
                            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
                            listener.Start();
                            break;
                        } catch (HttpListenerException) {
                            port--;
                        }
                    }
                }
                // Start may move the port upward again if binding the four prefixes fails.
                currentWebServer = new LSWebServer();
                currentWebServer.Start(port);
            } catch (Exception ex) {
                DebugOnlyBase.Break(ex);
            }
        }

        #region GLOBAL VARIABLES
        private HttpListener _listener;
        /// <summary>
        /// Holds the port actually bound, which Start can change, so Port reflects the final value.
        /// </summary>
        private int _port;
        public int Port {
            get {
                return _port;
            }
        }
        /// <summary>
        /// Each template takes the port as {0}; HttpListener prefixes must end with a slash.
        /// </summary>
        private const string _k_reportsEndPoint = "http://localhost:{0}/REPORT/";
        private const string _k_reportsXmlEndPoint = "http://localhost:{0}/REPORTXML/";
        private const string _k_reportsExcelEndPoint = "http://localhost:{0}/REPORTEXCEL/";
        private const string _k_resourcesEndPoint = "http://localhost:{0}/RESOURCES/";
        private string _reportsEndPoint;
        private string _reportsXmlEndPoint;
        private string _reportsExcelEndPoint;
        private string _resourcesEndPoint;

        /// <summary>
        /// Written only by RenderReport and read by the REPORTXML endpoint and RenderExcelReport;
        /// null until a report has been rendered. Requests are handled one at a time by the single
        /// Listener loop.
        /// </summary>
        private string _last_report_xml;
        private string _last_report_html;
        #endregion

        #region THREAD
        /// <summary>
        /// Throws this namespace's own NotSupportedException, not the System one, when HttpListener
        /// is unavailable. Each failed bind logs the error, adds one to the port and retries; there
        /// is no retry limit. Listener is queued only after a successful Start.
        /// </summary>
        public void Start(int port) {
            _port = port;
            if (!HttpListener.IsSupported) {
                throw new NotSupportedException();
            }
            while (true) {
                try {
                    // Closes any listener left from an earlier attempt or an earlier Start before
                    // building a new one.
                    Dispose();
                    _reportsEndPoint = string.Format(_k_reportsEndPoint, _port);
                    _reportsXmlEndPoint = string.Format(_k_reportsXmlEndPoint, _port);
                    _reportsExcelEndPoint = string.Format(_k_reportsExcelEndPoint, _port);
                    _resourcesEndPoint = string.Format(_k_resourcesEndPoint, _port);
                    _listener= new HttpListener();
                    _listener.Prefixes.Add(_reportsEndPoint);
                    _listener.Prefixes.Add(_reportsXmlEndPoint);
                    _listener.Prefixes.Add(_reportsExcelEndPoint);
                    _listener.Prefixes.Add(_resourcesEndPoint);
                    _listener.Start();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Listener));
                    break;
                } catch (HttpListenerException ex) {
                    _port++;
                    Converter.WriteToLog(() => ex.ToString());
                    continue;
				}
			}
		}

		/// <summary>
		/// Blocks in GetContext and serves requests one after another on a single thread-pool
		/// thread. A byte[] result (the logo) is sent as is and a string is UTF-8 encoded. Any
		/// other result, including a null XML from REPORTXML before a report exists, becomes an
		/// error page.
		/// </summary>
		private void Listener(object state) {
            while (true) {
                try {
                    HttpListenerContext context = _listener.GetContext();
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;

                    object response_object = GetResponse(request, response);

                    byte[] output_buffer = null;

                    if (response_object is byte[]) {
                        output_buffer = (byte[])response_object;
                    } else if (response_object is string) {
                        output_buffer = Encoding.UTF8.GetBytes((string)response_object);
                    }

                    // RenderError also sets the HTML content type and CORS headers on this
                    // response.
                    if (output_buffer == null) {
                        output_buffer = Encoding.UTF8.GetBytes(RenderError(response, "Cannot generate the report. Report buffer is null."));
                    }
                    // The length is set before the body is written.
                    response.ContentLength64 = output_buffer.Length;
                    using (Stream output = response.OutputStream) {
                        output.Write(output_buffer, 0, output_buffer.Length);
                        output.Close();
                    }
                } catch (Exception) {
                    // Dispose sets _listener to null, which makes GetContext throw; that is the
                    // only way this loop ends. Other exceptions only reach the debugger hook, and
                    // the loop keeps serving.
                    if (_listener == null) {
                        break;
                    }
                    DebugOnlyBase.Break();
                }
            }
		}

        /// <summary>
        /// Lower-cases the whole raw URL, splits off the query at the first '?', and collects
        /// repeated keys into lists. For example,
        /// "/REPORT/?reports=A&amp;reports=B&amp;appraisals=C" gives the path "/report/" with
        /// reports [a, b] and appraisals [c]. Values are not URL-decoded. A pair without exactly
        /// one '=' throws WrongUrlParamsException. Lower-case GUID text still parses. Any exception
        /// becomes an HTML error page.
        /// </summary>
        private object GetResponse(HttpListenerRequest request, HttpListenerResponse response) {
            try {
                string requested_raw_url = request.RawUrl.ToLower();
                int index_of_param_start = requested_raw_url.IndexOf("?");
                string requested_url = requested_raw_url.Substring(0, index_of_param_start == -1 ? requested_raw_url.Length : index_of_param_start);
                string param_string = index_of_param_start != -1 ? requested_raw_url.Substring(requested_raw_url.IndexOf("?") + 1) : "";
                var parameters = new Dictionary<string, List<string>>();
                if (!string.IsNullOrEmpty(param_string)) {
                    foreach (string param in param_string.Split('&')) {
                        string[] contents = param.Split('=');
                        if (contents.Length != 2) {
                            throw new WrongUrlParamsException();
                        }
                        if (!parameters.ContainsKey(contents[0])) {
                            parameters.Add(contents[0], new List<string>());
                        }
                        parameters[contents[0]].Add(contents[1]);
                    }
                }

                if (string.IsNullOrEmpty(requested_url)) {
                    throw new WrongActionException();
                }

                // Order matters: "reportxml" and "reportexcel" both contain "report", so they must
                // be tested before the plain report branch. "/resources/" matches through
                // "resource".
                if (requested_url.Contains("reportxml")) {
                    return _last_report_xml;
                } else if (requested_url.Contains("reportexcel")) {
                    return RenderExcelReport(parameters, response);
                } else if (requested_url.Contains("report")) {
                    return RenderReport(parameters, response);
                } else if (requested_url.Contains("resource")) {
                    return RenderResource(parameters, response);
                }
            } catch (Exception ex) {
                DebugOnlyBase.Break(ex);
                return RenderError(response, ex.Message);
            }
            // A path that matches no branch gives an empty string, which becomes a zero-length
            // body.
            return string.Empty;
        }

        /// <summary>
        /// Sets the HTML and CORS headers and fills the template with the reason, inserted without
        /// escaping. The CSS braces are doubled because the template goes through string.Format.
        /// </summary>
        private string RenderError(HttpListenerResponse response, string reason) {
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;
            response.Headers.Add("Access-Control-Allow-Credentials", "true");
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Origin", "*");
            response.Headers.Add("Cache-Control", "no-cache");
            // The builder is shared per thread, so it must be cleared before reuse.
            StringBuilder responseBuilder = threadSafeStringBuilder;
            responseBuilder.Clear();
            responseBuilder.Append(string.Format(@"
<html>
    <head>
        <style type=""text/css"">
            body,
            html
            {{
                top: 0;
                left: 0;
                right: 0;
                bottom: 0;
                margin: 0;
                padding: 0;
                width: auto;
                height: auto;
                overflow: scroll;
                position: relative; 
                font-family: ""Droid Sans"", sans-serif;
            }}

            h1
            {{
                font-weight: normal;
                color: #329999;
            }}
        </style>
    </head>

    <body>
        <h1>Error generating report</h1>
        <p>Reason:</p>
        <p>{0}</p>
    </body>
</html>
", reason));
            return responseBuilder.ToString();
        }

        /// <summary>
        /// Needs exactly one "what" and one "organisation" value. Only a "what" containing "logo"
        /// is served; because the URL was lower-cased, the "LOGO" link RenderReport writes still
        /// matches. The organisation's logo is tried first and then a fixed fallback organisation
        /// looked up by name. If neither has a logo, or "what" is something else,
        /// ResourceNotFoundException is thrown.
        /// </summary>
        private byte[] RenderResource(Dictionary<string, List<string>> parameters, HttpListenerResponse response) {
            if (!parameters.ContainsKey("what") || parameters["what"].Count != 1) {
                throw new WrongUrlParamsException("No resource has been defined.");
            }
            if (!parameters.ContainsKey("organisation") || parameters["organisation"].Count != 1) {
                throw new WrongUrlParamsException("No organisation have been defined");
            }
            if (parameters["what"][0].Contains("logo")) {
                response.AddHeader("Content-Type", "image/jpeg");
                Guid organisationID = Guid.Empty;
                if (!Guid.TryParse(parameters["organisation"][0], out organisationID)) {
                    throw new WrongUrlParamsException("Organisation Id doesn't appear to be correct.");
                }
                byte[] image_file = null;
                Organisation org = Connection.Context.Organisations.SingleEntity(o => o.oID == organisationID);
                if (org != null && org.oLogo != null) {
                    image_file = org.oLogo.ToArray();
                }

                if (image_file == null) {
                    org = Connection.Context.Organisations.SingleEntity(o => o.oName == "Example Org");
                    if (org != null && org.oLogo != null) {
                        image_file = org.oLogo.ToArray();
                    }
                }
                if (image_file != null) {
                    // The stored logo bytes are a serialized ImageStruct. It is turned into an
                    // image source and re-encoded as a single-frame JPEG at quality 100.
                    var image_struct = Formatter<ImageStruct>.Deserialize(image_file);
                    var image = image_struct.CreateSource();
                    var jpegEncoder = new JpegBitmapEncoder();
                    jpegEncoder.QualityLevel = 100;
                    byte[] output_buffer = new byte[0];
                    using (var stream = new MemoryStream()) {
                        jpegEncoder.Frames.Add(BitmapFrame.Create(image));
                        jpegEncoder.Save(stream);
                        output_buffer = stream.ToArray();
                        stream.Close();
                    }
                    return output_buffer;
                }
			}
            throw new ResourceNotFoundException();
        }

        /// <summary>
        /// Parses every "reports" id but uses only the first. It transforms _last_report_xml, so an
        /// HTML report must have been rendered first; if it is null, LoadXml throws and the caller
        /// returns an error page. A report without an Excel version yields the literal text
        /// "NoExists" instead of a workbook.
        /// </summary>
        private string RenderExcelReport(Dictionary<string, List<string>> parameters, HttpListenerResponse response) {
            if (!parameters.ContainsKey("reports") || parameters["reports"].Count < 1) {
                throw new WrongUrlParamsException("No report has been defined.");
            }

            #region GET ALL REPORTS
            List<Guid> reportIds = new List<Guid>();
            foreach (string reportId_string in parameters["reports"]) {
                Guid reportId = Guid.Empty;
                if (!Guid.TryParse(reportId_string, out reportId)) {
                    throw new WrongUrlParamsException("Report Id doesn't appear to be correct.");
                }
                reportIds.Add(reportId);
            }
            #endregion

            // First throws when no report has this id, and GetResponse turns that into an error
            // page.
            IReport report = Plugin.AllReports.First(re => re.rID == reportIds[0]);
            if (report == null) {
                throw new WrongUrlParamsException();
            }

            var reportHtml = "";

            if (report.HasExcelReport) {
                var doc = new XmlDocument();
                doc.LoadXml(_last_report_xml);

                using (StringWriter writer = new StringWriter()) {
                    ReportData.GetExcelTransformer(report).Transform(doc, null, writer);
                    reportHtml = writer.ToString();
                }
                    
                // Removes the transformer's own XML declaration before new headers are prepended.
                // For example, "<?xml version=...?><Workbook>" becomes "<Workbook>". Output
                // without a declaration loses only its first character.
                if (reportHtml.StartsWith("<?")) {
                    reportHtml = reportHtml.Substring(reportHtml.IndexOf("?>") + 2);
                } else {
                    reportHtml = reportHtml.Substring(1);
                }
                // Empty default-namespace attributes are stripped. The XML declaration and the
                // Excel processing instruction are then put at the start so the text opens as a
                // spreadsheet.
                reportHtml = reportHtml.Replace("xmlns=\"\"", "").Insert(0, @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<?mso-application progid=""Excel.Sheet""?>
");
            } else {
                Converter.WriteToLog(() => string.Format("No excel version exists for this report ('{0}').", report.rName));
                reportHtml = "NoExists";
            }
            return reportHtml;
        }

        /// <summary>
        /// Requires at least one report id and one appraisal id. All appraisals are serialized once
        /// into a shared &lt;Appraisals&gt; block. Each report then gets its own &lt;Report&gt;
        /// document with questions, optional SQL rows and that block, and goes through the report's
        /// HTML transform. Successful reports are stitched into one page; failed ones are skipped
        /// by name. Missing or stale appraisals, or no successful report at all, throw to the
        /// caller.
        /// </summary>
        private string RenderReport(Dictionary<string, List<string>> parameters, HttpListenerResponse response) {
            if (!parameters.ContainsKey("reports") || parameters["reports"].Count < 1) {
                throw new WrongUrlParamsException("No report has been defined.");
            }
            if (!parameters.ContainsKey("appraisals") || parameters["appraisals"].Count < 1) {
                throw new WrongUrlParamsException("No appraisals have been defined");
            }

            #region GET ALL REPORTS
            List<Guid> reportIds = new List<Guid>();
            foreach (string reportId_string in parameters["reports"]) {
                Guid reportId = Guid.Empty;
                if (!Guid.TryParse(reportId_string, out reportId)) {
                    throw new WrongUrlParamsException("Report Id doesn't appear to be correct.");
                }
                reportIds.Add(reportId);
            }
            #endregion

            #region GET ALL APPRAISALS
            List<Guid> appraisalIds = new List<Guid>();
            foreach (string appraisalId_string in parameters["appraisals"]) {
                Guid appraisalId = Guid.Empty;
                if (!Guid.TryParse(appraisalId_string, out appraisalId)) {
                    throw new WrongUrlParamsException("Appraisal Id doesn't appear to be correct.");
                }
                appraisalIds.Add(appraisalId);
            }
            #endregion

            #region CHANGE RENDERING RESPONSE
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;
            response.Headers.Add("Access-Control-Allow-Credentials", "true");
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Origin", "*");
            response.Headers.Add("Cache-Control", "no-cache");
            #endregion

            StringBuilder appraisalBuilder;

            #region GET APPRAISALS
            appraisalBuilder = new StringBuilder();
            appraisalBuilder.Append("<Appraisals>");
            // Looks each appraisal up in the database first, then falls back to the matching node
            // in the host window's tree.
            foreach (Guid appraisalId in appraisalIds) {
                IEditableAppraisal editableAppraisal = Connection.Context.Appraisals.SingleEntity(a => a.aID == appraisalId);
                if (editableAppraisal == null) {
                    AppraisalTreeNode node = ProValWindow.Host.FindNode(appraisalId) as AppraisalTreeNode;
                    if (node != null) {
                        editableAppraisal = node.Appraisal;
                    }
                }
                if (editableAppraisal == null) {
                    throw new CannotRenderReportException(string.Format("Cannot create report because appraisal with ID: '{0}' does not exist.", appraisalId));
                }
                // Appraisals flagged for recalculation stop the whole request, not just one
                // report.
                if (editableAppraisal.aShouldRecalculate == true) {
                    throw new CannotRenderReportException(string.Format("{0} needs to be recalculated. Please open the appraisal and try again.", editableAppraisal.Name));
                }
                var appraisalXml = editableAppraisal.GetAppraisalXml(false);
                appraisalBuilder.AppendLine(appraisalXml);
                // A consolidated Appraisal has its source appraisals' XML appended after its own
                // inside <SourceAppraisals>. Empty XML from the parent or any source aborts with a
                // recalculation message.
                if (editableAppraisal is Appraisal) {
                    if ((editableAppraisal as Appraisal).ConsolidatedAppraisals1.Count() == 0) {
                        if (string.IsNullOrEmpty(appraisalXml)) {
                            throw new CannotRenderReportException(string.Format("{0} needs to be recalculated. Please open the appraisal and try again.", editableAppraisal.Name));
                        }
                    } else {
                        if (string.IsNullOrEmpty(appraisalXml)) {
                            throw new CannotRenderReportException(string.Format("{0}  needs to be recalculated. Please open the consolidation and try again.", editableAppraisal.Name));
                        }
                        appraisalBuilder.AppendLine("<SourceAppraisals>");
                        foreach (ConsolidatedAppraisal con_appraisal in (editableAppraisal as Appraisal).ConsolidatedAppraisals1) {
                            var con_appraisal_xml = con_appraisal.Appraisal.GetAppraisalXml(false);
                            appraisalBuilder.AppendLine(con_appraisal_xml);
                            if (string.IsNullOrEmpty(con_appraisal_xml)) {
                                throw new CannotRenderReportException(string.Format("{0}  needs to be recalculated. Please open the consolidation and try again.", editableAppraisal.Name));
                            }
                        }
                        appraisalBuilder.AppendLine("</SourceAppraisals>");
                    }
                }
            }
            appraisalBuilder.Append("</Appraisals>");

            // The combined XML is post-processed once and reused unchanged by every report in the
            // loop.
            string appraisalXml_with_2cashflow = SectionPreview.GetAppraisalXmlWith2CashflowData(appraisalBuilder.ToString());
            #endregion

            List<string> reportList = new List<string>();
            List<string> failedReportList = new List<string>();

            // Errors inside the try only mark this report as failed; the remaining reports still
            // render.
            foreach (Guid reportId in reportIds) {
                // This lookup is outside the try, so an unknown id makes First throw out of
                // RenderReport instead of being recorded as a failed report.
                IReport report = Plugin.AllReports.First(re => re.rID == reportId);
                try {
                    if (report == null) {
                        throw new WrongUrlParamsException(string.Format("Cannot create report because report id ('{0}') does not exist.", reportId));
                    }
                    StringBuilder reportBuilder = new StringBuilder();

                    #region APPEND APPRAISAL
                    // Stamps the current user's name and the local time, formatted dd/MM/yyyy
                    // HH:mm:ss, as attributes on the root element.
                    reportBuilder.Append(string.Format("<Report currentUser=\"{0}\" currentTime=\"{1}\">", Connection.CurrentUser.uName, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));

                    #region APPEND QUESTIONS
                    reportBuilder.Append("<Questions>");
                    // Every question becomes a self-closing <Question> with Property and optional
                    // Parent. Display is added only when the question text differs from its fq
                    // name, ignoring case. Format is added only when a format exists and does not
                    // start with "=".
                    foreach (AppraisalQuestion question in Connection.Context.AppraisalQuestions) {
                        string questionLine = string.Format("<Question Property=\"{0}\" ", question.FqNameProperty);
                        if (!string.IsNullOrEmpty(question.FqNameHeader)) {
                            questionLine += string.Format("Parent=\"{0}\" ", question.FqNameHeader);
                        }
                        if (!string.IsNullOrEmpty(question.aqQuestion) && !string.Equals(question.aqFqName, question.aqQuestion, StringComparison.InvariantCultureIgnoreCase)) {
                            questionLine += string.Format("Display=\"{0}\" ", question.LocalisedQuestion.Sanitise(true));
                        }
                        if (!string.IsNullOrEmpty(question.aqFormat) && !question.aqFormat.StartsWith("=")) {
                            // Only the first ';' section is kept, and shorthand forms are
                            // normalised. For example, "c2;(c2)" becomes "c2" and then "#,##0.00",
                            // and "#,0.0 %" becomes "#,##0.0%". Formats not listed, such as
                            // "0.000", pass through unchanged.
                            string format = question.aqFormat.Split(';')[0].Trim();
                            if (format == "c0" || format == "#,0") {
                                format = "#,##0";
                            } else if (format == "c1" || format == "#,0.0") {
                                format = "#,##0.0";
                            } else if (format == "c2" || format == "#,0.00") {
                                format = "#,##0.00";
                            } else if (format == "#,0.0%" ||  format == "#,0.0 %") {
                                format = "#,##0.0%";
                            } else if (format == "#,0.00%" || format == "#,0.00 %") {
                                format = "#,##0.00%";
                            }
                            questionLine += string.Format("Format=\"{0}\" ", format);
                        }
                        questionLine += "/>";
                        reportBuilder.Append(questionLine);
                    }
                    reportBuilder.Append("</Questions>");
                    #endregion

                    #region APPEND QUERY
                    // SQL data is added only when the report has both a tag name and a query. Rows
                    // become <TagName><row><Column>value</Column>...</row></TagName>. A
                    // SqlException is logged and shown in a message box, and the report goes on
                    // without this block. Other exceptions are logged as well.
                    if (!string.IsNullOrEmpty(report.TagName) && !string.IsNullOrWhiteSpace(report.rSqlQuery)) {
                        try {
                            StringBuilder sqlBuilder = new StringBuilder();
                            sqlBuilder.Clear();
                            var sql = new DRABETRO.UI.Controls.fcSql(Connection.CurrentConnectionString.ConnectionString);
                            // the reports' log-on: the global setting "Report SQL Logon" ("User ID=...;Password=..."), else the session's own
                            var logOn = new System.Data.SqlClient.SqlConnectionStringBuilder(Connection.GetGlobal("Report SQL Logon") ?? "");
                            // With no user id in the setting, the connection keeps the credentials
                            // built from the current connection string.
                            if (!string.IsNullOrEmpty(logOn.UserID)) {
                                ((DRABETRO.UI.Controls.fcSqlConnectionString)sql).TrustedConnection = false;
                                ((DRABETRO.UI.Controls.fcSqlConnectionString)sql).UserName = logOn.UserID;
                                ((DRABETRO.UI.Controls.fcSqlConnectionString)sql).Password = logOn.Password;
                            }

                            var rows = sql.GetRows(report.rSqlQuery);
                            var columnArrays = new List<string>();
                            sqlBuilder.Append(string.Format("<{0}>", report.TagName));
                            foreach (System.Data.DataRow row in rows) {
                                sqlBuilder.Append("<row>");
                                // Column names are read once from the first row's table, since
                                // every row shares that table.
                                if (columnArrays.Count == 0) {
                                    foreach (System.Data.DataColumn col in row.Table.Columns) {
                                        columnArrays.Add(col.ColumnName);
                                    }
                                }
                                for (int i = 0; i < row.ItemArray.Length; i++) {
                                    // Values are sanitised, but column names are used as element
                                    // names exactly as the query returns them.
                                    sqlBuilder.Append(string.Format("<{0}>{1}</{0}>", columnArrays[i], row.ItemArray[i].ToString().Sanitise(true)));
                                }
                                sqlBuilder.Append("</row>");
                            }
                            sqlBuilder.Append(string.Format("</{0}>", report.TagName));
                            reportBuilder.Append(sqlBuilder.ToString());
                        } catch (System.Data.SqlClient.SqlException ex) {
                            Converter.WriteToLog(() => ex.ToString());
                            LandscapeHelper.International.MessageBox.Show(string.Format("Error running the report: {0}", ex.Message), "Example ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        } catch (Exception ex) {
                            Converter.WriteToLog(() => ex.ToString());
                            DebugOnlyBase.Break(ex);
                        }
                    }
                    #endregion

                    reportBuilder.AppendLine(appraisalXml_with_2cashflow);
                    reportBuilder.Append("</Report>");
                    #endregion

                    string reportXml = reportBuilder.ToString();
                    string reportHtml = "";

                    // Overwritten for each report that reaches this point, so after the loop it
                    // holds the XML of the last such report, even if its transform later fails.
                    // The REPORTXML and Excel endpoints serve this value.
                    _last_report_xml = reportXml;

                    // Ends up with the organisation of the user's last site, or Guid.Empty when
                    // the user has no sites. RenderResource then falls back to the fixed
                    // organisation's logo.
                    Guid sitesID = Guid.Empty;
                    foreach (UserSite userSites in Connection.CurrentUser.UserSites) {
                        sitesID = userSites.Site.sOrganisationID;
                    }

                    // After the transform, the META tag is made self-closing. A <base> element
                    // pointing at the current working directory is added so relative links resolve
                    // to local files. The logo placeholder becomes a RESOURCES URL for sitesID,
                    // and every "NaN" is removed.
                    if (report.HasHtmlReport) {
                        var doc = new XmlDocument();
                        doc.LoadXml(reportXml);

                        using (StringWriter writer = new StringWriter()) {
                            ReportData.GetHtmlTransformer(report).Transform(doc, null, writer);
                            reportHtml = writer.ToString()
                                .Replace(@"<META http-equiv=""Content-Type"" content=""text/html; charset=utf-16"">",
                                         @"<META http-equiv=""Content-Type"" content=""text/html; charset=utf-16""/>")
                                .Replace("<head>", string.Format("<head><base href='file://{0}/' target='_blank'>", Directory.GetCurrentDirectory().Replace('\\', '/')))
                                .Replace("$$COMPANY_LOGO$$", string.Format("{0}?what=LOGO&organisation={1}", _resourcesEndPoint, sitesID))
                                .Replace("NaN","");
                        }
                    } else {
                        // Reports without an HTML transform are counted as failed by the catch
                        // below.
                        throw new CannotRenderReportException(string.Format("Cannot create report because report ('{0}') does not have any html data defined.", report.rName));
                    }
                    reportList.Add(reportHtml);
                } catch (Exception ex) {
                    DebugOnlyBase.Break(ex);
                    failedReportList.Add(report.rName);
                }
            }
            // No successful report leaves _last_report_html null, which triggers the exception
            // further down. Failed report names are logged only when more than one report
            // succeeded.
            if (reportList.Count == 0) {
                _last_report_html = null;
            } else {
                if (reportList.Count > 1 && failedReportList.Count > 0) {
                    foreach (var failed_report in failedReportList) {
                        Converter.WriteToLog(() => string.Format("Report '{0}' cannot be generated. It has been excluded from the combined report.", failed_report));
					}
                }
                    

                // Keeps the first report's head and body and inserts each later report's body
                // content before its closing tags, with a page-break div before each one. With
                // three reports the result is head+body1, break, body2, break, body3, then the
                // first report's "</body>" tail.
                int index_of_body_end = reportList[0].IndexOf("</body>");
                if (index_of_body_end >= 0) {
                    string finalReport = reportList[0].Substring(0, index_of_body_end);
                    finalReport = finalReport.Replace("<head>", string.Format("<head><base href='file://{0}/' target='_blank'>", Directory.GetCurrentDirectory().Replace('\\', '/')));
                    string finalReportEnd = reportList[0].Substring(index_of_body_end + "</body>".Length);

                    StringBuilder stringBuilder = threadSafeStringBuilder;
                    stringBuilder.Clear();
                    stringBuilder.AppendLine(finalReport);
                    for (int i = 1; i < reportList.Count; i++) {
                        string report = reportList[i];
                        stringBuilder.AppendLine("<div class='PageBreak'></div>");
                        // Only the text between the literal <body> and </body> tags of each later
                        // report is used. Its head, styles and scripts are dropped, so the first
                        // report's head serves the whole page.
                        int index_of_body_start = report.IndexOf("<body>") + "<body>".Length;
                        index_of_body_end = report.IndexOf("</body>");
                        string insert_report = report.Substring(index_of_body_start, index_of_body_end - index_of_body_start);
                        stringBuilder.AppendLine(insert_report);
                    }
                    stringBuilder.AppendLine(finalReportEnd);
                    // Entity decoding is applied to the whole combined page.
                    _last_report_html = ReplaceSpecialCharacters(stringBuilder.ToString());
                } else {
                    _last_report_html = ReplaceSpecialCharacters(reportList[0]);
                }
            }
            if (!string.IsNullOrEmpty(_last_report_html)) {
                // Removes this exact namespace fragment, including its CRLF and indentation, left
                // over from the XSLT output.
                _last_report_html = _last_report_html.Replace("\r\n xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\">\r\n  ", "");
            }

            #region RENDER REPORT
            if (string.IsNullOrEmpty(_last_report_html)) {
                DebugOnlyBase.Break();
                throw new CannotRenderReportException("Cannot generate the report. Report xml is empty.");
            }
            return _last_report_html;
            #endregion
        }
        /// <summary>
        /// Decodes the five predefined XML entities in this order. Because &amp;amp; goes first,
        /// "&amp;amp;lt;" becomes "&amp;lt;" and then "&lt;". Null or empty input is returned as
        /// is.
        /// </summary>
        private string ReplaceSpecialCharacters(string str) {
            if (!string.IsNullOrEmpty(str)) {
                str = str.Replace("&amp;", "&");
                str = str.Replace("&lt;", "<");
                str = str.Replace("&gt;", ">");
                str = str.Replace("&quot;", "\"");
                str = str.Replace("&apos;", "\'");
            }
            return str;
        }

        /// <summary>
        /// Closes and clears the listener. The Listener loop then sees the null field and stops,
        /// and Start calls this before each bind attempt.
        /// </summary>
        public void Dispose() {
            if (_listener != null) {
                _listener.Close();
                _listener = null;
            }
        }
        #endregion

		#endregion
	}

	/// <summary>
	/// Declared in this namespace, so inside it this type hides System.NotSupportedException; Start
	/// throws it.
	/// </summary>
	public class NotSupportedException : Exception {
		public NotSupportedException() {
		}
	}

    /// <summary>
    /// Thrown by GetResponse when the request path is empty.
    /// </summary>
    public class WrongActionException : Exception {
        public WrongActionException() {
        }
    }

    /// <summary>
    /// Thrown for missing, repeated or unparseable query parameters; its message ends up on the
    /// error page.
    /// </summary>
    public class WrongUrlParamsException : Exception {
        public WrongUrlParamsException() {
        }
        public WrongUrlParamsException(string message) : base(message) {
        }
    }

    /// <summary>
    /// Thrown when appraisals or transforms cannot produce a report; per-report cases are caught in
    /// RenderReport's loop.
    /// </summary>
    public class CannotRenderReportException : Exception {
        public CannotRenderReportException() { }
        public CannotRenderReportException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown by RenderResource when no logo exists or the requested resource is not a logo.
    /// </summary>
    public class ResourceNotFoundException : Exception {
        public ResourceNotFoundException() { }
        public ResourceNotFoundException(string message) : base(message) { }
    }
}
