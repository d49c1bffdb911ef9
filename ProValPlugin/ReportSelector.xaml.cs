/*
 * Backs a window where the user picks and orders the child reports of a parent report. Load
 * fetches the children through Landscape.ProVal.Plugin, filters them by type and resets their
 * check and compiling flags. LoadSettings then reapplies the check state and order from a per-user
 * isolated storage file, which SaveSettings rewrites when OK is clicked. A second path,
 * LoadNodeAsynch through LoadNode to SetReportState, runs on a background thread and posts its
 * changes to the window's dispatcher, where AllReportsLoaded and CompiledReports are updated.
 * IsCancelled stays true unless OK closes the window.
 */
namespace ProValPlugin
{
    using LandscapeHelper;
    using Landscape;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO.IsolatedStorage;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Interfaces;

    public partial class ReportSelector : Theme.Controls.RootWindow
    {
        /// <summary>
        /// Captured in the constructor on the UI thread, so LoadNodeWorker can post work back to
        /// that thread from its background thread.
        /// </summary>
        private Dispatcher MainDispatcher;
        public ReportSelector()
        {
            InitializeComponent();
            this.MainDispatcher = this.Dispatcher;
        }

        public static readonly System.Windows.DependencyProperty ReportsProperty = System.Windows.DependencyProperty.Register("Reports", typeof(ObservableCollection<IReport>), typeof(ReportSelector), new System.Windows.UIPropertyMetadata(null));

        public ObservableCollection<IReport> Reports
        {
            get { return (ObservableCollection<IReport>)GetValue(ReportsProperty); }
            set { SetValue(ReportsProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a window closed any way other than the OK button reports itself as
        /// cancelled.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsCancelledProperty = System.Windows.DependencyProperty.Register("IsCancelled", typeof(System.Boolean), typeof(ReportSelector), new UIPropertyMetadata(true));

        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty AllReportsLoadedProperty = System.Windows.DependencyProperty.Register("AllReportsLoaded", typeof(System.Boolean), typeof(ReportSelector), new UIPropertyMetadata(false));

        public bool AllReportsLoaded
        {
            get { return (bool)GetValue(AllReportsLoadedProperty); }
            set { SetValue(AllReportsLoadedProperty, value); }
        }

        /// <summary>
        /// Maps report ID to compiled text; Load only creates it when null, so entries survive
        /// repeated Load calls on the same window.
        /// </summary>
        public Dictionary<Guid, string> CompiledReports { get; set; }

        public static readonly DependencyProperty CurrentReportProperty = DependencyProperty.Register("CurrentReport", typeof(Landscape.Data.Report), typeof(ReportSelector), new PropertyMetadata(null));
        public Landscape.Data.Report CurrentReport
        {
            get { return (Landscape.Data.Report)GetValue(CurrentReportProperty); }
            set { SetValue(CurrentReportProperty, value); }
        }

        public void Load(Guid? reportParentID, byte rtype)
        {
            // Held false while the list is rebuilt and set true once the reports are in place.
            this.AllReportsLoaded = false;

            if (this.CompiledReports == null)
                this.CompiledReports = new Dictionary<Guid, string>();
          
            ObservableCollection<IReport> reports = new ObservableCollection<IReport>();

            foreach (IReport rr in Landscape.ProVal.Plugin.GetChildReports(reportParentID))
            {

                // Type 2 matches any requested type: with rtype 1, children of type 1 or 2 are
                // kept and all others dropped.
                if (rr.rType == rtype || rr.rType == 2)
                    reports.Add(rr);
            }


            this.Reports = reports;

            // Unchecks every report first, so after LoadSettings only reports saved as true end up
            // checked.
            ChangeCheckState(false);

            this.AllReportsLoaded = true;
           
            this.ChangeCompilingState(false);

            // Must come after Reports is assigned, since LoadSettings looks up and reorders
            // entries in that collection.
            this.LoadSettings();
        }




        private Guid _AppraisalID { get; set; }
        private string _ConnecString { get; set; }


        public void LoadSettings()
        {
          
            try
            {
                string s = "";
                // OpenOrCreate gives a first run an empty file, which leaves the freshly loaded
                // order and unchecked state untouched.
                using (IsolatedStorageFileStream st = new IsolatedStorageFileStream("ProValLSReportSelector.set", FileMode.OpenOrCreate, Settings))
                {
                    using (StreamReader sr = new StreamReader(st))
                    {
                        s = sr.ReadToEnd();
                    }
                }

                if (!string.IsNullOrEmpty(s))
                {
                    // Matches the line endings AppendLine writes in SaveSettings on Windows; each
                    // line has the form reportID,isChecked.
                    string[] lines = s.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            
                    // Counts saved IDs that match a current report, so it is the slot the next
                    // match moves to; IDs of reports no longer present are skipped without using a
                    // slot.
                    int order = -1;

                    for(int i = 0; i < lines.Length; i++)
                    {
                        string[] kvp = lines[i].Split(',');

                        Guid rID = Guid.Parse(kvp[0]);
                        IReport report = Reports.FirstOrDefault(rrr => rrr.rID == rID);
                        if (report != null)
                        {
                            order++;
                            report.IsChecked = bool.Parse(kvp[1]);

                            int cur_within_coll = Reports.IndexOf(report);
                            // Example: with Reports A,B,C and saved lines for C then A, C moves
                            // from 2 to 0, giving C,A,B, and A is already at 1 and stays there.
                            // Reports missing from the file end up after all saved ones.
                            if (cur_within_coll != order)
                            {
                                // Keeps Move in range if the file lists the same ID more than
                                // once, which pushes order past the last index.
                                if (order < Reports.Count)
                                    Reports.Move(cur_within_coll, order);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A malformed line, such as a bad Guid or bool, ends the loop here; lines before
                // it have already been applied.
                Converter.WriteToLog(() => ex.ToString());

                DebugOnlyBase.Break();
            }
        }

        public void SaveSettings()
        {
            // This thread's builder is reused, so it is cleared first to drop text left from an
            // earlier save.
            StringBuilder sb = threadSafeStringBuilder;
            sb.Clear();
            foreach(IReport r in this.Reports)
            {
                sb.AppendLine(string.Format("{0},{1}",r.rID,r.IsChecked)); 
            }


            // FileMode.Create truncates the file, so it holds exactly the current order and check
            // states.
            using (IsolatedStorageFileStream st = new IsolatedStorageFileStream("ProValLSReportSelector.set", FileMode.Create, Settings))
            {
                using (StreamWriter sw = new StreamWriter(st))
                {
                    sw.Write(sb.ToString());
                }
            }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own builder, created lazily by the getter below.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder = null;
        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }
        


        /// <summary>
        /// A single user store scoped to this assembly, opened on first use and shared by every
        /// ReportSelector.
        /// </summary>
        private static IsolatedStorageFile _settings = null;
        private static IsolatedStorageFile Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = IsolatedStorageFile.GetUserStoreForAssembly();

                }

                return _settings;
            }
        }

        private void LoadNodeAsynch(Landscape.Data.Report r)
        {
     
            // A background thread does not keep the process alive; the report is passed to the
            // worker wrapped in an object array.
            Thread t = new Thread(new ParameterizedThreadStart(LoadNodeWorker));
            t.Name = "Report Compiler";
             t.IsBackground = true; 
            t.Start(new object[] { r });

        }

        private delegate void SetReportStateDelegate();
        private void LoadNodeWorker(object state)
        {
            try
            {
                // If the array element is not an IReport this yields null, and LoadNode returns at
                // once.
                IReport r = (state as object[])[0] as IReport;
                LoadNode(r);
                // Runs the same check a second time through the change handler, passing no event
                // arguments.
                r_PropertyChanged(r, null);
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());

                DebugOnlyBase.Break();
            }
        }

        private void LoadNode(IReport report)
        {
            if (report == null)
                return;

            Guid id = report.rID;

            // Only checked reports without a compiled entry get the two dispatcher posts below;
            // all others are left as they are.
            if (!CompiledReports.ContainsKey(id) && report.IsChecked)
            {

                SetReportStateDelegate beginCompilingReport = delegate()
                {
                   

                    // Runs on the UI thread: if any checked report is still flagged as compiling,
                    // the whole set is marked not loaded.
                    if (Reports.Where(r1 => r1.IsCompiling && r1.IsChecked).Any())
                        this.AllReportsLoaded = false;

                   
                };

                this.MainDispatcher.BeginInvoke(beginCompilingReport);

                string node = null;

                bool isCompiling = report.IsCompiling;

                SetReportStateDelegate setReportState = delegate()
                {
                    // node is still null when this runs, so SetReportState only clears IsCompiling
                    // for the report and records nothing in CompiledReports.
                    SetReportState(id, false, node);
                };

                // Posted after beginCompilingReport at the same priority, so the dispatcher runs
                // the compiling check before this clears the flag.
                this.MainDispatcher.BeginInvoke(setReportState);

            }
        }


        private void r_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Event arguments are ignored; a sender that is not an IReport becomes null, and
            // LoadNode then returns.
            IReport report = sender as IReport;

            LoadNode(report);
        }

        private void SetReportState(Guid reportID, bool isCompiling, string node)
        {
            try
            {
                foreach (IReport report in Reports.Where(r => r.rID == reportID))
                {
                    report.IsCompiling = isCompiling;
                    // A null node returns from the whole method, so later reports with the same ID
                    // are not updated and AllReportsLoaded keeps its value.
                    if (node == null)
                        return;

                    // An existing entry is replaced rather than added again, so a report compiled
                    // twice keeps a single entry.
                    if (CompiledReports.ContainsKey(reportID))
                        CompiledReports[reportID] = node;
                    else
                        CompiledReports.Add(reportID, node);

                    // The set counts as loaded only once no checked report is still compiling.
                    if (!Reports.Where(r => r.IsCompiling && r.IsChecked).Any())
                        this.AllReportsLoaded = true;

                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());

                DebugOnlyBase.Break();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "Ok clicked");

            this.SaveSettings();
            // Settings are saved only on OK and before the window closes; Cancel leaves the
            // previous file as it was.
            this.IsCancelled = false;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "Cancel clicked");
            this.IsCancelled = true;
            this.Close();
        }

        /// <summary>
        /// The mouse-down and click handlers for selecting all or none all route to
        /// ChangeCheckState.
        /// </summary>
        private void SelectAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChangeCheckState(true);
        }

        private void ClearSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChangeCheckState(false);
        }

        private void ChangeCheckState(bool state)
        {
            foreach (IReport rr in this.Reports)
                rr.IsChecked = state;
        }

        private void ChangeCompilingState(bool state)
        {
            foreach (IReport rr in this.Reports)
                rr.IsCompiling = state;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            ChangeCheckState(true);
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            ChangeCheckState(false);
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentReport == null)
                return;
            int current = this.Reports.IndexOf(this.CurrentReport);
            // An index of -1 means CurrentReport is not in the list and 0 means it is already
            // first; both leave the order unchanged.
            if (current < 1)
                return;

            this.Reports.Move(current, current - 1);
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentReport == null)
                return;
            int current = this.Reports.IndexOf(this.CurrentReport);
            // Leaves the list alone when the report is already last.
            if (current >= this.Reports.Count -1)
                return;
            this.Reports.Move(current, current + 1);
        }
    }
}
