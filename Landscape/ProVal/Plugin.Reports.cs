/*
 * Handles the plugin's appraisal exports and report views. The export commands resolve an
 * appraisal from a tab item and ask for a target path through a save dialog. They then pass the
 * appraisal and path to AppraisalTools.Export in XML or JSON. The XMLReport overloads reduce their
 * inputs, step by step, to a list of appraisal IDs and a list of report IDs. They set up the local
 * web server when none exists and point a report viewer at a localhost URL built from those IDs.
 * CombineReport lets the user pick reports before building that view, and the chart, collapse and
 * section-map commands act on the ProVal window hosted in a tab.
 */
using AppGlobal;
using Interfaces;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Plugin;
using ProValLS.BusinessRules;
using ProValPlugin;
using ProValPlugin.WebServer;
using DRABETRO.UI.Controls;
using MibeTo;
using SelleRia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Landscape.ProVal
{
	/// <summary>
	/// Landscape Plugin for ProVal
	/// </summary>
	public partial class Plugin : IPlugin, IMenus
    {
        #region Get Filename
        /// <summary>
        /// Returns the filename to use to save the appraisal
        /// </summary>
        /// <param name="appraisalName">The default file name - will be sanitised</param>
        /// <returns><em>null</em> if user cancels, Otherwise the filename.</returns>
        private string GetFileName(string appraisalName, string extention)
        {
            // Allow user to select directory
            string filename;
            // The chosen name is copied into filename inside the using block, so it is still
            // available after the dialog is disposed.
            using (var sfd = new System.Windows.Forms.SaveFileDialog())
            {
                // A file that does not exist yet may be picked, but its directory must exist.
                sfd.CheckFileExists = false;
                sfd.CheckPathExists = true;
                sfd.Filter = OFD_FILTER;
                // The suggested name is the sanitised appraisal name plus a dot and the extension,
                // e.g. "json" is appended as ".json".
                sfd.FileName = Converter.SanitizePath(appraisalName) + '.' + extention;
                sfd.Title = "Save appraisal As...".LocalisedWithComment("Title for save appraisal dialog");
                // Only Cancel returns null; any other dialog result is taken as a chosen file.
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    return null;
                filename = sfd.FileName;
            }

            return filename;
        }
        #endregion

        #region Export to Xml
        public void ExportToXml(object tabItem)
        {
			var app = GetAppraisal(tabItem);
			// No export happens when no appraisal can be resolved from the tab item.
			if (app == null)
				return;

            // Allow user to select directory
            string filename = GetFileName(app.SchemeName ?? app.Name, "sdsappraisal");
            // The scheme name is suggested first, falling back to the appraisal name; a cancelled
            // dialog or a blank path stops the export before anything is written.
            if (string.IsNullOrWhiteSpace(filename))
                return;

			// Save
            AppraisalTools.Export(app, filename, Formats.XML);
        }

        /// <summary>
        /// Follows the same steps as ExportToXml, but suggests a .json name and writes the JSON
        /// format, using the same dialog filter.
        /// </summary>
        public void ExportToJson(object tabItem)
        {
            var app = GetAppraisal(tabItem);
            if (app == null)
                return;

            // Allow user to select directory
            string filename = GetFileName(app.SchemeName ?? app.Name, "json");
            if (string.IsNullOrWhiteSpace(filename))
                return;

            // Save
            AppraisalTools.Export(app, filename, Formats.JSON);
        }
        #endregion

        #region Reports
        public static FrameworkElement XMLReport(DRABETROTabItem src, Guid reportID, string defaultName)
        {
            // Returns null when the tab does not host a ProVal window, so callers must handle a
            // missing view.
            var vm = src.Content as ProVal.IProValWindow;
            if (vm != null)
                return XMLReport(vm.CurrentAppraisal.Appraisal, reportID, defaultName);

            return null;
        }

        public static FrameworkElement XMLReport(Guid appraisalID, Guid reportID, string defaultName)
        {
            // First throws when no stored appraisal has this ID, rather than returning null.
            return XMLReport(Connection.Context.Appraisals.First(entity => entity.aID == appraisalID), reportID, defaultName);
        }

        public static FrameworkElement XMLReport(IEditableAppraisal appraisal, Guid reportID, string defaultName)
        {
            // Wraps the single appraisal in a one-element list so it goes through the list
            // overload and then the ID-list overload.
            return XMLReport( new List<IEditableAppraisal>() { appraisal }, reportID, defaultName);
        }

        public static FrameworkElement XMLReport(IEditableAppraisal appraisal, IEnumerable<Guid> reportIDs, string defaultName)
        {
            try
            {
                // The wait cursor is shown while the viewer is built, and the finally block clears
                // it even if building throws.
                Mouse.OverrideCursor = Cursors.Wait;
                return XMLReport(new List<Guid>() {appraisal.aID}, reportIDs.ToList(), defaultName);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        public static FrameworkElement XMLReport(IEnumerable<IEditableAppraisal> appraisals, Guid reportID, string defaultName)
        {
            // Only the appraisal IDs are passed on; the report server looks data up by ID.
            return XMLReport(appraisals.Select(entity => entity.aID).ToList(), new List<Guid>(){ reportID }, defaultName);
        }
        
        public static FrameworkElement XMLReport(List<Guid> appraisals, List<Guid> reports, string defaultName)
        {
            //get the timeout
            string timeoutSeconds = Connection.GetGlobal("ReportTimeoutSeconds");
            // TryParse sets sec to 0 when it fails, so the 120-second default has to be restored
            // afterwards; otherwise a missing or bad setting would give a zero timeout.
            double sec = 120;
            if (!double.TryParse(timeoutSeconds, out sec))
                sec = 120;
            //get arguments for the pdf report converter
            string pdfArgs = Connection.GetGlobal("PDF report arguments");

            DrabetroReportViewer rv = new DrabetroReportViewer(defaultName, sec, pdfArgs);
            // The web server is created lazily on the first report, so its port is available for
            // the URL below.
            if (LSWebServer.currentWebServer == null)
                LSWebServer.SetupWebServer();
            
            rv.NavigateTo(String.Format("http://localhost:{2}/REPORT?type=REPORT&reports={0}&appraisals={1}", String.Join("&reports=", reports), String.Join("&appraisals=", appraisals), LSWebServer.currentWebServer.Port));
            // Only DRABETRO admins get the export button, and the PDF button appears only when the
            // converter executable is present on disk.
            rv.ShowExportButton = Connection.CurrentUser.IsDRABETROAdmin;
            rv.ShowPdfButton = File.Exists(Browsers.Html2PdfConverter);
      
            return rv;
        }

        public FrameworkElement XMLReport(object src, Guid reportID, string defaultName)
        {
            try
            {
                // Dispatches on the runtime type of src. A Guid only triggers a debug break, and
                // unrecognised types return null.
                if (src is DRABETROTabItem)
                    return XMLReport(src as DRABETROTabItem, reportID, defaultName);
                else if (src is AppraisalTreeNode)
                    return XMLReport((src as AppraisalTreeNode).Appraisal, reportID, defaultName);
                else if (src is Data.Appraisal)
                    return XMLReport(src as Data.Appraisal, reportID, defaultName);
                else if (src is List<Interfaces.IEditableAppraisal>)
                    return XMLReport(src as List<Interfaces.IEditableAppraisal>, reportID, defaultName);
                else if (src is cBusinessAppraisal)
                    return XMLReport((src as cBusinessAppraisal).Appraisal, reportID, defaultName);
                else if (src is Guid)
                    DebugOnlyBase.Break();

                return null;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported to the caller as null instead of being
                // rethrown.
                Converter.WriteToLog(() => e.ToString());
                DebugOnlyBase.Break();
                return null;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public FrameworkElement CombineReport(object src, Guid? reportParentID, bool isConsolidation)
        {
            try
            {
                // Clears any wait cursor left by the caller so the report selector is shown with a
                // normal cursor.
                Mouse.OverrideCursor = null;

                Guid? appraisalID = null;
                string appraisalName = string.Empty;

                IEditableAppraisal appraisal = null;

                // Tab items and tree nodes supply the appraisal object directly, while a Guid or a
                // Data.Appraisal supplies only its ID.
                if (src is DRABETROTabItem)
                {
                    var content = (src as DRABETROTabItem).Content as ProVal.IProValWindow;
                    if (content != null)
                    {
                        appraisal = content.CurrentAppraisal.Appraisal;
                        appraisalID = appraisal.aID;
                        appraisalName = appraisal.Name;
                    }
                }
                else if (src is AppraisalTreeNode)
                {
                    appraisal = (src as AppraisalTreeNode).Appraisal;
                    appraisalID = appraisal.aID;
                    appraisalName = appraisal.Name;
                }
                else if (src is Guid)
                    appraisalID = (Guid)src;
                else if (src is Data.Appraisal)
                    appraisalID = (src as Data.Appraisal).aID;

                // When only an ID was found, the appraisal is loaded from the data context, and
                // FirstOrDefault gives null if no row matches.
                if (appraisal == null)
                    appraisal = Connection.Context.Appraisals.FirstOrDefault(entity => entity.aID == appraisalID);

                // Without an ID no report can be built, so the attempt is logged and abandoned.
                if (!appraisalID.HasValue)
                {
                    Converter.WriteToLog(() => "Unable to open report - no ID");
                    return null;
                }
    
                // Allow user to select reports
                var reportsWindow = new ReportSelector();
                // Consolidation requests load the Combine report type, and all other requests load
                // the Standard type.
                reportsWindow.Load(reportParentID, isConsolidation ? (byte)ProValPlugin.WebServer.Providers.ReportProvider.ReportType.Combine : (byte)ProValPlugin.WebServer.Providers.ReportProvider.ReportType.Standard);
                reportsWindow.ShowDialog();
                // Cancelling the selector returns null without building a view.
                if (reportsWindow.IsCancelled)
                    return null;

            
                Mouse.OverrideCursor = Cursors.Wait;
                // Only the reports the user ticked are included, and the viewer is titled with the
                // appraisal name followed by " - Combined".
                return XMLReport(appraisal, reportsWindow.Reports.Where(r => r.IsChecked).Select(r => r.rID), string.Format("{0} - Combined", appraisal.Name));
            }
            catch (Exception)
            {
                // Exceptions are swallowed here and turned into a null result, without being
                // logged.
                DebugOnlyBase.Break();
                return null;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        public void FullReport(object src)
        {
            Converter.WriteToLog(() => "TODO: this should be implemented!!");
        }


        public void ShowChart(object tabItem, int type)
        {
            try
            {
                // The guard clauses below return early when the tab, its window or its appraisal
                // has the wrong type, and the finally block still clears the wait cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                var drabetroTabItem = tabItem as DRABETROTabItem;
                if (drabetroTabItem == null) return;

                var ivm = drabetroTabItem.Content as IProValWindow;
                if (ivm == null) return;

                var vm = ivm.CurrentAppraisal as cAppraisalSharedProperies;
                if (vm == null) return;

                var chart = new LightChartUC(vm);
                string chartTitle = string.Empty;

                // Type 0 draws the LTCF chart over years for any shared-properties appraisal. Type
                // 1 draws the development cashflow over months, but only for business appraisals.
                // Any other value shows nothing.
                if (type == 0)
                {
                    chart.XTitle = "Years";
                    chartTitle = "LTCF";
                    chart.SeriesCollection = vm.GetLTCFChartCollection();
                }
                else if (type == 1 && vm is cBusinessAppraisal)
                {
                    chart.XTitle = "Months";
                    chartTitle = "DevCashflow";
                    chart.SeriesCollection = (vm as cBusinessAppraisal).GetDevCashflowChartCollection();
                }
                else return;

                // The control title combines the chart kind and the appraisal name, e.g. "LTCF
                // Chart - Scheme A".
                Container.ShowControl(string.Format("{0} Chart - {1}", chartTitle, vm.Appraisal.Name), null, false, Guid.NewGuid(),
                        chart, this);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void CollapseAll(object tabItem)
        {
            // Forwards the ExpandAll key combination to the ProVal window in the tab, and does
            // nothing when the tab or its content has another type.
            var drabetroTabItem = tabItem as DRABETROTabItem;
            if (drabetroTabItem == null) return;

            var vm = drabetroTabItem.Content as ProVal.IProValWindow;
            if (vm == null) return;

            vm.KeyDownCombination(Landscape.Plugin.KeyDownCombinations.ExpandAll);
        }

        public void ExpandSectionMap( object tabItem )
        {
            // Does nothing unless the tab hosts a ProVal window.
            var drabetroTabItem = tabItem as DRABETROTabItem;
            if ( drabetroTabItem == null ) return;

            var vm = drabetroTabItem.Content as ProVal.IProValWindow;
            if ( vm == null ) return;

            vm.ExpandSectionMap();
        }
        #region Tree node access
        public delegate void AddAppraisalNodeDelegate(TreeNode node, Appraisal app, bool x, bool y);

        public List<Type> GetTreeNodeTypeForXmlDataForReport()
        {
            // Declares AppraisalTreeNode as the only tree node type this plugin handles for report
            // XML data.
            return new List<Type>() {typeof (AppraisalTreeNode)};
        }

        public string GetXmlDataForReport(List<TreeNode> appraisalNodes)
        {
            Converter.WriteToLog(() => "TODO: this should be implemented!!");
            return null;
        }
        #endregion Tree node access

        #region serialization objects for JSON report

        /// <summary>
        /// A plain property bag that implements IAppraisalTenure so tenure entries can be
        /// serialised for the JSON report.
        /// </summary>
        public class AppraisalTenureTreeItem : Landscape.Data.IAppraisalTenure
        {
            public ProductType ProductType {get; set;}
            public Guid DataID {get; set;}
            public Guid AppraisalID {get; set;}
            public Appraisal Appraisal {get; set;}
            public string Name {get; set;}
            public int Order {get; set;}
            public string XML {get; set;}
        }

        /// <summary>
        /// Every value is nullable, so fields with no data stay null in the serialised output
        /// instead of taking default values.
        /// </summary>
        public class AppraisalTenureData
        {
            public Guid? ID {get; set;}
            public string DwellingDescription {get; set;}
            public string DrabetroProductType {get; set;}
            public double? NetFloorAreaM2 {get; set;}
            public int? Units {get; set;}
            public int? Bedrooms {get; set;}
            public int? Persons {get; set;}
            public bool? Flat {get; set;}
            public bool? NewBuild {get; set;}
        }
        #endregion serialization objects for JSON report


         public delegate void OpenAppraisalDelegate(object state);
        
    }
}
