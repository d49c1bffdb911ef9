/*
 * Edits the global settings rows and converts stored appraisals in the background. gGlobals loads
 * the Global rows from the shared connection context, sorted by name, and wraps each row in a
 * gGlobal. The wrapper tells the view which input fits the row's type and whether the name filter
 * shows it, and it deletes its row at once when flagged. Adding a row also saves at once, while
 * Close submits the remaining edits and warns about a restart when the submit reports changes. The
 * conversion runs on a thread pool thread, posts progress to the UI thread through the dispatcher,
 * and stops between appraisals when the abort flag is set.
 */
namespace Landscape
{
    using Landscape.Business.Data;
    using Landscape.Data;
    using Landscape.Helper.ThreadedCollections.old;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using MibeTo;
    using Action = System.Action;
    using SelleRia;
    using LandscapeHelper;
    using Landscape.Plugin;

    /// <summary>
    /// PPGlobals.xaml.cs
    /// </summary>
    public partial class PPGlobals : UserControl, IClose
    {
        /// <summary>
        /// Filter_TextChanged treats the default "Name" like an empty filter, so every row stays
        /// visible.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register(
                "Filter",
                typeof(string),
                typeof(PPGlobals),
                new PropertyMetadata("Name"));

        public static readonly DependencyProperty GlobalsProperty =
            DependencyProperty.Register(
            "Globals",
            typeof(gGlobals),
            typeof(PPGlobals),
            new UIPropertyMetadata());

        /// <summary>
        /// True while a conversion runs. Only StartConvertionProcess and FinishConvertionProcess,
        /// run on the UI thread, change it.
        /// </summary>
        public static readonly DependencyProperty IsConvertingAppraisalsProperty =
            DependencyProperty.Register(
            "IsConvertingAppraisals",
            typeof(bool),
            typeof(PPGlobals),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Progress counters for the conversion: the current appraisal number out of
        /// AppraisalTotalCounter. FinishConvertionProcess resets both to 0.
        /// </summary>
        public static readonly DependencyProperty AppraisalCounterProperty =
            DependencyProperty.Register(
            "AppraisalCounter",
            typeof(int),
            typeof(PPGlobals),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty AppraisalTotalCounterProperty =
            DependencyProperty.Register(
            "AppraisalTotalCounter",
            typeof(int),
            typeof(PPGlobals),
            new UIPropertyMetadata(0));

        /// <summary>
        /// Abort flag written by the UI thread and read by the worker loop. It is volatile so the
        /// worker sees the change on its next check.
        /// </summary>
        private volatile bool _StopConvertionProcess = false;

        /// <summary>
        /// Initializes a new instance of the PPGlobals class.
        /// </summary>
        public PPGlobals()
            : base()
        {
            this.InitializeComponent();
            // Loads the globals from the shared connection context when the control is created.
            this.Globals = new gGlobals(null, Connection.Context);
        }


        public string Filter
        {
            get
            {
                return (string)this.GetValue(FilterProperty);
            }
            set
            {
                this.SetValue(FilterProperty, value);
            }
        }

        public gGlobals Globals
        {
            get
            {
                return (gGlobals)this.GetValue(GlobalsProperty);
            }
            set
            {
                this.SetValue(GlobalsProperty, value);
            }
        }


        public bool IsConvertingAppraisals
        {
            get
            {
                return (bool)this.GetValue(IsConvertingAppraisalsProperty);
            }
            set
            {
                this.SetValue(IsConvertingAppraisalsProperty, value);
            }
        }

        public int AppraisalCounter
        {
            get
            {
                return (int)this.GetValue(AppraisalCounterProperty);
            }
            set
            {
                this.SetValue(AppraisalCounterProperty, value);
            }
        }

        public int AppraisalTotalCounter
        {
            get
            {
                return (int)this.GetValue(AppraisalTotalCounterProperty);
            }
            set
            {
                this.SetValue(AppraisalTotalCounterProperty, value);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));

            Application.App.CloseCurrentTab(false);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnAdd"));

            // gGlobals.AddNew creates and saves the new row at once, not on Close.
            if (this.Globals != null)
            {
                this.Globals.AddNew();
            }
        }

        public void Close()
        {
            bool SubChanges = false;
            if (this.Globals != null)
            {
                // Changes are submitted only when globals were loaded, and the result of
                // SubmitChanges decides whether the restart warning appears.
                SubChanges = Connection.SubmitChanges(this.Globals.Context, false);
            }

            if (SubChanges)
            {
                LandscapeHelper.International.MessageBox.Show("Globals have changed. Please restart the application for the changes to take effect.", "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnConvertAllRelationalAppraisals_Click(object sender, RoutedEventArgs e)
        {
            // The conversion runs on a thread pool thread so the UI stays responsive. Each UI
            // update it makes goes through the dispatcher.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConvertRelationalAppraisals));
        }

        private void ConvertRelationalAppraisals(object state)
        {
            int cnt = 1;
            // Only appraisals with no stored XML are selected. The list is materialised before the
            // loop so its count can be reported up front.
            List<Appraisal> appraisals = Connection.Context.Appraisals.Filter(a => a.GetAppraisalXml(false) == null).ToList();
            this._StopConvertionProcess = false;

            // BeginInvoke queues the call on the UI thread without waiting, because dependency
            // properties may only be set from the thread that owns the control.
            this.Dispatcher.BeginInvoke(new Action(() => { this.StartConvertionProcess(appraisals.Count); }));

            foreach (Appraisal appraisal in appraisals)
            {
                // The abort flag is checked only between appraisals, so an appraisal already being
                // converted finishes first.
                if (this._StopConvertionProcess)
                {
                    break;
                }
                this.Dispatcher.BeginInvoke(new Action(() => { this.ContinueConvertionProcess(cnt); }));
                try
                {
                    // Each appraisal's XML is read back, deserialised into a business appraisal
                    // and saved. The business object is disposed after each appraisal.
                    using (ProValLS.BusinessRules.cBusinessAppraisal pan = new ProValLS.BusinessRules.cBusinessAppraisal(null, (int)ProValLS.BusinessRules.DataLinkEnum.Questions.Appraisal))
                    {
                        pan.Appraisal = appraisal;
                        string xml = Landscape.Data.Appraisal.GetAppraisalXml(appraisal.aID, false);
                        pan.Deserialize(xml, true, 0);

                        pan.Save();
                    }
                }
                catch (Exception ex)
                {
                    // A failing appraisal is logged and skipped, the loop goes on with the next
                    // one, and cnt still advances in the finally block.
                    DebugOnlyBase.Break();
                    Converter.WriteToLog(() => ex.ToString());
                }
                finally
                {
                    ++cnt;
                }
            }
            // Runs whether the loop ended normally or by abort, and takes the view out of
            // converting mode.
            this.Dispatcher.BeginInvoke(new Action(() => { this.FinishConvertionProcess(); }));
        }

        private void StartConvertionProcess(int appraisals)
        {
            this._StopConvertionProcess = false;
            // Starts progress at 0 out of the total and switches the view into converting mode.
            this.AppraisalCounter = 0;
            this.AppraisalTotalCounter = appraisals;
            this.IsConvertingAppraisals = true;
        }

        private void ContinueConvertionProcess(int appraisal)
        {
            this.AppraisalCounter = appraisal;
        }

        private void FinishConvertionProcess()
        {
            this.IsConvertingAppraisals = false;
            this.AppraisalCounter = 0;
            this.AppraisalTotalCounter = 0;
        }

        private void btnAbortConvertionProcess_Click(object sender, RoutedEventArgs e)
        {
            // Only requests a stop: the worker finishes its current appraisal and then posts
            // FinishConvertionProcess.
            this._StopConvertionProcess = true;
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A filter of one or two characters is ignored and visibility is left as it was, so
            // filtering starts at the third character.
            if (this.Globals == null ||
                (this.Filter.Length > 0) && this.Filter.Length < 3)
            {
                return;
            }

            foreach (gGlobal g in this.Globals)
            {
                // An empty filter, the default "Name" or a short filter shows every row. Otherwise
                // a row is visible when its name contains the filter, ignoring case: "tax" keeps
                // "Sales Tax" and hides "Discount Rate".
                g.IsVisible = !(this.Filter == "" || this.Filter == "Name" || this.Filter.Length < 3) ?
                              g.Data.gName.ToLower().Contains(this.Filter.ToLower()) : true;
            }
        }
    }

    /// <summary>
    /// Collection of gGlobal wrappers over one data context. Each wrapper reaches back through
    /// gParent to save or remove itself.
    /// </summary>
    public class gGlobals : ThreadSafeCollection<gGlobal>
    {
        private LandscapeDBDataContext _Context;

        /// <summary>
        /// Property IDs passed to OnChange and matched by the PropID attributes.
        /// </summary>
        public enum Props : int
        {
            MySelf,
            Context
        }

        #region Constructor
        public gGlobals(ILightBindingSource parent, LandscapeDBDataContext context)
            : base(parent, 0)
        {
            this.Context = context;

                // Rows are added sorted by name, each wrapped in a gGlobal that points back to
                // this collection.
                foreach (Global global in context.Globals.OrderBy(gl => gl.gName))
                {
                    this.Add(new gGlobal(this, global));
                }
        }
        #endregion

        #region Properties
        [PropID((int)Props.Context)]
        public LandscapeDBDataContext Context
        {
            get
            {
                return this._Context;
            }
            set
            {
                // Assigning the same context again raises no change notification.
                if (this._Context == value) return;
                this._Context = value;
                this.OnChange((int)Props.Context, value);
            }
        }
        #endregion Properties

        #region Methods
        public void AddNew()
        {
            // The default name embeds the current time to the millisecond, so the lookup by name
            // after saving finds this new row rather than an earlier default item.
            string name = string.Format(International.LocalisedWithComment("New item on {0}", "Default name for a new global setting: 0=date"),
                                        DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"));
            // The row is saved before it is wrapped, and then read back from the context by that
            // name to get the stored entity.
            Global newGlobal = Global.Create(name, International.LocalisedWithComment("New value", "Default value for a new global setting"), this.Context);
            this.SaveChanges();

            Global g = this.Context.Globals.SingleEntity(gl => gl.gName == name);
            this.Add(new gGlobal(this, g));
        }
        public void SaveChanges()
        {
            // AddNew and gGlobal.DeleteChanged use this so that each add or delete is stored at
            // once.
            Connection.SubmitChanges(this.Context, true);
        }
        #endregion Methods
    }

    /// <summary>
    /// Wraps one Global row for binding. It exposes which input the row should show, whether the
    /// row passes the name filter, and a Delete flag.
    /// </summary>
    public class gGlobal : LightBindingSource
    {
        private gGlobals _gParent;
        private Global _Data;
        private bool _Delete;
        private bool _ShowText;
        private bool _ShowCheckBox;
        private bool _ShowDate;
        private bool _IsVisible;

        public enum Props : int
        {
            Data,
            gParent,
            ShowText,
            ShowCheckBox,
            ShowDate,
            Delete,
            IsVisible
        }

        #region Constructor
        public gGlobal(gGlobals parent, Global data)
        {
            this.gParent = parent;
            this.Data = data;
            // Rows start visible until a filter hides them.
            this.IsVisible = true;
        }
        #endregion

        #region Propery changed
        [PropID((int)Props.gParent)]
        public gGlobals gParent
        {
            get
            {
                return this._gParent;
            }
            set
            {
                if (this._gParent == value) return;
                this._gParent = value;
                this.OnChange((int)Props.gParent, value);
            }
        }

        [PropID((int)Props.Data)]
        public Global Data
        {
            get
            {
                return this._Data;
            }
            set
            {
                if (this._Data == value) return;
                this._Data = value;
                this.OnChange((int)Props.Data, value);
                if (this._Data != null)
                {
                    // The wrapper listens to the row, so a later change of its Type updates the
                    // Show flags.
                    this._Data.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_Data_PropertyChanged);
                }
                // Calling the handler with "Type" sets the Show flags for the initial type
                // straight away.
                this._Data_PropertyChanged(this.Data, new System.ComponentModel.PropertyChangedEventArgs("Type"));
            }
        }

        private void _Data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Type")
            {
                // Dates show only the date input; Double, Integer and Float show only the text
                // input. Any other type leaves the flags as they were, which for a new wrapper is
                // all false.
                switch (this.Data.Type)
                {
                    case GlobalTypes.Date: this.ShowText = false; this.ShowCheckBox = false; this.ShowDate = true; break;
                    case GlobalTypes.Double: this.ShowText = true; this.ShowCheckBox = false; this.ShowDate = false; break;
                    case GlobalTypes.Integer: this.ShowText = true; this.ShowCheckBox = false; this.ShowDate = false; break;
                    case GlobalTypes.Float: this.ShowText = true; this.ShowCheckBox = false; this.ShowDate = false; break;
                }
            }
        }

        [PropID((int)Props.Delete)]
        public bool Delete
        {
            get
            {
                return this._Delete;
            }
            set
            {
                if (this._Delete == value) return;
                this._Delete = value;
                this.OnChange((int)Props.Delete, value);
                // Setting Delete to true removes the row at once; see DeleteChanged.
                this.DeleteChanged();
            }
        }

        [PropID((int)Props.ShowText)]
        public bool ShowText
        {
            get
            {
                return this._ShowText;
            }
            set
            {
                if (this._ShowText == value) return;
                this._ShowText = value;
                this.OnChange((int)Props.ShowText, value);
            }
        }

        [PropID((int)Props.ShowCheckBox)]
        public bool ShowCheckBox
        {
            get
            {
                return this._ShowCheckBox;
            }
            set
            {
                if (this._ShowCheckBox == value) return;
                this._ShowCheckBox = value;
                this.OnChange((int)Props.ShowCheckBox, value);
            }
        }

        [PropID((int)Props.ShowDate)]
        public bool ShowDate
        {
            get
            {
                return this._ShowDate;
            }
            set
            {
                if (this._ShowDate == value) return;
                this._ShowDate = value;
                this.OnChange((int)Props.ShowDate, value);
            }
        }

        [PropID((int)Props.IsVisible)]
        public bool IsVisible
        {
            get
            {
                return this._IsVisible;
            }
            set
            {
                if (this._IsVisible == value) return;
                this._IsVisible = value;
                this.OnChange((int)Props.IsVisible, value);
            }
        }

        [DependsOn((int)gGlobal.Props.Delete)]
        public void DeleteChanged()
        {
            // Only a change to true acts; clearing the flag does nothing.
            if (!this.Delete) return;
            // Order matters: the row is marked for deletion in the shared context, the deletion is
            // submitted, and only then is the wrapper dropped from the collection.
            this.Data.DeleteOnSubmit(this.gParent.Context);
            this.gParent.SaveChanges();
            this.gParent.Remove(this);
        }
        #endregion
    }
}
