/*
 * Hosts a report page in a browser control and offers toolbar actions to print it, zoom, refresh,
 * copy it, save it as HTML, XML or Excel XML, or export it to PDF. The constructor picks an
 * IE-based or Chrome-based browser from a global setting and puts it inside PART_Browser. The
 * report reaches the browser either as a URL through NavigateTo or as a string through
 * NavigateToString. Saving and copying read _lastUrl: once any URL has been navigated to, getHtml,
 * getXml and getExcel download fresh content from the server. Otherwise getHtml returns the string
 * kept by NavigateToString, and the XML and Excel getters return null. NavigateToString also
 * stores the run-by and created-on values that Replace writes into the output.
 */
using LandscapeHelper;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;
using MessageBox = LandscapeHelper.International.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using SelleRia;
using LandscapeHelper.International;
using System.Windows.Controls;
using BrasaZa;
using Interfaces;
using International = SelleRia.International;
using System.Drawing;
using System.Drawing.Printing;

namespace DRABETRO.UI.Controls
{
	/// <summary>
	/// Interaction logic for DrabetroReportViewer.xaml
	/// </summary>
	public partial class DrabetroReportViewer : UserControl, IDisposable
	{
		#region Dependency properties
		/// <summary>
		/// Bool flag that defaults to false. DataContext is set to the control itself, so bindings
		/// in its markup resolve against these properties.
		/// </summary>
		public static readonly DependencyProperty ShowPdfButtonProperty = DependencyProperty.Register(
			"ShowPdfButton",
			typeof(bool),
			typeof(DrabetroReportViewer), new PropertyMetadata(false));

		public bool ShowPdfButton
		{
			get { return (bool)GetValue(ShowPdfButtonProperty); }
			set { SetValue(ShowPdfButtonProperty, value); }
		}

		public static readonly DependencyProperty ShowExportButtonProperty = DependencyProperty.Register(
			"ShowExportButton",
			typeof(bool),
			typeof(DrabetroReportViewer), new PropertyMetadata(false));

		public bool ShowExportButton
		{
			get { return (bool)GetValue(ShowExportButtonProperty); }
			set { SetValue(ShowExportButtonProperty, value); }
		}
		#endregion

		#region private properties
		/// <summary>
		/// The browser chosen in the constructor. It is cast to IDisposable in Dispose and to
		/// LSBrowser_Chrome for zooming.
		/// </summary>
		private ILSBrowser _browser;
		private string _defaultName;
		private double _timeoutSeconds;
		private string _html;
		private string _xml;
		private IReport _report;
		private string _pdfArguments;
		/// <summary>
		/// Last address given to NavigateTo. Nothing clears it, so once it is set, later saves
		/// download from the server even after NavigateToString.
		/// </summary>
		private String _lastUrl;
		private string _RunBy;
		private string _CreatedOn;
		#endregion
		/// <summary>
		/// Defaults: file name "browser", a 120 second PDF timeout, and no extra PDF arguments.
		/// </summary>
		public DrabetroReportViewer() : this("browser", 120, null)
		{
		}
		public DrabetroReportViewer(string defaultName, double timeoutSeconds, string pdfArguments)
		{
			InitializeComponent();
			_timeoutSeconds = timeoutSeconds;
			this.DataContext = this;
			// The name becomes the default file name in every save dialog. Slashes would be read
			// as path separators there, so "A/B" turns into "A B.pdf".
			_defaultName = defaultName.Replace("/", " ");

			if (AppGlobal.Browsers.BrowserType == AppGlobal.BrowserTypes.IE)
			{
				_browser = new LSBrowser_IE();
			}
            else
            {
				_browser = new LSBrowser_Chrome();
			}


			// Puts the chosen browser inside the control's PART_Browser element.
			PART_Browser.Content = _browser;

			// A null, empty or whitespace-only argument string becomes null before it is passed to
			// PrintPDF.WritePDF.
			_pdfArguments = String.IsNullOrWhiteSpace(pdfArguments) ? null : pdfArguments;
		}
		#region DependencyProperties

		public static readonly DependencyProperty ShowToolbarProperty = DependencyProperty.Register(
			"ShowToolbar",
			typeof(Visibility),
			typeof(DrabetroReportViewer), new UIPropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Visibility of the toolbar. It defaults to Visible.
		/// </summary>
		public Visibility ShowToolbar
		{
			get { return (Visibility)GetValue(ShowToolbarProperty); }
			set { SetValue(ShowToolbarProperty, value); }
		}

		public static readonly DependencyProperty ShowExcelReportButtonProperty = DependencyProperty.Register(
			"ShowExcelReportButton",
			typeof(bool),
			typeof(DrabetroReportViewer), new UIPropertyMetadata(true));

		/// <summary>
		/// Defaults to true, unlike the other bool flags.
		/// </summary>
		public bool ShowExcelReportButton
		{
			get { return (bool)GetValue(ShowExcelReportButtonProperty); }
			set { SetValue(ShowExcelReportButtonProperty, value); }
		}

		public static readonly DependencyProperty ShowHtmlButtonProperty = DependencyProperty.Register(
			"ShowHtmlButton",
			typeof(Visibility),
			typeof(DrabetroReportViewer), new UIPropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Collapsed until NavigateToString receives a report that has an HTML version.
		/// </summary>
		public Visibility ShowHtmlButton
		{
			get { return (Visibility)GetValue(ShowHtmlButtonProperty); }
			set { SetValue(ShowHtmlButtonProperty, value); }
		}

		public static readonly DependencyProperty ShowExcelButtonProperty = DependencyProperty.Register(
			"ShowExcelButton",
			typeof(Visibility),
			typeof(DrabetroReportViewer), new UIPropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Starts Visible, but each call to NavigateToString with a report recomputes it, and a
		/// null report collapses it.
		/// </summary>
		public Visibility ShowExcelButton
		{
			get { return (Visibility)GetValue(ShowExcelButtonProperty); }
			set { SetValue(ShowExcelButtonProperty, value); }
		}

		public static readonly DependencyProperty ShowXSLButtonProperty = DependencyProperty.Register(
			"ShowXSLButton",
			typeof(Visibility),
			typeof(DrabetroReportViewer), new PropertyMetadata(Visibility.Collapsed));

		public Visibility ShowXSLButton
		{
			get { return (Visibility)GetValue(ShowXSLButtonProperty); }
			set { SetValue(ShowXSLButtonProperty, value); }
		}

		#endregion

		private string Replace(string str)
		{
			// Clean up xslt data to get rid of extraneous whitespace characters at the start of the document
			str = str?.Replace("&#xD;&#xA;", "");
			if (string.IsNullOrEmpty(str))
				return str;
			else
				return str.Replace("@@RunBy", _RunBy).Replace("@@CreatedOn", _CreatedOn);
		}

		#region Public methods

		/// <summary>
		/// Recording the URL before navigating is what later makes the save, copy, refresh and
		/// open-in-browser actions use this address.
		/// </summary>
		public void NavigateTo(string url)
		{
			_lastUrl = url;
			_browser.NavigateTo(url);
		}

		/// <summary>
		/// The run-by and created-on values must be stored before Replace runs, because Replace
		/// reads them.
		/// </summary>
		public void NavigateToString(string html, string xml, IReport report, string runBy, string createdOn)
		{
			_RunBy = runBy;
			_CreatedOn = createdOn;

			// Clean up xslt data to get rid of extraneous whitespace characters at the start of the document

			_html = Replace(html);
			_xml = xml;
			_report = report;

            // A null report collapses both the HTML and Excel buttons.
            ShowHtmlButton = (_report != null && _report.HasHtmlReport) ? Visibility.Visible : Visibility.Collapsed;
            ShowExcelButton = _report != null && _report.HasExcelReport ? Visibility.Visible : Visibility.Collapsed;

			_browser.NavigateToString(_html);
		}

		/// <summary>
		/// Shows the HTML without storing it. Saves and copies still use _lastUrl or the HTML from
		/// an earlier NavigateToString call.
		/// </summary>
		public void NavigateToString(string html)
		{

			_browser.NavigateToString(html);
		}

		/// <summary>
		/// Going to about:blank first makes the second navigation a change of address rather than a
		/// repeat of the current page.
		/// </summary>
		private void refresh()
		{
			string url = _lastUrl;
			NavigateTo("about:blank");
			NavigateTo(url);
		}
		#endregion

		#region Get Report data from Url

		/// <summary>
		/// Downloads the whole page body synchronously. Any exception from OpenRead goes up to the
		/// button handler.
		/// </summary>
		private string getHtml()
		{
			if (string.IsNullOrEmpty(_lastUrl))
			{
				return _html;
			}

			string html = "";

			LoggingWebClient c = new LoggingWebClient("HTML Report");
			using (StreamReader reader = new StreamReader(c.OpenRead(_lastUrl)))
			{
				html = reader.ReadToEnd();
			}

			return html;
		}

		private String getXml()
		{
			if (string.IsNullOrEmpty(_lastUrl))
			{
				return null;
			}

			String xml = "";

			LoggingWebClient c = new LoggingWebClient("XML Report");
			var xmlAddress = _lastUrl.Replace("/REPORT", "/REPORTXML");
			using (StreamReader reader = new StreamReader(c.OpenRead(xmlAddress)))
			{
				xml = reader.ReadToEnd();
			}

			return xml;
		}

		/// <summary>
		/// Returns the raw body from the /REPORTEXCEL address. A body of exactly "NoExists" is
		/// treated by SaveToExcel as meaning there is no Excel version.
		/// </summary>
		private String getExcel()
		{
			if (string.IsNullOrEmpty(_lastUrl))
			{
				return null;
			}

			String xml = "";

			LoggingWebClient c = new LoggingWebClient("Excel Report");
			var xmlAddress = _lastUrl.Replace("/REPORT", "/REPORTEXCEL");
			using (StreamReader reader = new StreamReader(c.OpenRead(xmlAddress)))
			{
				xml = reader.ReadToEnd();
			}

			return xml;
		}
		#endregion

		#region Browser methods

		private void Print()
		{
			_browser.Print();
		}

		/// <summary>
		/// Null or empty XML goes straight to the warning. Cancel returns quietly. The return
		/// inside the writer block skips the warning after a good save.
		/// </summary>
		private void SaveXML()
		{
			String xml = getXml();
			if (!String.IsNullOrEmpty(xml))
			{
				using (SaveFileDialog dialog = new SaveFileDialog())
				{
					//default should be appraisal name.
					dialog.FileName = _defaultName + ".xml";
					dialog.CheckFileExists = false;
					dialog.CheckPathExists = true;
					dialog.Filter = "Xml Files (*.xml) | *.xml";
					dialog.Title = International.LocalisedWithComment("Save appraisal(s) As...", "Title for file dialog when a user saves an appraisal.");

					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
					{
						return;
					}

					//Save button pressed
					using (StreamWriter writer = new StreamWriter(dialog.FileName))
					{
						writer.Write(xml);
						return;
					}
				}
			}

			MessageBox.Show(
				International.LocalisedWithComment("Save failed. Cannot read the xml data from the browser.", "Message diaplayed when saving an appraisal fails."),
				"ProVal LS",
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		/// <summary>
		/// Same flow as SaveXML, using the HTML source and showing the same warning text.
		/// </summary>
		private void SaveHTML()
		{
			var html = getHtml();
			if (!String.IsNullOrEmpty(html))
			{
				using (SaveFileDialog dialog = new SaveFileDialog())
				{
					//default should be appraisal name.
					dialog.FileName = _defaultName + ".html";
					dialog.CheckFileExists = false;
					dialog.CheckPathExists = true;
					dialog.Filter = "Html Files (*.html) | *.html";
					dialog.Title = International.LocalisedWithComment("Save appraisal(s) As...", "Title for file dialog when a user saves an appraisal.");

					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
					{
						return;
					}

					//Save button pressed
					using (StreamWriter writer = new StreamWriter(dialog.FileName))
					{
						writer.Write(html);
						return;
					}
				}
			}

			MessageBox.Show(
				International.LocalisedWithComment("Save failed. Cannot read the xml data from the browser.", "Message diaplayed when saving an appraisal fails."),
				"ProVal LS",
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
		}

		/// <summary>
		/// Empty or missing HTML shows a warning and leaves the clipboard as it was.
		/// </summary>
		private void CopyToClipboardHtml()
		{
			String html = getHtml();
			if (!String.IsNullOrEmpty(html))
			{
				//copy html to clipboard
				Clipboard.SetText(html);
			}
			else
			{
				//error copying html
				string error = International.LocalisedWithComment("Copy failed. Cannot read the html data from the browser.", "Message displayed when a copy of HTML to the clipboard fails");
				MessageBox.Show(error, "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}


		/// <summary>
		/// Save to Excel with SaveFile()
		/// </summary>
		private void SaveToExcel()
		{
			// Downloads before showing the dialog, so the "NoExists" case is reported without
			// asking for a file path.
			var excel = getExcel();
            if (excel == "NoExists")
            {
				string error = "To open this report in Microsoft Excel, first save this report as a HTML file, then load the file from Excel.";
				MessageBox.Show(error, "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			// The downloaded text is written as it is, after cleanup, to the chosen .xml file.
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				//default should be appraisal name.
				dialog.FileName = _defaultName + ".xml";
				dialog.CheckFileExists = false;
				dialog.CheckPathExists = true;
				dialog.Filter = "Excel Xml Files (*.xml) | *.xml";
				dialog.Title = International.LocalisedWithComment("Save report As...", "Title for file dialog when a user saves a report.");

				//Save button pressed
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
				{
					SaveToExcel(excel, dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Save to Excel
		/// </summary>
		private void SaveToExcel(String excel, String path)
		{
			// Checks for the marker again. When called from the parameterless overload, that case
			// has already returned.
			if (excel == "NoExists")
			{
				string error = "To open this report in Microsoft Excel, first save this report as a HTML file, then load the file from Excel.";
				MessageBox.Show(error, "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			// Null or empty content shows the save-failed warning and writes no file.
			if (!string.IsNullOrEmpty(excel))
			{
					// Remove components of excel file that Excel just can't handle - NaN and Infinity
					excel = excel.Replace("Infinity", "").Replace("NaN", "");

					// Excel report run by & created on data not readable by excel        
					excel = Replace(excel);

					using (StreamWriter writer = new StreamWriter(path))
					{
						writer.Write(excel);
					}
				}
			else
			{
				string error =
				    "Save failed.  To open this report in Microsoft Excel, first save this report as a HTML file, then load the file from Excel.";
				MessageBox.Show(error, "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		#endregion

		#region PDF
		public void ToPDF()
		{
			// Stops with a message when the converter file is missing, before any download or
			// dialog.
			if (!File.Exists(AppGlobal.Browsers.Html2PdfConverter))
			{
				MessageBox.Show("The PDF converter is missing: please contact DRABETRO.", "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}
			var html = getHtml();

			// Empty HTML throws an ArgumentException. The button handler does not catch it.
			if (String.IsNullOrEmpty(html))
			{
				Converter.IsEquivalentTo("HTML data cannot be empty.", "", StringComparison.InvariantCulture);
				throw new ArgumentException(International.LocalisedWithComment("HTML data cannot be empty.", "Shown when browser contains no HTML."), "html");
			}

			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				//default should be appraisal name.
				dialog.FileName = _defaultName + ".pdf";
				dialog.CheckFileExists = false;
				dialog.CheckPathExists = true;
				dialog.Filter = "PDF Files (*.pdf) | *.pdf";
				dialog.Title = International.LocalisedWithComment("DRABETRO ProVal LS - Save PDF Report As:", "Title for dialog shown when a user saves a report as PDF.");

				//popup a save dialog
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
				{
					Stream output;
					// The dialog's stream opens the chosen file, and WritePDF writes the converted
					// report into it.
					if ((output = dialog.OpenFile()) != null)
					{
						try
						{
							// Shows a busy cursor during the conversion. The finally block
							// restores it even when the conversion fails.
							Mouse.OverrideCursor = Cursors.AppStarting;
							PageSettings settings = new PageSettings();
							PrintPDF.WritePDF(html, output, new System.Drawing.Size(210, 297), _timeoutSeconds, _pdfArguments);

							// Opens the finished PDF with its default program only if the file
							// exists at the chosen path.
							if (File.Exists(dialog.FileName))
							{
								Process.Start(dialog.FileName);
							}
							else
							{
								MessageBox.Show(International.LocalisedWithComment("Cannot print PDF report.", "Message shown when a PDF report cannot be printed."), "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
							}
						}
						catch (Exception ex)
						{
							// Conversion errors are only written to the log, and no message is
							// shown.
							Converter.WriteToLog(() => ex.ToString());
						}
						finally
						{
							Mouse.OverrideCursor = null;
						}
					}
				}
			}
		}
		#endregion

		#region Event handlers
		private void btnToPDF_Click(object sender, RoutedEventArgs e)
		{
			ToPDF();
		}

		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			Print();
		}

		private void btnSaveXML_Click(object sender, RoutedEventArgs e)
		{
			SaveXML();
		}

		private void btnSaveHTML_Click(object sender, RoutedEventArgs e)
		{
			SaveHTML();
		}

		private void btnCopyClipboardHtml_Click(object sender, RoutedEventArgs e)
		{
			CopyToClipboardHtml();
		}

		private void btnSaveExcel_Click(object sender, RoutedEventArgs e)
		{
			SaveToExcel();
		}

		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			refresh();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void btnCopyXSLHTML_Click(object sender, RoutedEventArgs e)
		{
			// Needs _report to have been set by NavigateToString with a non-null report.
			Clipboard.SetText(_report.XsltHtml);
		}

		private void btnCopyXSLExcel_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(_report.XsltExcel);
		}

		private void btnOpenInBrowser_Click(object sender, RoutedEventArgs e)
		{
			// Opens the last URL in its default handler. It does nothing useful when only
			// NavigateToString has been used.
			Process.Start(_lastUrl);
		}

		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			// Only the Chrome-based browser supports zooming, in steps of 0.2. With the IE-based
			// browser, the zoom buttons do nothing.
			if (_browser is LSBrowser_Chrome)
			{
				((LSBrowser_Chrome)_browser).ZoomLevel += 0.2;
			}
		}

		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			if (_browser is LSBrowser_Chrome)
			{
				((LSBrowser_Chrome)_browser).ZoomLevel -= 0.2;
			}
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Releases the hosted browser. The null-conditional call does nothing when the cast gives
		/// null.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)_browser)?.Dispose();
		}

		#endregion
	}
}
