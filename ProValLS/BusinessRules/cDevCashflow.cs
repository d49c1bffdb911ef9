/*
 * Holds the development cashflow grid for a cBusinessAppraisal. The grid is a tree of
 * cDevCashflowItem rows for the cost, subsidy, handover, sales and total sections, and each row
 * has one cell per month from StartDate to EndDate. AfterDeserialize builds or reuses the fixed
 * rows, UpdateSection fills cost and subsidy children, and UpdateCashflow rebuilds the month
 * headers and signals a worker to resize every row to Columns. Three JobPool workers wait on
 * manual-reset signals: CalcWorker runs Recalculate and then the cashflow, interest and cumulative
 * passes, and the other two handle column widths and row cells. Results go back into Appraisal
 * totals, milestone dates, closing balance and peak cumulative cashflow.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Belongs to cBusinessAppraisal
    /// </summary>
    [Attributes.DefaultGenericType(typeof(cDevCashflowItem))]
    [DtdReplaceType(typeof(cDevCashflowItem))]
    public class cDevCashflow : ProValCashflow.cLightCashflowInfo
    {
        #region QueueNodes

        /// <summary>
        /// Set by StopThreads. Each worker checks it first on every run and sets e.Stop, so the
        /// jobs end even if the pool calls them again. It is volatile so that a worker thread sees
        /// the write made on the disposing thread.
        /// </summary>
        private volatile bool quit;

        public QueueNode QueueNode_UpdateColumnsVisibility { get; set; }
        public QueueNode QueueNode_UpdateCashflow { get; set; }
        public QueueNode QueueNode_UpdateDetailDates { get; set; }
        public QueueNode QueueNode_UpdateColumns { get; set; }
        public QueueNode QueueNode_MilestoneDate_StartDateChanged { get; set; }
        public QueueNode QueueNode_MilestoneDate_DatesChanged { get; set; }
        public QueueNode QueueNode_CalculateInterest { get; set; }
        public QueueNode QueueNode_CalculateEarliestDate { get; set; }
        public QueueNode QueueNode_CalculateLatestDate { get; set; }
        public QueueNode QueueNode_UpdateAppraisal { get; set; }
        public QueueNode QueueNode_SetCalcSignal { get; set; }
        public QueueNode QueueNode_EarlierTotalVisibleChanged { get; set; }
        public QueueNode QueueNode_ForecastVisibleChanged { get; set; }
        public QueueNode QueueNode_LaterTotalVisibleChanged { get; set; }
        public QueueNode QueueNode_LastDateVisibleChanged { get; set; }
        public QueueNode QueueNode_UpdateDates { get; set; }
        #endregion

        /// <summary>
        /// ThreadStatic gives each thread its own field, and the field initializer only runs once.
        /// The getter below must therefore create the builder lazily on every thread that reads it.
        /// </summary>
        [ThreadStatic]
        static StringBuilder _threadSafeStringBuilder = null;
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
        /// Fixed identities for the standard rows. AfterDeserialize passes them to CreateItem as
        /// item IDs or related IDs, so getItem can find an existing row by ID on a later load.
        /// </summary>
        public static Guid _GuidSubsidyTotal = new Guid("E119F5CD-4A39-4555-A0AB-083A3D9E2CDC");
        public static Guid _GuidSales = new Guid("9CD8FC02-95D6-49b0-9D8A-C9667A890FA7");
        public static Guid _GuidAcquisitionTotal = new Guid("42129166-A1A6-426d-8997-A1C554A6D7C1");
        public static Guid _GuidAcquisitionUnits = new Guid("CB5C8F96-F596-4ac5-8F12-3EF7E50C949F");
        /// <summary>
        /// Localised display names, computed once when the type is initialised and used as headers
        /// for unit-level rows. _UnitFeesName and _UnitOtherCostsName are passed through
        /// localisation again in AfterDeserialize.
        /// </summary>
        public static String _UnitAcquisitionCostsName = SelleRia.International.LocalisedWithComment("Unit Acquisition Costs", "Name of unit based costs");
        public static Guid _GuidWorksTotal = new Guid("52EB99BC-8130-464d-97F0-2C033BBD9E04");
        public static Guid _GuidWorksUnits = new Guid("D23A1872-4166-498d-8400-A9F320AD0D5D");
        public static String _UnitWorksCostsName = SelleRia.International.LocalisedWithComment("Unit Works Costs", "Name of unit based costs");

        public static Guid _GuidFeesTotal = new Guid("B058A09A-9BEE-49e2-BBFA-819B9E92B2B5");
        public static String _AssumptionFeesName = SelleRia.International.LocalisedWithComment("Assumptions", "Name of unit based costs");

        public static Guid _GuidFeesUnits = new Guid("003251D7-E9C8-414c-8AF2-933EC57E848A");
        public static String _UnitFeesName = SelleRia.International.LocalisedWithComment("Unit Fees", "Name of unit based costs");
        public static Guid _GuidOtherTotal = new Guid("3A29D7CD-723A-471a-A2CC-440C10E8C512");
        public static Guid _GuidOtherUnits = new Guid("3DFA8E4C-8B63-4a24-8CBA-DBAA537180AF");
        public static String _UnitOtherCostsName = SelleRia.International.LocalisedWithComment("Unit Other Costs", "Name of unit based costs");

        public static Guid _GuidHandovers = new Guid("1D311ADF-E465-48d8-96E0-6FF882D0692E");
        public static Guid _GuidCashflowAndInterest = new Guid("E17FBCE9-DCF6-4ede-B6BD-D417D58EFCF7");
        public static Guid _GuidCashflow = new Guid("12E795E0-7894-42fc-869A-1DD3B3169349");
        public static Guid _GuidInterest = new Guid("3A1ADFE4-3807-4bce-816E-7D662FDFAC07");
        public static Guid _GuidCumulativeCashflow = new Guid("0BA4252C-5E81-4c72-9E1A-EFA34658A9AD");

        public static Guid _GuidSubsidy = new Guid("BB5AA5DD-7078-460f-8D3C-0AFC589281A4");
        public static Guid _GuidAcquisition = new Guid("02D23BA6-25E6-4F2A-B8CE-1DC0C22EBCE4");
        public static Guid _GuidWorks = new Guid("CC1EF344-C0D7-4af5-B2E0-0B18E0056111");
        public static Guid _GuidFees = new Guid("8838EA8A-33DB-45d5-829D-F9D367B50C3C");
        public static Guid _GuidOther = new Guid("0CCA1088-6F9F-4461-A1BB-C47F5AE6BC79");

        /// <summary>
        /// Identifies the Assumptions row under Fees. The generic UpdateSection pre-registers it,
        /// so cost synchronisation does not remove that row.
        /// </summary>
        public static Guid _GuidAssumptionFees = new Guid("DC1A8CC8-DFD7-4360-9B5F-60EDAFEF687F");

        /// <summary>
        /// Static, so it counts CalcWorker passes across every cDevCashflow instance in the
        /// process.
        /// </summary>
        private static int counter = 0;

        #region Props

        /// <summary>
        /// Filled by BuildConstantsChecker in the constructor. It lets code look up the row Guids
        /// before relying on a constant.
        /// </summary>
        private List<Guid> _ContantsChecker { get; set; }

        /// <summary>
        /// Owning appraisal, set in PrepareInitialisation from the parent calculator. Most methods
        /// read it without a null check (ValidUnits, overrides, milestone dates, totals), so it
        /// must be set before any calculation runs. It is excluded from XML and JSON output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [SkipDispose]
        public cBusinessAppraisal Appraisal { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Delegates to the main constructor with no parent property.
        /// </summary>
        public cDevCashflow(ICalculator parent, int propID) : this(parent, null, propID)
        {
        }

        /// <summary>
        /// Steps run in order: the constants list is built first, IsComplete starts true until a
        /// Recalculate decides otherwise, and PreInitialize then loads curves, binds dates to
        /// milestones and sets the grid display defaults.
        /// </summary>
        public cDevCashflow(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            BuildConstantsChecker();

            IsComplete.SetValue(true);

            ScrollGroupHorizontal.SetValue("DevCashflow");

            PreInitialize();
        }

        #endregion

        #region background jobs and signals

        /// <summary>
        /// Manual-reset events stay signalled until a worker calls Reset, so several Set calls
        /// before the worker wakes collapse into one run. SetCalcSignal and CalculateInterest set
        /// CalcSignal, SetUpdateColumnWidthsSignal sets updateWidthsSignal, and UpdateColumns()
        /// sets updateColumnsSignal.
        /// </summary>
        private cManualResetEvent CalcSignal = new cManualResetEvent(false);
        private cManualResetEvent updateWidthsSignal = new cManualResetEvent(false);
        private cManualResetEvent updateColumnsSignal = new cManualResetEvent(false);
        /// <summary>
        /// Null when JobPool.Disable is set. Every use goes through ?. or a null check, so with the
        /// pool disabled no background worker consumes the signals.
        /// </summary>
        protected JobPool jobPool = JobPool.Disable ? null : new JobPool("DevCashflow calculators", 2);

        /// <summary>
        /// Starts the three workers on the two-thread pool. The constructor does not call this, so
        /// signals set earlier stay pending until these jobs are running.
        /// </summary>
        internal void StartBackgroundJobs()
        {
            jobPool?.StartBackgroundJob("Calc Worker", 500, (JobPool.Job)((e) => this.CalcWorker(e)));
            jobPool?.StartBackgroundJob("Widths Worker", (JobPool.Job)((e) => this.UpdateWidthsWorker(e)));
            jobPool?.StartBackgroundJob("Columns Worker", 10000, (JobPool.Job)((e) => this.UpdateColumnsWorker(e)));
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Throws when the parent is not a cBusinessAppraisal, because the rest of the class
        /// dereferences Appraisal directly.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            Appraisal = parent as cBusinessAppraisal;
            if (Appraisal == null)
                throw new ArgumentException("");
        }
        #endregion

        #region Properties

        [PropID(6647)]
        public cMilestones Milestones { get; internal set; }

        /// <summary>
        /// Bound to Milestones.StartDate
        /// </summary>
        [PropID(6643)]
        public AnswerLight<DateTime?> StartDate { get; internal set; }

        /// <summary>
        /// Bound to Milestones.EndDate
        /// </summary>
        [PropID(6644)]
        public AnswerLight<DateTime?> EndDate { get; internal set; }

        /// <summary>
        /// Number of month columns that will be displayed.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID(6645)]
        public AnswerLight<Int32> Columns { get; internal set; }

        /// <summary>
        /// Local storage for all curves
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID(6648)]
        public ThreadSafeLinkedList<ICurve> Curves { get; internal set; }


        /// <summary>
        /// InterestOnPositiveBalances. Bindable to Appraisal.InterestOnPositiveBalances
        /// </summary>
        [PropID(6649)]
        public Answer<decimal> InterestOnPositiveBalances { get; internal set; }

        /// <summary>
        /// InterestOnNegativeBalances. Bindable to Appraisal.InterestOnNegativeBalances
        /// </summary>
        [PropID(6650)]
        public Answer<decimal> InterestOnNegativeBalances { get; internal set; }

        /// <summary>
        /// Total interest accrued
        /// </summary>
        [PropID(6651)]
        public Answer<decimal> TotalInterest { get; internal set; }

        [PropID(6652)]
        public AnswerLight<decimal> TotalCashflow { get; internal set; }

        [PropID(6653)]
        public AnswerLight<decimal> TotalInterestAndCashflow { get; internal set; }

        [PropID(6655)]
        public AnswerLight<decimal> TotalRemainingBalanceToForecast { get; internal set; }

        /// <summary>
        /// A property that tracks if the cashflow is complete.
        /// It is set to true when TotalRemainingBalanceToForecast is
        /// greater than -£1.00 and less than £1.00, or when there are no valid units.
        /// </summary>
        [PropID(6662)]
        public AnswerLight<bool> IsComplete { get; internal set; }
        #region UseCompoundMonthlyInterest
        [PropID(6656)]
        public AnswerLight<bool> UseCompoundMonthlyInterest { get; internal set; }
        #endregion
        #region UseRoundedInterest
        [PropID(6657)]
        public AnswerLight<bool> UseRoundedInterest { get; internal set; }
        #endregion

        /// <summary>
        /// A property that tracks if interest should be triggered when other explicit inputs are changed.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID(6658)]
        public AnswerLight<bool> TriggerInterest { get; internal set; }
        #region EarliestDate
        [PropID(6659)]
        public AnswerLight<DateTime?> EarliestDate { get; internal set; }
        #endregion

        #region LatestDate
        [PropID(6660)]
        public AnswerLight<DateTime?> LatestDate { get; internal set; }
        #endregion
        #region HasManualSpreading
        /// <summary>
        /// True if any line in the Cashflow has been manually spread.
        /// </summary>
        [PropID(6661)]
        public AnswerLight<bool> HasManualSpreading { get; internal set; }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// A method to build a list of the Guid constants used within the calculators.
        /// To prevent accidental deletion these Guids are hardcoded within the calc.
        /// To ensure they exist in the DB this collection can be checked before using
        /// the constants.
        /// </summary>
        private void BuildConstantsChecker()
        {
            // Holds twenty of the static Guids, grouped by cost totals, fixed total rows and
            // section rows.
            _ContantsChecker = new List<Guid>();

            _ContantsChecker.Add(_GuidSubsidyTotal);
            _ContantsChecker.Add(_GuidSales);
            _ContantsChecker.Add(_GuidAcquisitionTotal);
            _ContantsChecker.Add(_GuidAcquisitionUnits);
            _ContantsChecker.Add(_GuidWorksTotal);
            _ContantsChecker.Add(_GuidWorksUnits);
            _ContantsChecker.Add(_GuidFeesTotal);
            _ContantsChecker.Add(_GuidFeesUnits);
            _ContantsChecker.Add(_GuidOtherTotal);
            _ContantsChecker.Add(_GuidOtherUnits);

            _ContantsChecker.Add(_GuidHandovers);
            _ContantsChecker.Add(_GuidCashflowAndInterest);
            _ContantsChecker.Add(_GuidCashflow);
            _ContantsChecker.Add(_GuidInterest);
            _ContantsChecker.Add(_GuidCumulativeCashflow);

            _ContantsChecker.Add(_GuidSubsidy);
            _ContantsChecker.Add(_GuidAcquisition);
            _ContantsChecker.Add(_GuidWorks);

            _ContantsChecker.Add(_GuidFees);
            _ContantsChecker.Add(_GuidOther);
        }

        /// <summary>
        /// Returns a cDevCashflowItem based on the enumeration passed as a parameter.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public cDevCashflowItem this[DevCashSections section]
        {
            // Asks each top-level row in turn for the section and returns the first non-null
            // answer, or null when no row has it. Callers such as CalculateCashflowManual and
            // UpdateAppraisal call it several times per pass, and each call walks the top-level
            // rows again.
            get
            {
                foreach (var item in this)
                {
                    cDevCashflowItem ret = ((cDevCashflowItem)item)[section];
                    if (ret != null)
                    {
                        return ret;
                    }
                }

                return null;
            }
        }

        [XmlIgnore]
        private bool AnyCostsOverridden
        {
            // True as soon as any of the five appraisal override answers holds a value. A null
            // override property counts as not overridden.
            get
            {
                return Appraisal.AcqCostsOverride?.GetValue() != null
                    || Appraisal.WorksCostsOverride?.GetValue() != null
                    || Appraisal.FeesOverride?.GetValue() != null
                    || Appraisal.OtherCostsOverride?.GetValue() != null
                    || Appraisal.SubsidyOverride?.GetValue() != null;
            }
        }

        /// <summary>
        /// Returns 0 while any override is present, which makes IsComplete true in Recalculate.
        /// Otherwise it sums the forecast remainder over all rows.
        /// </summary>
        private decimal CalculateTotalRemainingBalanceToForecast()
        {
            if (AnyCostsOverridden)
            {
                // special time: if any one of the unrolled costs have an override
                // the total forecast becomes irrelevant since the overrides cause
                // all the attributes to skew, totally disregarding user input
                return 0;
            }
            return GetTotalForecastValue(this);
        }

        /// <summary>
        /// Recursive sum of ForecastValue over the rows shown in the grid. Rows that are not
        /// cDevCashflowItem, rows with an empty header, rows with ForecastVisible false, and rows
        /// whose lower-cased header contains any listed word are skipped together with their
        /// children. A parent with children contributes only its children's sum, never its own
        /// ForecastValue. Any exception is logged and the partial sum reached so far is returned.
        /// </summary>
        private decimal GetTotalForecastValue(IList<ProValCashflow.cLightCashflowItemInfo> items)
        {
            decimal ret = 0;

            try
            {
                foreach (var item in items)
                {
                    cDevCashflowItem il = item as cDevCashflowItem;
                    if (il != null && il.HeaderValue != null)
                    {
                        var h = il.HeaderValue.GetValue();
                        if (!string.IsNullOrEmpty(h))
                        {
                            h = h.ToLower();
                            // Matching is by substring, so any row whose header merely contains
                            // 'interest' or 'cashflow' is also left out. 'sales (in' matches the
                            // fixed Sales header created in AfterDeserialize. Headers can come
                            // from localised question data, so these rows are only excluded while
                            // their text contains these English words.
                            if (il.ForecastVisible.GetValue() && !h.Contains("handovers") && !h.Contains("sales (in") && !h.Contains("cashflow") && !h.Contains("interest") && !h.Contains("cumulative cashflow"))
                            {
                                if (il.HasChildren.GetValue())
                                {
                                    ret += GetTotalForecastValue(item.Children);
                                }
                                else
                                {
                                    ret += item.ForecastValue.GetValue();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                DebugOnlyBase.Break();
                Converter.WriteToLog(() => { return ex.ToString(); });
            }

            return ret;
        }

        /// <summary>
        /// Computes the dates of every section.
        /// </summary>
        public void ComputeDates()
        {
            // Waits up to 10 seconds for the instance lock also taken by SetWidths,
            // UpdateDetailDates and UpdateColumnsWorker. On timeout it throws
            // OperationCanceledException and computes no dates.
            using (Lock l = Lock.TryLock(this, nameof(ComputeDates), 10000))
            {
                if (l)
                {
                    foreach (var i in this)
                    {
                        var x = (cDevCashflowItem)i;
                        x.ComputeDates();
                    }
                }
                else
                {
                    throw new OperationCanceledException(nameof(ComputeDates) + " was unable to acquire a lock");
                }
            }
        }

        /// <summary>
        /// Two of the attribute ids match PropIDs declared here: 6652 is TotalCashflow and 6651 is
        /// TotalInterest. Setting the signal only marks work, and CalcWorker performs it on its
        /// next poll.
        /// </summary>
        [DependsOn(400000)]
        [DependsOn(400000, 6597)]
        [DependsOn(6597)]
        [DependsOn(400000, 6625)]
        [DependsOn(6625)]
        [DependsOn(401000, 6597)]
        [DependsOn(6652)]
        [DependsOn(6651)]
        public override void SetCalcSignal()
        {
            CalcSignal.Set();
        }

        /// <summary>
        /// Requests a SetWidths pass from the Widths Worker.
        /// </summary>
        public void SetUpdateColumnWidthsSignal()
        {
            updateWidthsSignal.Set();
        }

        /// <summary>
        /// Body of the Calc Worker job, called repeatedly by the pool. It stops the job on quit or
        /// disposal and backs off 500 ms while a calculation or global update is running. Otherwise
        /// it waits up to 250 ms for CalcSignal and, when signalled, does the work between
        /// increment and decrement of the pool's calculation counter.
        /// </summary>
        private void CalcWorker(JobPool.JobArguments e)
        {
            if (quit)
            {
                e.Stop = true;
                return;
            }

            if (IsDisposing || IsDisposed)
            {
                e.Stop = true;
                return;
            }

            if (_IsCalculating || InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }


            // Returns false after 250 ms with no signal, ending this run without work until the
            // pool calls again.
            var ret = CalcSignal.WaitOne(250);

            if (ret)
            {
                try
                {
                    JobPool.IncrementCalculationCounter();
                    // The sleep comes before Reset, so a Set arriving during the sleep is absorbed
                    // into this run. A Set arriving after Reset, while CalcsCalcWorker runs,
                    // leaves the signal raised for another pass.
                    Thread.Sleep(250);
                    CalcSignal.Reset();

                    counter++;
                    try
                    {
                        // Exceptions are logged and not rethrown, so one failing pass does not end
                        // the job.
                        CalcsCalcWorker();
                    }
                    catch (Exception excp)
                    {
                        DebugOnlyBase.Break();

                        Converter.WriteToLog(() => { return excp.ToString(); });
                    }
                    e.NextInterval = 500;

                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
            }
        }

        public void CalcsCalcWorker()
        {
            // The order is required. Recalculate writes the handover and sales cells, the cashflow
            // pass reads Handovers to build the Cashflow row, interest reads Cashflow and
            // Handovers, and the cumulative pass reads Cashflow and Interest. Interest runs twice
            // per pass, once inside CalculateCashflowManual and again here with the same inputs.
            // The cumulative pass runs last, so its totals are what the Cumulative Cashflow row
            // keeps.
            Recalculate();
            CalculateCashflowManual();
            CalculateInterestManual();
            CalculateCumulativeManual();
        }

        /// <summary>
        /// removeColumnOverflow remove any columns beyond the limit
        /// for the assumption counters. This is to prevent memory issues
        /// where spreading for a period too long causes OOM exceptions.
        /// </summary>
        private void RemoveColumnOverflow()
        {
            // Walks every top-level row.
            foreach (var item in this)
                RemoveColumnOverflow(item);
        }

        /// <summary>
        /// Depth-first: children are trimmed before the row itself. Cells are popped from the end
        /// with PopWithoutNotify until the row holds at most MaxDevelopmentMonths; for example,
        /// with a limit of 240 a row of 250 loses its last 10 months. Recalculate only calls this
        /// when the limit is positive; a limit of 0 here would empty every row.
        /// </summary>
        private void RemoveColumnOverflow(ProValCashflow.cLightCashflowItemInfo item)
        {
            foreach (var child in item.Children)
                RemoveColumnOverflow(child);

            while (item.Count > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
                item.PopWithoutNotify();
        }

        /// <summary>
        /// Recalculates the handovers, the remaining balance to forecast and the date range.
        /// </summary>
        public override void Recalculate()
        {
            // Handovers and sales are filled before the column limit check, so they are updated
            // even in a pass that is then cut short.
            CalculateHandovers();

            // stop if number of columns is too high
            if (cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths > 0 && Columns > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
            {
                // When Columns exceeds a positive limit, rows are trimmed and the pass ends here.
                // base.Recalculate, the remaining balance, IsComplete and the date range keep
                // their previous values until a pass with fewer columns.
                DebugOnlyBase.Break("Too many columns");
                RemoveColumnOverflow(); // removes extra columns/values
                return;
            }

            base.Recalculate();

            // The cashflow is complete when the remainder is within one currency unit of zero, or
            // when the appraisal has no valid units. For example, 0.75 or -0.40 is complete and
            // 1.20 is not. With an override present the remainder is 0, which counts as complete.
            var tc = CalculateTotalRemainingBalanceToForecast();
            TotalRemainingBalanceToForecast.SetValue(tc);

            IsComplete.SetValue(Math.Abs(tc) < 1 || Appraisal.ValidUnits.Count() < 1);
            // Appraisal-level completeness and remainder are only written when the appraisal is
            // neither instantiating nor set to ShowCombinedCashflow.
            if (!Appraisal.IsInstantiating && !Appraisal.ShowCombinedCashflow)
            {
                Appraisal.IsDevCashflowComplete.SetValue(IsComplete.GetValue());
                Appraisal.TotalRemainingBalanceToForecast.SetValue(tc);
            }

            // Dates are refreshed last. CalculateEarliestDate also pushes the first and last event
            // months to the appraisal through UpdateAppraisal.
            CalculateEarliestDate();
            CalculateLatestDate();
        }

        /// <summary>
        /// Time of the last SetWidths pass that got the lock. SetWidths does nothing unless more
        /// than one second has passed since then.
        /// </summary>
        private DateTime _LastWidthChanged = DateTime.UtcNow;
        /// <summary>
        /// Same polling pattern as CalcWorker, but for SetWidths. If SetWidths cannot get the lock
        /// it throws OperationCanceledException, and the handler sets the signal again so the width
        /// pass is retried on a later poll.
        /// </summary>
        private void UpdateWidthsWorker(JobPool.JobArguments e)
        {
            if (quit)
            {
                e.Stop = true;
                return;
            }

            if (IsDisposing || IsDisposed)
            {
                e.Stop = true;
                return;
            }

            if (_IsCalculating || InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }


            var ret = updateWidthsSignal.WaitOne(250);

            if (ret)
            {
                Thread.Sleep(250);
                try
                {
                    JobPool.IncrementCalculationCounter();
                    updateWidthsSignal.Reset();
                    try
                    {
                        SetWidths();
                    }
                    catch (OperationCanceledException ex)
                    {
                        DebugOnlyBase.Break(ex);
                        updateWidthsSignal.Set();
                        e.NextInterval = 500;
                    }
                    catch (Exception excp)
                    {
                        DebugOnlyBase.Break();
                        Converter.WriteToLog(() => { return excp.ToString(); });
                    }
                    e.NextInterval = 500;
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
            }
        }

        private void SetWidths()
        {
            // Decides how many summary column groups to show, using the first row as the sample. A
            // row with no cells, or a null first row, leaves everything unchanged.
            cDevCashflowItem sampleItem = LandscapeHelper.Helper.GetFirst<ProValCashflow.cLightCashflowItemInfo>(this) as cDevCashflowItem;

            if (sampleItem != null)
            {
                using (Lock l = Lock.TryLock(this, nameof(SetWidths), 10000))
                {
                    if (l)
                    {
                        if (sampleItem.Count > 0)
                        {
                            // Runs at most once per second. Calls that arrive sooner only refresh
                            // the timestamp at the end.
                            if ((DateTime.UtcNow - _LastWidthChanged).TotalMilliseconds > 1000)
                            {
                                // With AutoHideColumns off, as PreInitialize leaves it, no
                                // visibility is touched.
                                if (AutoHideColumns)
                                {
                                    double pointsPerColumn = sampleItem.ElementAt(0).Width.GetValue();

                                    var columnsActualWidth = sampleItem.ColumnsActualWidth;
                                    var columnsTotalWidth = sampleItem.ColumnsTotalWidth;

                                    // A zero width anywhere stops the pass before the division
                                    // below. It also returns before the automatic-visibility flag
                                    // is set and before the timestamp is refreshed.
                                    if (columnsActualWidth == 0 || columnsTotalWidth == 0 || pointsPerColumn == 0)
                                    {
                                        return;
                                    }

                                    // Marks the visibility writes below as automatic; the flag is
                                    // cleared at the end of this block.
                                    IsSettingAutomaticVisibilities = true;
                                    // The ratio is the first row's ColumnsActualWidth divided by
                                    // the width of its first cell, e.g. 600 / 100 = 6.
                                    var pointsPerPixel = (double)sampleItem.ColumnsActualWidth / pointsPerColumn;

                                    // Below 3, each pass hides one group: first both totals, then
                                    // the last date, then the forecast. Above 10, every group is
                                    // shown. Between 7 and 10, each pass shows one group in the
                                    // reverse order. From 3 to 7, nothing changes. For example,
                                    // 2.5 hides the totals, 6 changes nothing and 12 shows all.
                                    if (pointsPerPixel < 3)
                                    {
                                        // hide all if necessary
                                        if (EarlierTotalVisible.GetValue() || LaterTotalVisible.GetValue())
                                        {
                                            EarlierTotalVisible.SetValue(false);
                                            LaterTotalVisible.SetValue(false);
                                        }
                                        else if (LastDateVisible.GetValue())
                                        {
                                            LastDateVisible.SetValue(false);
                                        }
                                        else if (ForecastVisible.GetValue())
                                        {
                                            ForecastVisible.SetValue(false);
                                        }
                                    }
                                    else if (pointsPerPixel > 10)
                                    {
                                        // show everything
                                        if (!EarlierTotalVisible.GetValue() || !LaterTotalVisible.GetValue())
                                        {
                                            EarlierTotalVisible.SetValue(true);
                                            LaterTotalVisible.SetValue(true);
                                        }
                                        if (!LastDateVisible.GetValue())
                                        {
                                            LastDateVisible.SetValue(true);
                                        }
                                        if (!ForecastVisible.GetValue())
                                        {
                                            ForecastVisible.SetValue(true);
                                        }
                                    }
                                    else if (pointsPerPixel > 7)
                                    {
                                        // show early/later
                                        if (!EarlierTotalVisible.GetValue() || !LaterTotalVisible.GetValue())
                                        {
                                            EarlierTotalVisible.SetValue(true);
                                            LaterTotalVisible.SetValue(true);
                                        }
                                        else if (!LastDateVisible.GetValue())
                                        {
                                            LastDateVisible.SetValue(true);
                                        }
                                        else if (!ForecastVisible.GetValue())
                                        {
                                            ForecastVisible.SetValue(true);
                                        }
                                    }

                                    // AreThereHiddenColumns is true when any of the four groups is
                                    // hidden.
                                    if (!EarlierTotalVisible.GetValue() ||
                                        !LaterTotalVisible.GetValue() ||
                                        !LastDateVisible.GetValue() ||
                                        !ForecastVisible.GetValue())
                                    {
                                        AreThereHiddenColumns.SetValue(true);
                                    }
                                    else
                                    {
                                        AreThereHiddenColumns.SetValue(false);
                                    }
                                    IsSettingAutomaticVisibilities = false;
                                }
                            }
                        }
                        // Recorded on every pass that held the lock, whether or not visibilities
                        // changed. The one-second check above measures from this value.
                        _LastWidthChanged = DateTime.UtcNow;
                    }
                    else
                    {
                        throw new OperationCanceledException(nameof(SetWidths) + " was unable to acquire a lock");
                    }
                }
            }
        }

        public void UpdateColumnsNow()
        {
            // Resizes every top-level row, and through recursion all its descendants, to Columns.
            // It walks a snapshot taken with ToArray and takes no lock itself: UpdateColumnsWorker
            // holds the instance lock when calling it, and AfterDeserialize calls it directly.
            foreach (cDevCashflowItem i in this.ToArray())
            {
                UpdateColumns(i, null, Columns);
            }
        }

        /// <summary>
        /// Same polling pattern as CalcWorker, but it waits only 1 second for the instance lock. On
        /// failure it sleeps 500 ms, sets the signal again and throws. The catch only writes the
        /// exception out, and a later poll retries.
        /// </summary>
        private void UpdateColumnsWorker(JobPool.JobArguments e)
        {
            if (quit)
            {
                e.Stop = true;
                return;
            }

            if (IsDisposing || IsDisposed)
            {
                e.Stop = true;
                return;
            }

            if (_IsCalculating || InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }

            var ret = updateColumnsSignal.WaitOne(250);

            if (ret)
            {
                Thread.Sleep(250);
                try
                {
                    JobPool.IncrementCalculationCounter();
                    updateColumnsSignal.Reset();
                    try
                    {
                        using (Lock l = Lock.TryLock(this, nameof(UpdateColumnsWorker), 1000))
                        {
                            if (l)
                            {
                                UpdateColumnsNow();
                            }
                            else
                            {
                                Thread.Sleep(500);
                                updateColumnsSignal.Set();
                                throw new OperationCanceledException(nameof(UpdateColumnsWorker) + " was unable to acquire a lock");
                            }
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        HelperFuncs.Writeline(ex);
                    }
                    catch (Exception excp)
                    {
                        Converter.WriteToLog(() => { return excp.ToString(); });
                        DebugOnlyBase.Break(excp);
                    }
                    e.NextInterval = 500;
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
            }
        }

        private void PreInitialize()
        {
            // InitializeData runs first. The rest sets the grid's look, freezes three bottom rows
            // and turns every column group on with AutoHideColumns off, so SetWidths changes
            // nothing until AutoHideColumns is enabled.
            InitializeData();

            SeparationLineColor.SetValue(Brushes.DarkGray);
            HorizontalSeparationLineThickness.SetValue(new Thickness(1));
            VerticalSeparationLineThickness.SetValue(new Thickness(1));
            IsBottomFrozenLineSeparatorVisible.SetValue(true);
            BottomFrozenRows.SetValue(3);

            HeaderVisible.SetValue(true);
            SpreadVisible.SetValue(true);
            BudgetVisible.SetValue(true);
            ForecastVisible.SetValue(true);
            EarlierTotalVisible.SetValue(true);
            LaterTotalVisible.SetValue(true);
            LastDateVisible.SetValue(true);
            AutoHideColumns.SetValue(false);
        }

        private void InitializeData()
        {
            // Loads the curve list and wires StartDate and EndDate to the milestones. It reads
            // Appraisal and Milestones. Any exception is logged and swallowed, keeping whatever
            // steps had already completed.
            try
            {
                Curves = new ThreadSafeLinkedList<ICurve>();

                // Locked because AllCurveData is shared by all instances. The global curve data
                // takes priority, sorted by name; the appraisal's OriginalCurves are used only
                // when the global set is empty.
                lock (cProValBase.AllCurveData)
                {
                    if (cProValBase.AllCurveData.Any())
                    {
                        foreach (ICurve curve in cProValBase.AllCurveData.Values.OrderBy(c => c.cName))
                        {
                            Curves.Add(curve);
                        }
                    }
                    else if (Appraisal.OriginalCurves != null)
                    {
                        foreach (OriginalCurve curve in Appraisal.OriginalCurves.OrderBy(c => c.cName))
                        {
                            Curves.Add(curve);
                        }
                    }
                }

                // Milestone dates and months are computed and updated before StartDate and EndDate
                // are bound to the milestone values, and the milestones are sorted afterwards.
                Milestones.ComputeDatesAndMonths();
                Milestones.UpdateDates();

                StartDate.Value.BindOneWay(() => Milestones.StartDate.Value.Value);
                EndDate.Value.BindOneWay(() => Milestones.EndDate.Value.Value);

                Milestones.Sort();
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => { return ex.ToString(); });
            }
        }

        /// <summary>
        /// Serialises rebuilding of MainColumnHeaders. The waiters field, declared further down,
        /// counts callers inside or queued at LoadMainColumnHeaders.
        /// </summary>
        private object columnHeaderLock = new object();
        /// <summary>
        /// LoadMainColumnHeaders loads the columns headers based on the start and end date.
        /// </summary>
        private void LoadMainColumnHeaders()
        {
            // Rebuilds one header per month from StartDate and sets Columns to the count. A caller
            // returns at once when two are already in progress. A rebuild in progress abandons its
            // loop when another caller arrives, leaving Columns unchanged, and the newcomer clears
            // and rebuilds the list. For example, StartDate 1 Jan 2021 and EndDate 1 Mar 2021 give
            // Jan 2021, Feb 2021 and Mar 2021 labelled M1 to M3, and Columns becomes 3.
            if (waiters > 1)
            {
                return;
            }

            if (StartDate.GetValue() == null)
            {
                return;
            }

            try
            {
                // Incremented before waiting on the lock, so a rebuild already inside sees the
                // newcomer and stops. It is decremented in finally on every exit path.
                Interlocked.Increment(ref waiters);

                lock (columnHeaderLock)
                {
                    MainColumnHeaders.Clear();

                    DateTime startDate = StartDate.GetValue().Value;
                    int columns = 0;

                    bool finishedLoadingHeaders = true;
                    do
                    {
                        if (waiters > 1)
                        {
                            return;
                        }

                        string tooltip = string.Empty;

                        // The tooltip lists the abbreviations of milestones whose Date equals this
                        // column's date exactly, time of day included, joined with ", ".
                        foreach (cMilestone i in Milestones.Where(mi => mi.Date.GetValue() == startDate))
                        {
                            if (string.IsNullOrEmpty(tooltip))
                            {
                                tooltip = i.Abbreviation.GetValue();
                            }
                            else
                            {
                                tooltip = $"{tooltip}, {i.Abbreviation.GetValue()}";
                            }
                        }

                        // Each header shows the month as 'MMM yyyy' and its position as M1, M2 and
                        // so on. The default width of 100 is what UpdateColumns and CreateItem
                        // copy into new cells.
                        cLightCashflowColumnHeaderInfo item = new cLightCashflowColumnHeaderInfo(MainColumnHeaders, 403000);
                        item.Value.SetValue($"{startDate:MMM yyyy}");
                        item.TopLeft.SetValue($"M{columns + 1}");
                        item.Tooltip.SetValue(string.IsNullOrEmpty(tooltip) ? null : $"{tooltip}");
                        item.Width.SetValue(100);
                        MainColumnHeaders.Add(item);

                        startDate = startDate.AddMonths(1);
                        columns++;

                        if (startDate.Year > EndDate.GetValue().Value.Year)
                        {
                            finishedLoadingHeaders = false;
                        }
                        else if (startDate.Month > EndDate.GetValue().Value.Month)
                        {
                            finishedLoadingHeaders = false;
                        }
                        // The loop continues while the next month's date is on or before EndDate,
                        // day included. For example, StartDate 15 Jan with EndDate 10 Mar adds Jan
                        // and Feb, then stops because 15 Mar is later, giving 2 columns.
                        finishedLoadingHeaders = startDate <= EndDate.GetValue().Value;

                        // A positive MaxDevelopmentMonths ends the loop once the count passes it.
                        // Recalculate trims rows that are longer than the limit.
                        if (cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths > 0
                            && columns > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
                        {
                            finishedLoadingHeaders = false;
                        }

                    } while (finishedLoadingHeaders);

                    // Columns is only set after a completed rebuild. LoadLeftAndRightHeaders then
                    // rebinds the row widths.
                    Columns.SetValue(columns);
                    LoadLeftAndRightHeaders();
                }
            }
            finally
            {
                Interlocked.Decrement(ref waiters);
            }
        }

        /// <summary>
        /// Updates the list of columns (cLightCashflowColumnHeaderInfo objects)
        /// that appear in this cLightCashflowInfo.
        /// </summary>
        [DependsOn(6645)]
        public void UpdateColumns()
        {
            // Only sets the signal; the Columns Worker resizes the rows later under the instance
            // lock. The DependsOn id 6645 is the Columns PropID.
            updateColumnsSignal.Set();
        }

        private void UpdateColumns(cDevCashflowItem item, cDevCashflowItem parent, int columns)
        {
            // Makes the row and all its descendants hold exactly `columns` cells. For example, a
            // row of 10 grown to 12 gets new cells numbered 10 and 11, and shrunk to 8 loses cells
            // 9 then 8, which are disposed. The finally block re-spreads the row and resets its
            // dates even when the child lock times out, before the exception leaves.
            try
            {
                if (item.Count < columns)
                {
                    // parent columns has been increased in size, child columns have to increase as well to match
                    for (int i = item.Count; i < columns; i++)
                    {
                        cDevCashflowItemColumn cashflowItemColumn = new cDevCashflowItemColumn(item, 402000);
                        cashflowItemColumn.ColumnNumber = i;

                        // A new cell takes the width of the matching month header when it exists;
                        // otherwise it keeps its own default width.
                        if (item.Cashflow.MainColumnHeaders.Count > i)
                        {
                            cashflowItemColumn.Width.SetValue(item.Cashflow.MainColumnHeaders[i].Width.GetValue());
                        }

                        item.Add(cashflowItemColumn);

                        // For Average-spread rows with stored init cells, the saved value for that
                        // month is restored into the new cell.
                        if (item.SpreadMethod == SpreadMethods.Average && item.InitInfo != null &&
                            item.InitInfo.Cells.Count > i)
                        {
                            ItemColumnInfo info = item.InitInfo.Cells[i];
                            cashflowItemColumn.Value.SetValue(info.Value);
                        }
                    }
                }
                else if (item.Count > columns)
                {
                    // parent columns has been decreased in size, child columns have to shrink as well to match
                    for (int i = item.Count - 1; i >= columns; i--)
                    {
                        cLightCashflowColumnInfo column = item[i];
                        item.Remove(column);

                        cDevCashflowItemColumn dcf = column as cDevCashflowItemColumn;
                        if (dcf != null)
                        {
                            dcf.Dispose();
                        }
                    }
                }

                // The child list is locked for up to 10 seconds and copied with ToList before
                // recursing. A timeout throws OperationCanceledException, which
                // UpdateColumnsWorker catches and writes out.
                using (Lock l = Lock.TryLock(item.Children, nameof(UpdateColumns), 10000))
                {
                    if (l)
                    {
                        foreach (cDevCashflowItem child in item.Children.ToList())
                            UpdateColumns(child, item, columns);
                    }
                    else
                    {
                        throw new OperationCanceledException(nameof(UpdateColumns) + " was unable to acquire a lock");
                    }
                }
            }
            finally
            {
                item.Spread();

                UpdateDetailDates(item);
            }
        }

        /// <summary>
        /// Updates the values for the handovers and sales sections.
        /// </summary>
        private void CalculateHandovers()
        {
            // For each handover cell i, the month is StartDate plus i months, and the method sums
            // over valid units. A unit adds its handover amount and Month1Sales in its handover
            // month; otherwise its sales start at the handover month plus OccupancyOffset. Year
            // and month are compared, not the day. The method needs StartDate and both the
            // Handovers and Sales rows; without them nothing is written.
            if (StartDate.GetValue() == null)
            {
                return;
            }

            DateTime startDate = StartDate.GetValue().Value;
            cDevCashflowItem handovers = this[DevCashSections.Handovers];
            cDevCashflowItem sales = this[DevCashSections.Sales];

            if (handovers == null || sales == null)
            {
                // we're probably showing all cashflows combined
                if (Appraisal.ShowCombinedCashflow)
                {
                    return;
                }

                return;
            }

            for (int i = 0; i < handovers.Count; i++)
            {
                DateTime handoverDate = startDate.AddMonths(i);

                decimal handovervalue = 0;
                decimal salesvalue = 0;

                foreach (cUnitType unit in Appraisal.ValidUnits)
                {
                    // In its handover month a unit adds SafeUnits × HandoverAmount to handovers
                    // and SafeUnits × Month1Sales to sales. It then skips the monthly sales rules
                    // below for that month.
                    if (handoverDate.Year == unit.HandoverDate.GetValue().Year && handoverDate.Month == unit.HandoverDate.GetValue().Month)
                    {
                        handovervalue += (decimal)unit.SafeUnits * unit.HandoverAmount;
                        salesvalue += (decimal)unit.SafeUnits * (decimal)unit.Month1Sales;
                        continue;
                    }

                    // Offsets above 12 × MAX_LTCF_YEARS months are treated as 0, so sales then
                    // start in the handover month.
                    int offset = unit.OccupancyOffset.GetValue();
                    if (offset > 12 * Helper.MAX_LTCF_YEARS)
                    {
                        offset = 0;
                    }

                    DateTime salesFirstMonth = unit.HandoverDate.GetValue().AddMonths(offset);

                    // With no sales rate, or a rate at or above the unit count, all units sell in
                    // the first sales month: SafeUnits × InitialSales lands in that single month.
                    if (unit.SalesPerMonth.GetValue() <= 0)
                    {
                        if (handoverDate.Year == salesFirstMonth.Year && handoverDate.Month == salesFirstMonth.Month)
                        {
                            salesvalue += (decimal)unit.SafeUnits * unit.InitialSales.GetValue();
                        }
                        continue;
                    }
                    else if (unit.SalesPerMonth.GetValue() >= (decimal)unit.SafeUnits)
                    {
                        if (handoverDate.Year == salesFirstMonth.Year && handoverDate.Month == salesFirstMonth.Month)
                        {
                            salesvalue += (decimal)unit.SafeUnits * unit.InitialSales.GetValue();
                        }
                        continue;
                    }
                    else if (handoverDate >= salesFirstMonth)
                    {
                        // Monthly sales from the first sales month. With SafeUnits 10 and
                        // SalesPerMonth 3, the cumulative sold is floor(3 × (n+1)) capped at 10,
                        // minus the previous floor(3 × n). Taking n as offset2 = 0, 1, 2, 3, 4,
                        // the months sell 3, 3, 3, 1, then 0. A rate of 2.5 gives 2, 3, 2, 3, then
                        // 0, because of the flooring.
                        int offset2 = Converter.MonthsDifferenceStrict(salesFirstMonth, handoverDate);

                        // calculate the cumulative number of units that should have been sold in a number of months
                        decimal currentNoOfSoldUnits = Math.Min(Math.Floor(unit.SalesPerMonth.GetValue() * (offset2 + 1)), (decimal)unit.SafeUnits);

                        // calculate we have already sold in the previous month
                        decimal previousNoOfSoldUnits = Math.Floor(unit.SalesPerMonth.GetValue() * offset2);

                        // sales this month is the difference
                        decimal noOfUnitsForMonth = Math.Max(currentNoOfSoldUnits - previousNoOfSoldUnits, 0);

                        salesvalue += noOfUnitsForMonth * unit.InitialSales.GetValue();
                    }
                }

                // The loop runs over Handovers' cells, so a Sales row with fewer cells keeps its
                // tail unchanged.
                if (handovers.Count > i)
                {
                    handovers[i].Value.SetValue(handovervalue);
                }
                if (sales.Count > i)
                {
                    sales[i].Value.SetValue(salesvalue);
                }
            }
        }

        [DependsOn(6647, 6561)]
        public void MilestoneDate_StartDateChanged()
        {
            // Copies a non-null milestone start date to the appraisal's CashflowStartDate, then
            // recalculates. A cleared start date leaves the appraisal value as it was.
            if (Milestones.StartDate.GetValue().HasValue)
            {
                Appraisal.CashflowStartDate.SetValue(Milestones.StartDate.GetValue());
            }

            Recalculate();
        }

        [DependsOn(6643)]
        public void UpdateDates()
        {
            // Id 6643 is the StartDate PropID. Recalculate runs before the rows update their own
            // dates.
            Recalculate();

            foreach (cDevCashflowItem item in this)
            {
                item.UpdateDates();
            }
        }

        [DependsOn(6647)]
        [DependsOn(6647, 6566)]
        [DependsOn(6647, 6563)]
        [DependsOn(6647, 6568)]
        [DependsOn(6647, 6569)]
        [DependsOn(6647, 6567)]
        [DependsOn(6647, 6564)]
        [DependsOn(6647, 6565)]
        [DependsOn(6647, 6570)]
        public void MilestoneDate_DatesChanged()
        {
            // Mirrors eight milestone dates onto the appraisal's MilestoneDate_ answers one for
            // one, then recalculates so handovers, totals and the date range use them.
            Appraisal.MilestoneDate_ExchangeOfContracts.SetValue(Milestones.DateExchangeOfContracts.GetValue());
            Appraisal.MilestoneDate_FirstHandover.SetValue(Milestones.DateFirstHandover.GetValue());
            Appraisal.MilestoneDate_FirstSale.SetValue(Milestones.DateFirstSale.GetValue());
            Appraisal.MilestoneDate_LastSale.SetValue(Milestones.DateLastSale.GetValue());
            Appraisal.MilestoneDate_LegalCompletion.SetValue(Milestones.DateLegalCompletion.GetValue());
            Appraisal.MilestoneDate_PracticalCompletion.SetValue(Milestones.DatePracticalCompletion.GetValue());
            Appraisal.MilestoneDate_StartOnSite.SetValue(Milestones.DateStartOnSite.GetValue());
            Appraisal.MilestoneDate_Retention.SetValue(Milestones.DateRetention.GetValue());

            Recalculate();
        }

        private void CalculateCashflowManual()
        {
            // Builds the Cashflow row month by month as subsidy + handovers − acquisition − works
            // − fees − other, stores the sum in TotalCashflow, then recomputes interest. For
            // example, subsidy 100, handovers 1,000, acquisition 500, works 200, fees 50 and other
            // 0 give 350 for that month. If the Cashflow row or any of the six source rows is
            // missing, nothing is written; exceptions are logged.
            try
            {
                decimal cfTotal = 0;

                cDevCashflowItem cashflowRoot = this[DevCashSections.Cashflow];

                if (cashflowRoot == null)
                {
                    if (Appraisal.ShowCombinedCashflow)
                    {
                        return;
                    }

                    return;
                }

                cDevCashflowItem subsidy = this[DevCashSections.Subsidy];
                cDevCashflowItem acquisition = this[DevCashSections.AcquistionCosts];
                cDevCashflowItem works = this[DevCashSections.WorksCosts];
                cDevCashflowItem fees = this[DevCashSections.FeeCosts];
                cDevCashflowItem otherCosts = this[DevCashSections.OtherCosts];
                cDevCashflowItem handovers = this[DevCashSections.Handovers];

                if (subsidy == null || acquisition == null || works == null || fees == null || otherCosts == null || handovers == null)
                {
                    return;
                }

                for (int i = 0; i < cashflowRoot.Count; i++)
                {
                    decimal cfValue = 0;

                    // The subsidy row sets the length: months beyond its cell count are not
                    // written. Cost rows shorter than that contribute nothing for their missing
                    // months.
                    if (subsidy.Count <= i)
                    {
                        break;
                    }
                    if (subsidy.Count > i)
                    {
                        cfValue = cfValue + subsidy[i].Value.GetValue();
                    }

                    if (acquisition.Count > i)
                    {
                        cfValue = cfValue - acquisition[i].Value.GetValue();
                    }

                    if (works.Count > i)
                    {
                        cfValue = cfValue - works[i].Value.GetValue();
                    }

                    if (fees.Count > i)
                    {
                        cfValue = cfValue - fees[i].Value.GetValue();
                    }

                    if (otherCosts.Count > i)
                    {
                        cfValue = cfValue - otherCosts[i].Value.GetValue();
                    }

                    if (handovers.Count > i)
                    {
                        cfValue = cfValue + handovers[i].Value.GetValue();
                    }

                    if (cashflowRoot.Count > i)
                    {
                        cashflowRoot[i].Value.SetValue(cfValue);
                    }

                    cfTotal += cfValue;
                }

                TotalCashflow.SetValue(cfTotal);
                CalculateInterestManual();
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        [DependsOn(6652)]
        [DependsOn(6658)]
        [DependsOn(6650)]
        [DependsOn(6649)]
        [DependsOn(6660)]
        public void CalculateInterest()
        {
            // Tied by id to TotalCashflow (6652), TriggerInterest (6658), both interest rates
            // (6650, 6649) and LatestDate (6660). It only sets CalcSignal, so the interest is
            // recalculated by the Calc Worker.
            SetCalcSignal();
        }

        private void CalculateInterestManual()
        {
            // Recomputes from the first month.
            CalculateInterestFromMonth(0);
        }

        public void CalculateHasManualSpreading()
        {
            // True when any top-level row reports manual spreading. The || short-circuits, so rows
            // after the first true one are not asked. The write is skipped while the property is
            // not yet created.
            var value = false;

            foreach (cDevCashflowItem item in this)
                value = value || item.HasManualSpreading();

            if (HasManualSpreading != null)
                HasManualSpreading.SetValue(value);
        }

        private void CalculateInterestFromMonth(int start)
        {
            // Monthly interest with a mid-month convention. Half of the month's flow, excluding
            // handovers, is added before interest is charged on the balance, then the other half
            // is added. Handovers join at month end, after interest. The last column adds its
            // whole flow before interest.
            try
            {
                if (StartDate.GetValue() == null)
                {
                    return;
                }

                // With no LatestDate yet, it computes one and stops; interest follows on a later
                // pass.
                if (LatestDate.GetValue() == null)
                {
                    CalculateLatestDate();
                    return;
                }

                cDevCashflowItem interest = this[DevCashSections.Interest];
                cDevCashflowItem cashflow = this[DevCashSections.Cashflow];
                cDevCashflowItem handovers = this[DevCashSections.Handovers];
                cDevCashflowItem cumulative = this[DevCashSections.CumulativeCashflow];

                if (interest == null || cashflow == null || handovers == null || cumulative == null)
                {
                    return;
                }

                decimal interestNegativePerMonth = decimal.Zero;
                decimal interestPositivePerMonth = decimal.Zero;
                // The monthly rate comes from Money.MonthlyCompoundRate when compounding,
                // otherwise from the annual rate divided by 12, so 0.12 gives 0.01.
                if (UseCompoundMonthlyInterest.GetValue())
                {
                    interestNegativePerMonth = Money.MonthlyCompoundRate(InterestOnNegativeBalances.GetValue());
                    interestPositivePerMonth = Money.MonthlyCompoundRate(InterestOnPositiveBalances.GetValue());
                }
                else
                {
                    interestNegativePerMonth = InterestOnNegativeBalances.GetValue() / 12;
                    interestPositivePerMonth = InterestOnPositiveBalances.GetValue() / 12;
                }

                decimal ret = 0;

                decimal total = 0;

                // The arrays are sized by Columns. If Cashflow or Handovers has fewer cells, the
                // loop returns early and leaves TotalInterest and the closing balance unchanged.
                decimal[] cfdelta = new decimal[Columns.GetValue()];
                decimal[] balance = new decimal[Columns.GetValue()];

                for (int i = 0; i < Columns.GetValue(); i++)
                {
                    if (cashflow.Count <= i || cashflow[i] == null)
                    {
                        return;
                    }

                    if (handovers.Count <= i || handovers[i] == null)
                    {
                        return;
                    }

                    decimal cshflValue = cashflow[i].Value.GetValue();
                    decimal handValue = handovers[i].Value.GetValue();

                    // Handovers are taken out of the month's flow here and added back after
                    // interest, because the Cashflow row already includes them.
                    decimal cshflDelta = cshflValue - handValue;
                    cfdelta[i] = cshflDelta;

                    decimal priorTotal = total;

                    // Worked month with a 0.01 negative-balance rate, a column that is not the
                    // last, a flow of −1,000 and no handovers: total becomes −500, interest is −5,
                    // and total becomes −500 − 5 − 500 = −1,005. That value goes to Cumulative and
                    // −5 goes to Interest.
                    if (i < Columns - 1)
                    {
                        total += cshflDelta / 2;
                    }
                    else
                    {
                        total += cshflDelta;
                    }

                    decimal rate = interestNegativePerMonth;

                    // When the two rates differ, the positive rate applies if the balances before
                    // and after the first half-flow sum above zero. For example, prior 2,000 plus
                    // current 1,500 uses the positive rate.
                    if (interestNegativePerMonth != interestPositivePerMonth)
                    {
                        if (total + priorTotal > 0)
                        {
                            rate = interestPositivePerMonth;
                        }
                    }

                    balance[i] = rate * total;
                    ret = ret + balance[i];

                    if (i < Columns - 1)
                    {
                        total = total + balance[i] + cshflDelta / 2;
                    }
                    else
                    {
                        total += balance[i];
                    }

                    // Handovers join after interest, so they earn no interest in their own month.
                    total += handValue;

                    if (cumulative.Count > i) cumulative[i].Value.SetValue(total);
                    if (interest.Count > i) interest[i].Value.SetValue(balance[i]);
                }

                // The closing balance is the total after the last column, passed through
                // Converter.RoundToSignificantDigits.
                Appraisal.DevCashClosingBalance.SetValue(Converter.RoundToSignificantDigits(total));

                TotalInterest.SetValue(ret);
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        private void CalculateCumulativeManual()
        {
            // Running sum of Cashflow plus Interest, written into the Cumulative Cashflow row; it
            // replaces the values the interest pass wrote there. For example, cashflow −1,000,
            // −500 and +2,000 with interest −5, −10 and 0 gives −1,005, −1,515 and 485.
            try
            {
                decimal total = 0;
                decimal runningTotal = 0;

                cDevCashflowItem cashflow = this[DevCashSections.Cashflow];
                cDevCashflowItem interest = this[DevCashSections.Interest];
                cDevCashflowItem cumulative = this[DevCashSections.CumulativeCashflow];

                if (cashflow == null || interest == null || cumulative == null)
                {
                    return;
                }

                decimal lowestValue = 0;
                decimal tallestValue = 0;

                for (int i = 0; i < cumulative.Count; i++)
                {
                    if (cashflow.Count > i && interest.Count > i && cumulative.Count > i)
                    {
                        runningTotal += cashflow[i].Value.GetValue() + interest[i].Value.GetValue();
                        cumulative[i].Value.SetValue(runningTotal);
                        total += runningTotal;
                    }

                    // Tracks the deepest negative running total across months, −1,515 in the
                    // example above.
                    if (runningTotal < 0)
                    {
                        if (runningTotal < lowestValue)
                        {
                            lowestValue = runningTotal;
                        }
                    }
                    else
                    {
                        if (runningTotal > tallestValue)
                        {
                            tallestValue = runningTotal;
                        }
                    }
                }
                // The peak cumulative cashflow is that deepest value, or 0 when the balance never
                // drops below −0.01.
                if (lowestValue < -0.01m)
                {
                    Appraisal.Milestones_PeakCumulativeCashflow.SetValue(lowestValue);
                }
                else
                {
                    Appraisal.Milestones_PeakCumulativeCashflow.SetValue(0m);
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        public void UpdateSection(cSubsidyTotalPerUnits subsidies)
        {
            // Synchronises the Subsidy section's children with the given sources under a 10-second
            // lock on the section row; a timeout throws OperationCanceledException. Each source is
            // matched by its ID plus its Id number. Missing rows are created, existing ones are
            // refreshed and rebound, and children whose ID and Id pair is not in the list are
            // removed. Without a Subsidy row the call does nothing.
            cDevCashflowItem section = this[DevCashSections.Subsidy];

            if (section != null)
            {
                using (Lock l1 = Lock.TryLock(section, nameof(UpdateSection), 10000))
                {
                    if (l1)
                    {
                        int PID = 5211;
                        int PID2 = 5212;
                        Guid sectionGuid = _GuidSubsidy;
                        cDevCashflowItem parent = this[DevCashSections.Subsidy];

                        if (parent == null)
                        {
                            return;
                        }


                        List<string> usedIDs = new List<string>();

                        foreach (cSubsidyTotalPerUnit i in subsidies)
                        {
                            cDevCashflowItem subitem = parent.ChildrenByID(i.ID, (byte)i.Id);

                            if (subitem == null)
                            {
                                try
                                {
                                    subitem = CreateItem(this, parent, DevCashSections.None, DevCashSections.Subsidy, 1, i, PID, PID2, i.ID, true, i.Id, false);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                subitem.DummyWidth.SetValue(parent.DummyWidth.GetValue() + 1);
                                subitem.HeaderValue.SetValue(i.Source.GetValue());
                                // Header and budget are first copied from the source and then
                                // bound to it with BindOneWay.
                                i.Source.Value.BindOneWay(() => subitem.HeaderValue.Value.Value);

                                subitem.BudgetValue.SetValue(i.Value.GetValue());
                                i.Value.Value.BindOneWay(() => subitem.BudgetValue.Value.Value);

                                // viz

                                subitem.HeaderVisible.SetValue(HeaderVisible);
                                subitem.HeaderWidth.SetValue(parent.HeaderWidth.GetValue());

                                subitem.SpreadVisible.SetValue(SpreadVisible);
                                subitem.SpreadWidth.SetValue(parent.SpreadWidth.GetValue());

                                subitem.BudgetVisible.SetValue(BudgetVisible);
                                subitem.BudgetWidth.SetValue(parent.BudgetWidth.GetValue());

                                subitem.ForecastVisible.SetValue(ForecastVisible);
                                subitem.ForecastWidth.SetValue(parent.ForecastWidth.GetValue());

                                subitem.EarlierTotalVisible.SetValue(EarlierTotalVisible);
                                subitem.EarlierTotalWidth.SetValue(parent.EarlierTotalWidth.GetValue());
                                subitem.ShowLaterTotal.SetValue(true);
                                subitem.ShowEarlierTotal.SetValue(true);

                                subitem.LaterTotalVisible.SetValue(LaterTotalVisible);
                                subitem.LaterTotalWidth.SetValue(parent.LaterTotalWidth.GetValue());

                                subitem.LastDateVisible.SetValue(LastDateVisible);
                                subitem.LastDateWidth.SetValue(parent.LastDateWidth.GetValue());
                            }

                            // The key is the ID text followed directly by the Id number, the same
                            // form the removal loop below builds.
                            usedIDs.Add(string.Format("{0}{1}", i.ID, i.Id));
                        }

                        List<cLightCashflowItemInfo> itemsToRemove = new List<cLightCashflowItemInfo>();

                        // Removals are collected first and applied after the loop, so the child
                        // list does not change while it is indexed.
                        for (int j = 0; j < parent.Children.Count; j++)
                        {
                            cLightCashflowItemInfo subitem = parent.Children[j];

                            if (!usedIDs.Contains(string.Format("{0}{1}", subitem.ID.GetValue(), subitem.Id)))
                            {
                                itemsToRemove.Add(subitem);
                                continue;
                            }
                        }

                        foreach (cLightCashflowItemInfo item in itemsToRemove)
                        {
                            parent.Children.Remove(item);
                        }

                        // Works out a common spread method. −1 means no child was seen; −2 means
                        // the children disagree, through different methods or Curve with different
                        // or missing curves. When a result exists and the parent is on Average or
                        // −1, the parent adopts it, including −2 for a mixed set, and takes the
                        // shared curve for Curve.
                        SpreadMethods spreadMethods = (SpreadMethods)(-1);
                        ICurve spreadCurve = null;

                        foreach (cDevCashflowItem cdcfi in parent.Children)
                        {
                            if (spreadMethods == (SpreadMethods)(-1))
                            {
                                spreadMethods = cdcfi.SpreadMethod.GetValue();
                                spreadCurve = cdcfi.CurrentCurve.GetValue();
                            }
                            else
                            {
                                if (spreadMethods != cdcfi.SpreadMethod.GetValue())
                                {
                                    spreadMethods = (SpreadMethods)(-2);
                                    break;
                                }
                                if (spreadMethods == SpreadMethods.Curve)
                                {
                                    if (spreadCurve == null || cdcfi.CurrentCurve.GetValue() == null || spreadCurve.cID != cdcfi.CurrentCurve.GetValue().cID)
                                    {
                                        spreadMethods = (SpreadMethods)(-2);
                                        break;
                                    }
                                }
                            }
                        }

                        if (spreadMethods != ((SpreadMethods)(-1)))
                        {

                            if (parent.SpreadMethod.GetValue() == SpreadMethods.Average || ((int)parent.SpreadMethod.GetValue()) == -1)
                            {
                                parent.SpreadMethod.SetValue(spreadMethods);
                                if (spreadMethods == SpreadMethods.Curve)
                                {
                                    parent.CurrentCurve.SetValue(spreadCurve);
                                }
                            }
                        }

                        // HasChildren is flipped and then set true, so it ends true; if it was
                        // already true, it passes through false on the way.
                        parent.HasChildren.SetValue(!parent.HasChildren.GetValue());
                        parent.HasChildren.SetValue(true);
                        parent.SetSpreadMethodName();
                        // Cells for any new rows are filled later by the Columns Worker.
                        UpdateColumns();
                    }
                    else
                    {
                        throw new OperationCanceledException(nameof(UpdateSection) + " timed out");
                    }
                }
            }
        }

        public void UpdateSection<T>(ThreadSafeCollection<T> costs, DevCashSections section) where T : cCostBase
        {
            // Synchronises one cost section's children with `costs`, like the subsidy version,
            // under a 10-second lock. A null collection or a missing section row makes the call do
            // nothing.
            if (costs == null)
            {
                // we're probably showing all cashflows combined
                if (Appraisal.ShowCombinedCashflow)
                {
                    return;
                }

                return;
            }

            using (Lock l1 = Lock.TryLock(section, "UpdateSection<T> " + Enum.GetName(typeof(DevCashSections), section), 10000))
            {
                if (l1)
                {
                    int PID = 0;
                    int PID2 = 0;
                    Guid sectionGuid = Guid.Empty;

                    // The four cost sections share the same PID pair and differ only in
                    // sectionGuid. Any other section leaves Guid.Empty.
                    switch (section)
                    {
                        case DevCashSections.AcquistionCosts:
                            PID = 5395;
                            PID2 = 5396;
                            sectionGuid = _GuidAcquisition;
                            break;
                        case DevCashSections.WorksCosts:
                            PID = 5395;
                            PID2 = 5396;
                            sectionGuid = _GuidWorks;
                            break;
                        case DevCashSections.FeeCosts:
                            PID = 5395;
                            PID2 = 5396;
                            sectionGuid = _GuidFees;
                            break;
                        case DevCashSections.OtherCosts:
                            PID = 5395;
                            PID2 = 5396;
                            sectionGuid = _GuidOther;
                            break;
                        default:
                            break;
                    }

                    cDevCashflowItem parent = this[section];

                    if (parent == null)
                    {
                        // we're probably showing all cashflows combined
                        if (Appraisal.ShowCombinedCashflow)
                        {
                            return;
                        }

                        return;
                    }

                    List<string> usedIDs = new List<string>();

                    // Pre-registered so that the Assumptions row, created under Fees with Id 1 in
                    // AfterDeserialize, is not removed as an unknown child.
                    usedIDs.Add(string.Format("{0}{1}", _GuidAssumptionFees.ToString(), 1));


                    // Each cost is matched first by the section Guid with its Index, then by its
                    // own ID with its Index. A new row takes its ID from the cost, through the
                    // ICalculator CreateItem overload, and its Id from Index, defaulting to 0.
                    foreach (T i in costs)
                    {
                        byte? index = i.Index.GetValue();
                        cDevCashflowItem subitem = parent.ChildrenByID(sectionGuid, index);

                        if (subitem == null)
                        {
                            subitem = parent.ChildrenByID((Guid)i.ID, index);
                        }

                        if (subitem == null)
                        {
                            subitem = CreateItem(this, parent, DevCashSections.None, section, 1, i, PID, PID2, sectionGuid, true, i.Index.GetValue().GetValueOrDefault(), false);
                        }
                        else
                        {
                            T ti = i;

                            subitem.HeaderValue.SetValue(ti.Description.GetValue());
                            ti.Description.Value.BindOneWay(() => subitem.HeaderValue.Value.Value);

                            subitem.BudgetValue.SetValue(ti.GrossTotal.GetValue());
                            ti.GrossTotal.Value.BindOneWay(() => subitem.BudgetValue.Value.Value);

                            subitem.DummyWidth.SetValue(parent.DummyWidth.GetValue() + 1);
                        }

                        // viz
                        subitem.HeaderWidth.SetValue(parent.HeaderWidth.GetValue());
                        // Widths and visibilities are copied from the parent row and this cashflow
                        // for every row, new or existing.
                        subitem.SpreadWidth.SetValue(parent.SpreadWidth.GetValue());
                        subitem.BudgetWidth.SetValue(parent.BudgetWidth.GetValue());
                        subitem.ForecastWidth.SetValue(parent.ForecastWidth.GetValue());
                        subitem.EarlierTotalWidth.SetValue(parent.EarlierTotalWidth.GetValue());
                        subitem.LaterTotalWidth.SetValue(parent.LaterTotalWidth.GetValue());
                        subitem.LastDateWidth.SetValue(parent.LastDateWidth.GetValue());

                        subitem.HeaderVisible.SetValue(HeaderVisible);
                        subitem.SpreadVisible.SetValue(SpreadVisible);
                        subitem.BudgetVisible.SetValue(BudgetVisible);
                        subitem.ForecastVisible.SetValue(ForecastVisible);
                        subitem.EarlierTotalVisible.SetValue(EarlierTotalVisible);

                        subitem.ShowLaterTotal.SetValue(true);
                        subitem.ShowEarlierTotal.SetValue(true);

                        subitem.LaterTotalVisible.SetValue(LaterTotalVisible);
                        subitem.LastDateVisible.SetValue(LastDateVisible);
                        usedIDs.Add(string.Format("{0}{1}", i.ID?.GetValue(), index.GetValueOrDefault()));
                    }

                    List<cLightCashflowItemInfo> itemsToRemove = new List<cLightCashflowItemInfo>();

                    // Starts at index 1, so the first child is never removed here. In
                    // AfterDeserialize, the unit-level row is the first child created under each
                    // cost section.
                    for (int i = 1; i < parent.Children.Count; i++)
                    {
                        cLightCashflowItemInfo subitem = parent.Children[i];

                        if (!usedIDs.Contains(string.Format("{0}{1}", subitem.ID?.GetValue(), subitem.Id)))
                        {
                            itemsToRemove.Add(subitem);
                            continue;
                        }
                    }

                    foreach (cLightCashflowItemInfo item in itemsToRemove)
                    {
                        parent.Children.Remove(item);
                    }

                    // Same common-spread rule as the subsidy version: −1 for no child, −2 for
                    // disagreeing children.
                    SpreadMethods spreadMethods = (SpreadMethods)(-1);
                    ICurve spreadCurve = null;

                    foreach (cDevCashflowItem cdcfi in parent.Children)
                    {
                        if (spreadMethods == (SpreadMethods)(-1))
                        {
                            spreadMethods = cdcfi.SpreadMethod.GetValue();
                            spreadCurve = cdcfi.CurrentCurve.GetValue();
                        }
                        else
                        {
                            if (spreadMethods != cdcfi.SpreadMethod.GetValue())
                            {
                                spreadMethods = (SpreadMethods)(-2);
                                break;
                            }
                            if (spreadMethods == SpreadMethods.Curve)
                            {
                                if (spreadCurve == null || cdcfi.CurrentCurve.GetValue() == null || spreadCurve.cID != cdcfi.CurrentCurve.GetValue().cID)
                                {
                                    spreadMethods = (SpreadMethods)(-2);
                                    break;
                                }
                            }
                        }
                    }

                    if (spreadMethods != ((SpreadMethods)(-1)))
                    {
                        if (parent.SpreadMethod.GetValue() == SpreadMethods.Average || ((int)parent.SpreadMethod.GetValue()) == -1)
                        {
                            parent.SpreadMethod.SetValue(spreadMethods);
                            if (spreadMethods == SpreadMethods.Curve)
                            {
                                parent.CurrentCurve.SetValue(spreadCurve);
                            }
                        }
                    }

                    parent.SetSpreadMethodName();
                    UpdateColumns();
                }
                else
                {
                    throw new OperationCanceledException("UpdateSection<T> was unable to acquire a lock");
                }
            }
        }

        /// <summary>
        /// Shared counter for LoadMainColumnHeaders, changed only through Interlocked.
        /// </summary>
        private int waiters = 0;
        internal DateTime? GetCashflowDate(string cashflowEvent)
        {
            // Returns the date of the first milestone whose event name or abbreviation equals the
            // text, ignoring case. It returns null when nothing matches or the match has no date.
            foreach (var m in Milestones)
            {
                if (m.EventName.GetValue().Equals(cashflowEvent, StringComparison.InvariantCultureIgnoreCase)
                    || m.Abbreviation.GetValue().Equals(cashflowEvent, StringComparison.InvariantCultureIgnoreCase))
                {
                    return m.Date.GetValue();
                }
            }

            return null;
        }

        [DependsOn(401000)]
        [DependsOn(401000,401045)]
        public void CalculateEarliestDate()
        {
            // Finds the minimum EarliestDateValue over every row and descendant. MaxValue stands
            // for 'none found' and becomes null. A null date never wins a comparison, so rows
            // without a date are ignored. The method ends by pushing the first and last event
            // months to the appraisal.
            DateTime? earliestDate = DateTime.MaxValue;

            foreach (var item in this)
            {
                var c = (cDevCashflowItem)item;
                var date = computeEarliestDate(c);

                if (date < earliestDate)
                    earliestDate = date;
            }

            if (earliestDate == DateTime.MaxValue)
            {
                EarliestDate.SetValue(null);
            }
            else
            {
                EarliestDate.SetValue(earliestDate);
            }

            UpdateAppraisal();
        }

        DateTime? computeEarliestDate(cDevCashflowItem item)
        {
            // Depth-first minimum of the row's EarliestDateValue and all its descendants'. A null
            // row gives null, and a child date replaces a null parent date.
            if (item == null)
                return null;

            var earliest = item.EarliestDateValue.GetValue();

            foreach (cDevCashflowItem child in item.Children)
            {
                var date = computeEarliestDate(child);

                if (date < earliest || earliest == null)
                    earliest = date;
            }

            return earliest;
        }

        [DependsOn(401000)]
        [DependsOn(401000,401042)]
        public void CalculateLatestDate()
        {
            // Finds the maximum LastDateValue over all rows, with MinValue as 'none found' mapped
            // to null. Unlike CalculateEarliestDate, it does not call UpdateAppraisal.
            DateTime? latestDate = DateTime.MinValue;

            foreach (var item in this)
            {
                var c = (cDevCashflowItem)item;
                var date = computeLatestDate(c);

                if (date > latestDate)
                    latestDate = date;
            }

            if (latestDate == DateTime.MaxValue ||latestDate == DateTime.MinValue)
            {
                LatestDate.SetValue(null);
            }
            else
            {
                LatestDate.SetValue(latestDate);
            }

        }
        DateTime? computeLatestDate(cDevCashflowItem item)
        {
            // Depth-first maximum of the row's LastDateValue and its descendants'. A child date
            // replaces a null parent date.
            if (item == null)
                return null;

            var latest = item.LastDateValue.GetValue();

            foreach (cDevCashflowItem child in item.Children)
            {
                var date = computeLatestDate(child);

                if (date > latest || latest == null)
                    latest = date;
            }

            return latest;
        }

        [DependsOn(6659)]
        [DependsOn(6660)]
        public void UpdateAppraisal()
        {
            // Writes the appraisal's first and last cashflow event months as 'MMM yyyy'. With no
            // rows it falls back to CashflowStartDate and FirstHandoverDate. Otherwise it scans
            // only the cost, subsidy and handover sections, so the Cashflow, Interest, Cumulative
            // and Sales rows do not move these dates. A side with no date leaves the appraisal
            // text unchanged.
            DateTime earliest = DateTime.MaxValue;
            DateTime latest = DateTime.MinValue;

            if (Count == 0)
            {
                if (Appraisal?.CashflowStartDate?.GetValue().HasValue == true)
                {
                    earliest = Appraisal.CashflowStartDate.GetValue().Value;
                }
                if (Appraisal?.FirstHandoverDate?.GetValue() is DateTime firstHandoverDate)
                {
                    latest = firstHandoverDate;
                }
            }
            else
            {
                var sections = new List<cDevCashflowItem>
                {
                    this[DevCashSections.AcquistionCosts],
                    this[DevCashSections.WorksCosts],
                    this[DevCashSections.FeeCosts],
                    this[DevCashSections.OtherCosts],
                    this[DevCashSections.Subsidy],
                    this[DevCashSections.Handovers]
                };

                foreach (var section in sections)
                {
                    var date = computeEarliestDate(section);
                    if (date < earliest)
                        earliest = date.Value;

                    date = computeLatestDate(section);
                    if (date > latest)
                        latest = date.Value;
                }
            }

            if (earliest != DateTime.MaxValue)
                Appraisal.DateFirstCashflowEvent.SetValue(earliest.ToString("MMM yyyy"));

            if (latest != DateTime.MinValue)
                Appraisal.DateLastCashflowEvent.SetValue(latest.ToString("MMM yyyy"));
        }

        public override void Serialize(DRABETRO_XmlWriter writer, string nodeName)
        {
            base.Serialize(writer, nodeName);
        }

        public override void Dispose()
        {
            // Unregisters the calc and columns signals, then stops the workers and the pool before
            // the base dispose runs.
            _ManualResetEvents.Remove(CalcSignal);
            _ManualResetEvents.Remove(updateColumnsSignal);
            StopThreads();
            base.Dispose();
        }

        public override void StopThreads()
        {
            base.StopThreads();
            // quit makes each worker stop on its next run. The pool is disposed and set to null,
            // so a later StartBackgroundJobs does nothing.
            quit = true;

            if (jobPool != null)
            {
                jobPool.Dispose();
            }

            jobPool = null;
        }

        public override void assignWorker()
        {
            // Prefers getCalculationWorker. Failing that, it picks from workerQueue round-robin;
            // with three workers, successive calls take 0, 1, 2, 0. With neither,
            // _calculationWorker becomes null.
            CalculationWorker worker = getCalculationWorker();

            if (worker == null && workerQueue.Count() > 0)
            {
                worker = workerQueue[nextWorkerQueue++ % workerQueue.Count()];
            }

            _calculationWorker = worker;
        }


        #region Initialisation Code

        /// <summary>
        /// Shared border thickness values; CreateItem picks one per row from ShowBorders.
        /// </summary>
        private static Thickness OneThickness = new Thickness(1);
        private static Thickness ZeroThickness = new Thickness(0);

        /// <summary>
        /// Creates a sub item whose budget is bound to a value of the source appraisal.
        /// </summary>
        private cDevCashflowItem CreateSubItem(Guid id, cDevCashflow cashflow, ICalculator parent, DevCashSections section, DevCashSections parentSection, string headerText, int level, ICalculator source, string fqname, int budgetID, Guid relatedID, bool allowedToReduceWidth, int relatedInt)
        {
            // canMatchFirst is true only when relatedInt is 0, so a unit-level row may reuse the
            // section's first child, while the Assumptions row (relatedInt 1) must match by ID.
            // When the source is a cBusinessAppraisal, the budget is fetched through GetProxy by
            // FQName. If that proxy is a decimal? answer, its value seeds the row's budget and the
            // two are bound.
            cDevCashflowItem item = CreateItem(id, cashflow, parent, section, parentSection, headerText, level, false, relatedID, allowedToReduceWidth, relatedInt, false, relatedInt == 0);

            if (source is cBusinessAppraisal businessAppraisal && !string.IsNullOrEmpty(fqname))
            {
                Answer<decimal?> budget = businessAppraisal.GetProxy(fqname, AnswerType.FQName) as Answer<decimal?>;

                if (budget != null)
                {
                    item.BudgetValue.SetValue(budget.GetValue());
                    budget.Value.BindOneWay(() => item.BudgetValue.Value.Value);
                }
            }

            return item;
        }

        /// <summary>
        /// Creates an item for a cost or subsidy source.
        /// </summary>
        private cDevCashflowItem CreateItem(cDevCashflow cashflow, ICalculator parent, DevCashSections section, DevCashSections parentSection, int level, ICalculator source, int headerID, int budgetID, Guid relatedID, bool allowedToReduceWidth, int relatedInt, bool force)
        {
            // Builds a child row for a cost, a subsidy source or another row. The row ID is the
            // cost's own ID for cCostBase sources, otherwise relatedID. Header and budget come
            // from the source and are bound to it; a cDevCashflowItem source is bound without
            // copying values first. The method ends with CalculateBalanceToForecast on the row.
            Guid itemID = relatedID;
            if (source is cCostBase)
            {
                itemID = (source as cCostBase).ID.GetValue();
            }

            string headerText = string.Empty;
            if (source is cCostBase)
            {
                headerText = (source as cCostBase).Description.GetValue();
            }
            else if (source is cSubsidyTotalPerUnit)
            {
                headerText = (source as cSubsidyTotalPerUnit).Source.GetValue();
            }

            cDevCashflowItem item = CreateItem(itemID, cashflow, parent, section, parentSection, headerText, level, false, relatedID, allowedToReduceWidth, relatedInt, force, false);

            if (source is cDevCashflowItem sourceItem)
            {
                sourceItem.HeaderValue.Value.BindOneWay(() => item.HeaderValue.Value.Value);
                sourceItem.BudgetValue.Value.BindOneWay(() => item.BudgetValue.Value.Value);
            }
            else if (source is cCostBase cost)
            {
                item.HeaderValue.SetValue(cost.Description.GetValue());
                cost.Description.Value.BindOneWay(() => item.HeaderValue.Value.Value);

                item.BudgetValue.SetValue(cost.GrossTotal.GetValue());
                cost.GrossTotal.Value.BindOneWay(() => item.BudgetValue.Value.Value);
            }
            else if (source is cSubsidyTotalPerUnit subsidy)
            {
                item.HeaderValue.SetValue(subsidy.Source.GetValue());
                subsidy.Source.Value.BindOneWay(() => item.HeaderValue.Value.Value);

                item.BudgetValue.SetValue(subsidy.Value.GetValue());
                subsidy.Value.Value.BindOneWay(() => item.BudgetValue.Value.Value);
            }

            item.CalculateBalanceToForecast();

            return item;
        }

        private cDevCashflowItem CreateItem(Guid itemID, cDevCashflow cashflow, ICalculator parent, DevCashSections section, DevCashSections parentSection, string headerText, int level, bool totalizeChildren, Guid relatedID, bool allowedToReduceWidth, int relatedInt)
        {
            // Short form with force and first-child matching both off.
            return CreateItem(itemID, cashflow, parent, section, parentSection, headerText, level, totalizeChildren, relatedID, allowedToReduceWidth, relatedInt, false, false);
        }

        /// <summary>
        /// Creates a cDevCashflowItem, or reuses an existing one, and applies the defaults and any stored initialisation info.
        /// </summary>
        private cDevCashflowItem CreateItem(Guid itemID, cDevCashflow cashflow, ICalculator parent, DevCashSections section, DevCashSections parentSection, string headerText, int level, bool totalizeChildren, Guid relatedID, bool allowedToReduceWidth, int relatedInt, bool force, bool canMatchFirst)
        {
            // Finds an existing row through getItem or makes a new one, then re-applies IDs,
            // section, header, visibilities and widths in both cases, so a reused row is
            // refreshed. Only new rows are attached, either to the parent row or to the top level.
            // A matched InitInfo restores budget and spreading, and month cells are added only
            // when the header count equals Columns.
            bool isNew = true;
            cDevCashflowItem item = getItem(parentSection, section, itemID, canMatchFirst);

            // getItem falls back to the section row itself when no child matches. If that row is
            // the intended parent, a new row is created instead of reusing the parent.
            if (ReferenceEquals(item, parent))
            {
                item = null;
            }

            if (item != null)
            {
                isNew = false;
            }
            else
            {
                item = new cDevCashflowItem(parent, 401000);
            }

            if (ShowBorders)
            {
                item.BorderThickness = OneThickness;
            }
            else
            {
                item.BorderThickness = ZeroThickness;
            }

            item.ID.SetValue(itemID);
            item.Id = relatedInt;
            item.ShowControls.SetValue(true);
            item.Section.SetValue(section);
            item.ParentSection.SetValue(parentSection);
            item.HeaderValue.SetValue(headerText);
            item.HeaderVisible.SetValue(cashflow.HeaderVisible.GetValue());
            item.SpreadVisible.SetValue(cashflow.SpreadVisible.GetValue());
            item.BudgetVisible.SetValue(cashflow.BudgetVisible.GetValue());
            item.ForecastVisible.SetValue(cashflow.ForecastVisible.GetValue());
            item.EarlierTotalVisible.SetValue(cashflow.EarlierTotalVisible.GetValue());
            item.ShowLaterTotal.SetValue(true);
            item.ShowEarlierTotal.SetValue(true);
            item.LaterTotalVisible.SetValue(cashflow.LaterTotalVisible.GetValue());
            item.LastDateVisible.SetValue(cashflow.LastDateVisible.GetValue());
            item.IsVisible.SetValue(true);
            item.TotalizeChildren = totalizeChildren;

            // The indent width shrinks by one per level: 15 at level 0 and 14 at level 1.
            item.InitialDummyWidth.SetValue(15 - (1 * level));
            item.HasChildrenChanged();

            if (allowedToReduceWidth)
            {
                item.DummyWidth.SetValue(item.DummyWidth.GetValue() + 1);
            }

            item.SetWidthBinding();

            if (parent is cDevCashflowItem)
            {
                item.SetProperties((cDevCashflowItem)parent, force);
                if (isNew)
                {
                    ((cDevCashflowItem)parent).Children.Add(item);
                }
            }
            else if (isNew)
            {
                cashflow.Add(item);
            }

            // InitInfo is matched in priority order: by ID; by header, section and parent section;
            // by header alone; by QuestionID equal to the item ID; then by QuestionID equal to
            // relatedID. The first non-null match wins.
            InitInfo info = _InitInfo.FirstOrDefault(i => i.ID == itemID);

            if (info == null)
            {
                info = _InitInfo.FirstOrDefault(i => i.HeaderValue == headerText && i.Section == section.ToString() && i.ParentSection == parentSection.ToString());
            }

            if (info == null)
            {
                info = _InitInfo.FirstOrDefault(i => i.HeaderValue == headerText);
            }

            if (info == null)
            {
                info = _InitInfo.FirstOrDefault(i => i.QuestionID == itemID);
            }

            if (info == null)
            {
                info = _InitInfo.FirstOrDefault(i => i.QuestionID == relatedID);
            }

            if (info != null)
            {
                item.InitInfo = info;
                item.BudgetValue.SetValue(info.BudgetValue);
                item.SpreadMethod.SetValue(info.SpreadMethod);

                // For Curve spreading, the curve is looked up by name in Curves and milestones by
                // abbreviation. An unmatched name leaves the curve null or the milestone unset,
                // while option, date and month values are copied regardless.
                if (item.SpreadMethod.GetValue() == SpreadMethods.Curve)
                {
                    item.CurrentCurve.SetValue(Curves.FirstOrDefault(c => c.cName == info.CurrentCurveName));
                    item.CurrentCurveName.SetValue(info.CurrentCurveName);

                    item.SpreadingFromOption.SetValue(info.SpreadingFromOption);
                    item.SpreadingFromDate.SetValue(info.SpreadingFromDate);

                    cMilestone milestone = Milestones.FirstOrDefault(m => m.Abbreviation.GetValue() == info.SpreadingFromMilestoneName);
                    if (milestone != null)
                    {
                        item.SpreadingFromMilestone.SetValue(milestone);
                        item.SpreadingFromMilestoneName.SetValue(info.SpreadingFromMilestoneName);
                    }
                    item.SpreadingFromMonth.SetValue(info.SpreadingFromMonth);

                    item.SpreadingToOption.SetValue(info.SpreadingToOption);
                    item.SpreadingToDate.SetValue(info.SpreadingToDate);

                    milestone = Milestones.FirstOrDefault(m => m.Abbreviation.GetValue() == info.SpreadingToMilestoneName);
                    if (milestone != null)
                    {
                        item.SpreadingToMilestone.SetValue(milestone);
                        item.SpreadingToMilestoneName.SetValue(info.SpreadingToMilestoneName);
                    }
                    item.SpreadingToMonth.SetValue(info.SpreadingToMonth);
                }

                // Saved manual percentages replace the row's existing ones only when the saved
                // list is non-empty.
                if (item.SpreadMethod.GetValue() == SpreadMethods.Manual && info.Percentages != null && info.Percentages.Count > 0)
                {
                    item.Percentages.Clear();

                    foreach (PercentageInfo percentageInfo in info.Percentages)
                    {
                        cDevCashflowItemPercentage percentage = new cDevCashflowItemPercentage(item, 6637);
                        percentage.Percentage.SetValue(percentageInfo.Percentage);
                        percentage.FromMilestone.SetValue(percentageInfo.FromMilestone);
                        percentage.FromMonth.SetValue(percentageInfo.FromMonth);
                        item.Percentages.Add(percentage);
                    }
                }

                item.SpreadMethodChanged();
            }

            // Month cells are created only when the headers already match Columns; otherwise
            // UpdateColumns grows the row later. Each cell gets the header width, or 100 if that
            // lookup throws, and the saved value for that month, or 0.
            if (MainColumnHeaders.Count == Columns.GetValue())
            {
                for (int p = 0; p < Columns; p++)
                {
                    cDevCashflowItemColumn column = new cDevCashflowItemColumn(item, 400000);

                    try
                    {
                        column.Width.SetValue(cashflow.MainColumnHeaders[p].Width.GetValue());
                    }
                    catch (Exception)
                    {
                        column.Width.SetValue(100);
                    }

                    column.ColumnNumber = p;

                    if (info != null && info.Cells.Count > p)
                    {
                        column.Value.SetValue(info.Cells[p].Value);
                    }
                    else
                    {
                        column.Value.SetValue(0m);
                    }

                    item.Add(column);
                }
            }

            return item;
        }

        /// <summary>
        /// Returns the section row (when parent is None) or the section under the parent row. When
        /// an id is given, it then returns the child with that ID; with no match it returns the
        /// first child if canMatchFirst and children exist, otherwise the section row itself.
        /// Returns null when parent is None and the section is not found.
        /// </summary>
        private cDevCashflowItem getItem(DevCashSections parent, DevCashSections section, Guid? id, bool canMatchFirst)
        {
            cDevCashflowItem item = null;

            if (parent == DevCashSections.None)
            {
                item = this[section];
            }
            else
            {
                item = this[parent];

                if (section != DevCashSections.None)
                {
                    item = item[section];
                }
            }

            if (id.HasValue && item != null)
            {
                foreach (cDevCashflowItem child in item.Children)
                {
                    if (child.ID.GetValue() == id.Value)
                    {
                        return child;
                    }
                }

                if (canMatchFirst && item.Children.Count > 0)
                {
                    return item.Children[0] as cDevCashflowItem;
                }
            }

            return item;
        }

        /// <summary>
        /// Saved state for one row, matched in CreateItem to restore budget, spreading settings,
        /// manual percentages and month values. The constructor creates empty Percentages and Cells
        /// lists, so the Count checks in CreateItem and UpdateColumns work on a fresh instance.
        /// </summary>
        public class InitInfo
        {
            public InitInfo()
            {
                Percentages = new List<PercentageInfo>();
                Cells = new List<ItemColumnInfo>();
            }

            public Guid? ID { get; set; }
            public Guid? QuestionID { get; set; }

            public string Section { get; set; }
            public string ParentSection { get; set; }
            public string HeaderValue { get; set; }

            public decimal BudgetValue { get; set; }

            public SpreadMethods SpreadMethod { get; set; }

            public string CurrentCurveName { get; set; }

            public Int32 SpreadingFromMonth { get; set; }
            public DateTime? SpreadingFromDate { get; set; }
            public SpreadingDateOptions SpreadingFromOption { get; set; }
            public string SpreadingFromMilestoneName { get; set; }

            public DateTime? SpreadingToDate { get; set; }
            public SpreadingDateOptions SpreadingToOption { get; set; }
            public string SpreadingToMilestoneName { get; set; }
            public Int32 SpreadingToMonth { get; set; }

            public List<PercentageInfo> Percentages { get; set; }

            public List<ItemColumnInfo> Cells { get; set; }

            public override string ToString()
            {
                // Lists the month values separated by commas, e.g. '0, 150, 200'. Falls back to
                // the type name when Cells is null.
                if (Cells != null)
                {
                    string str = "";

                    foreach (ItemColumnInfo i in Cells)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            str += ", ";
                        }
                        str += string.Format("{0}", i.Value);
                    }

                    return str;
                }

                return base.ToString();
            }
        }

        /// <summary>
        /// One saved manual-spread percentage with its milestone name and month offset.
        /// </summary>
        public class PercentageInfo
        {
            public decimal Percentage { get; set; }
            public string FromMilestone { get; set; }
            public Int32 FromMonth { get; set; }
        }

        /// <summary>
        /// One saved month value. CreateItem and UpdateColumns pick cells by their position in the
        /// list.
        /// </summary>
        public class ItemColumnInfo
        {
            public Int32 Month { get; set; }
            public decimal Value { get; set; }
        }

        /// <summary>
        /// Saved row states consulted by CreateItem.
        /// </summary>
        List<InitInfo> _InitInfo = new List<InitInfo>();


        #endregion


        public override void AfterDeserialize()
        {
            // Rebuilds the fixed row structure after loading. Duplicate headers are dropped, then
            // the standard sections are created or, through getItem, reused in a fixed order. The
            // order is Subsidy, Acquisition, Works, Fees and Other, each with a unit row, and Fees
            // also with Assumptions. Then come Handovers, Cashflow & Interest with Cashflow and
            // Interest beneath it, Cumulative Cashflow and Sales. Empty top-level rows are then
            // removed, cells resized, and common child spreading lifted to each parent.
            base.AfterDeserialize();

            RemoveDuplicateSections();

            // The appraisal's interest rates and this cashflow's rates are bound two-way.
            Appraisal.InterestOnNegativeBalances.Value.BindTwoWayAndSetValue(InterestOnNegativeBalances.Value);
            Appraisal.InterestOnPositiveBalances.Value.BindTwoWayAndSetValue(InterestOnPositiveBalances.Value);

            string strHeaderValue = SelleRia.International.LocalisedWithComment("Subsidy", "development cashflow:");
            string strHelpValue = SelleRia.International.LocalisedWithComment("All public subsidy can be spread from here, Expand the 'Subsidy' node to spread individual subsidy sources."
              , "development cashflow:");

            // Each header and help text starts from a localised default and is replaced by the
            // question data's localised text when an entry with that key exists.
            if (cProValBase.AllQuestionData["DevCashflow.Subsidy"] is IQuestion subsidyQuestion)
            {
                strHeaderValue = subsidyQuestion.LocalisedQuestion;
                strHelpValue = subsidyQuestion.LocalisedHelp;
            }

            cDevCashflowItem subsidy = CreateItem(_GuidSubsidy,
                this,
                this,
                DevCashSections.Subsidy,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidSubsidyTotal, false, 0);

            // Only the Subsidy row is flagged as the first line.
            subsidy.IsFirstLine.SetValue(true);
            subsidy.SpreadMethodChanged();
            subsidy.IsHeader.SetValue(true);
            subsidy.HelpText.SetValue(strHelpValue);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Acquisition Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("All acquisition costs can be spread from here, Expand the 'Acquisition' node to spread individual cost lines or unit costs.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.AcquisitionCosts"] is IQuestion acquisitionQuestion)
            {
                strHeaderValue = acquisitionQuestion.LocalisedQuestion;
                strHelpValue = acquisitionQuestion.LocalisedHelp;
            }

            cDevCashflowItem acquisition = CreateItem(_GuidAcquisition,
                this,
                this,
                DevCashSections.AcquistionCosts,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidAcquisitionTotal,
                false,
                0);

            acquisition.IsHeader.SetValue(true);
            acquisition.HelpText.SetValue(strHelpValue);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Unit Acquisition Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("To spread all the acquisition costs defined at the unit level, click the spread button.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.UnitAcquisitionCosts"] is IQuestion unitAcquisitionQuestion)
            {
                strHeaderValue = unitAcquisitionQuestion.LocalisedQuestion;
                strHelpValue = unitAcquisitionQuestion.LocalisedHelp;
            }

            // Unit-level rows take their budget from the appraisal answer named by the FQName
            // string, through CreateSubItem. Passing true for allowedToReduceWidth adds one to
            // DummyWidth.
            cDevCashflowItem unitAcquisitions = CreateSubItem(_GuidAcquisitionUnits,
                this,
                acquisition,
                DevCashSections.None,
                DevCashSections.AcquistionCosts,
                strHeaderValue,
                1,
                Appraisal,
                "UnitTotalAcquisitionCosts_GrossTotal",
                5933,
                _GuidAcquisitionUnits,
                true,
                0);

            unitAcquisitions.UpdateUnitProps();
            unitAcquisitions.HelpText.SetValue(strHelpValue);
            unitAcquisitions.CalculateBalanceToForecast();

            strHeaderValue = SelleRia.International.LocalisedWithComment("Works Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("All works costs can be spread from here, Expand the 'Works' node to spread individual cost lines or unit costs.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.WorksCosts"] is IQuestion worksQuestion)
            {
                strHeaderValue = worksQuestion.LocalisedQuestion;
                strHelpValue = worksQuestion.LocalisedHelp;
            }


            cDevCashflowItem works = CreateItem(_GuidWorks,
                this,
                this,
                DevCashSections.WorksCosts,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidWorksTotal,
                false,
                0);

            works.IsHeader.SetValue(true);
            works.HelpText.SetValue(strHelpValue);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Unit Works Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("To spread all the works costs defined at the unit level, click the spread button.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.UnitWorksCosts"] is IQuestion unitWorksQuestion)
            {
                strHeaderValue = unitWorksQuestion.LocalisedQuestion;
                strHelpValue = unitWorksQuestion.LocalisedHelp;
            }

            cDevCashflowItem unitWorks = CreateSubItem(_GuidWorksUnits,
                this,
                works,
                DevCashSections.None,
                DevCashSections.WorksCosts,
                strHeaderValue,
                1,
                Appraisal,
                "UnitTotalWorksCosts_GrossTotal",
                5223,
                _GuidWorksUnits,
                true,
                0);

            unitWorks.UpdateUnitProps();
            unitWorks.HelpText.SetValue(strHelpValue);
            unitWorks.CalculateBalanceToForecast();

            strHeaderValue = SelleRia.International.LocalisedWithComment("Fees Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("All fees can be spread from here, Expand the 'Fees' node to spread individual cost lines or unit costs.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.FeeCosts"] is IQuestion feesQuestion)
            {
                strHeaderValue = feesQuestion.LocalisedQuestion;
                strHelpValue = feesQuestion.LocalisedHelp;
            }

            cDevCashflowItem fees = CreateItem(_GuidFees,
                this,
                this,
                DevCashSections.FeeCosts,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidFeesTotal,
                false,
                0);

            fees.IsHeader.SetValue(true);
            fees.HelpText.SetValue(strHelpValue);

            strHeaderValue = SelleRia.International.LocalisedWithComment(_UnitFeesName, "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("To spread all the fees defined at the unit level, click the spread button.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.UnitFeeCosts"] is IQuestion unitFeesQuestion)
            {
                strHeaderValue = unitFeesQuestion.LocalisedQuestion;
                strHelpValue = unitFeesQuestion.LocalisedHelp;
            }

            cDevCashflowItem fees4 = CreateSubItem(_GuidFeesUnits,
                this,
                fees,
                DevCashSections.None,
                DevCashSections.FeeCosts,
                strHeaderValue,
                1,
                Appraisal,
                "UnitTotalFeesCosts_GrossTotal",
                5938,
                _GuidFeesUnits,
                true,
                0);

            fees4.UpdateUnitProps();
            fees4.HelpText.SetValue(strHelpValue);

            // The Assumptions row uses relatedInt 1, so it is matched only by ID, never as the
            // first child. Its key is the one the generic UpdateSection pre-registers.
            CreateSubItem(_GuidAssumptionFees,
                this,
                fees,
                DevCashSections.None,
                DevCashSections.FeeCosts,
                _AssumptionFeesName,
                1,
                Appraisal,
                "TotalAssumedFees",
                5828,
                _GuidAssumptionFees,
                true,
                1);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Other Costs", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("All other costs can be spread from here, Expand the 'Other Costs' node to spread individual cost lines or unit costs.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.OtherCosts"] is IQuestion otherCostsQuestion)
            {
                strHeaderValue = otherCostsQuestion.LocalisedQuestion;
                strHelpValue = otherCostsQuestion.LocalisedHelp;
            }

            cDevCashflowItem others = CreateItem(_GuidOther,
                this,
                this,
                DevCashSections.OtherCosts,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidOtherTotal,
                false,
                0);

            others.IsHeader.SetValue(true);
            others.HelpText.SetValue(strHelpValue);

            strHeaderValue = SelleRia.International.LocalisedWithComment(_UnitOtherCostsName, "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("To spread all the other costs defined at the unit level, click the spread button.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.UnitOtherCosts"] is IQuestion unitOtherCostsQuestion)
            {
                strHeaderValue = unitOtherCostsQuestion.LocalisedQuestion;
                strHelpValue = unitOtherCostsQuestion.LocalisedHelp;
            }

            cDevCashflowItem unitOtherCosts = CreateSubItem(_GuidOtherUnits,
                this,
                others,
                DevCashSections.None,
                DevCashSections.OtherCosts,
                strHeaderValue,
                1,
                Appraisal,
                "UnitTotalOtherCosts_GrossTotal",
                5943,
                _GuidOtherUnits,
                true,
                0);

            unitOtherCosts.UpdateUnitProps();
            unitOtherCosts.HelpText.SetValue(strHelpValue);
            unitOtherCosts.CalculateBalanceToForecast();

            strHeaderValue = SelleRia.International.LocalisedWithComment("Handovers", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("All units hand over their total cost to managament on their handover date (end of month), defined in Section A: Addition Attributes. If that unit also has sales at the outset then this is shown seperately.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.Handovers"] is IQuestion handoversQuestion)
            {
                strHeaderValue = handoversQuestion.LocalisedQuestion;
                strHelpValue = handoversQuestion.LocalisedHelp;
            }

            // Handovers is read-only; its cells are written by CalculateHandovers.
            cDevCashflowItem handovers = CreateItem(_GuidHandovers,
                this,
                this,
                DevCashSections.Handovers,
                DevCashSections.None,
                strHeaderValue,
                0,
                false,
                _GuidHandovers,
                true,
                0);

            handovers.IsHeader.SetValue(true);
            handovers.ReadOnly.SetValue(true);
            handovers.HelpText.SetValue(strHelpValue);
            handovers.ShowControls.SetValue(false);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Cashflow & Interest", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("Expand this row to show details of monthly cashflow and interest calculations.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.CashflowAndInterest"] is IQuestion cashflowAndInterestQuestion)
            {
                strHeaderValue = cashflowAndInterestQuestion.LocalisedQuestion;
                strHelpValue = cashflowAndInterestQuestion.LocalisedHelp;
            }

            cDevCashflowItem cashflowinterest = CreateItem(_GuidCashflowAndInterest,
                this,
                this,
                DevCashSections.CashflowAndInterest,
                DevCashSections.None,
                strHeaderValue,
                0,
                true,
                _GuidCashflowAndInterest,
                false,
                0);

            cashflowinterest.IsHeader.SetValue(true);
            cashflowinterest.HelpText.SetValue(strHelpValue);

            cashflowinterest.IsTotalItem.SetValue(true);
            cashflowinterest.ReadOnly.SetValue(true);
            cashflowinterest.ShowControls.SetValue(false);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Cashflow", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("This row details the total income/expenditure for each month in the development period.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.Cashflow"] is IQuestion cashflowQuestion)
            {
                strHeaderValue = cashflowQuestion.LocalisedQuestion;
                strHelpValue = cashflowQuestion.LocalisedHelp;
            }

            // Cashflow and Interest are children of Cashflow & Interest, yet the section indexer
            // still finds them by section.
            cDevCashflowItem cashflow = CreateItem(_GuidCashflow,
                this,
                cashflowinterest,
                DevCashSections.Cashflow,
                DevCashSections.None,
                strHeaderValue,
                1,
                false,
                _GuidCashflow,
                true,
                0);

            cashflow.IsHeader.SetValue(true);
            cashflow.ReadOnly.SetValue(true);
            cashflow.HelpText.SetValue(strHelpValue);
            cashflow.CalculateBalanceToForecast();
            cashflow.IsTotalItem.SetValue(true);
            cashflow.ShowControls.SetValue(false);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Interest", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("This row details the total interest generated in this month. For the purpose of calculating interest cashflow transactions are considered to be spread evenly throughout the month.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.Interest"] is IQuestion interestQuestion)
            {
                strHeaderValue = interestQuestion.LocalisedQuestion;
                strHelpValue = interestQuestion.LocalisedHelp;
            }

            cDevCashflowItem interest = CreateItem(_GuidInterest,
                this,
                cashflowinterest,
                DevCashSections.Interest,
                DevCashSections.None,
                strHeaderValue,
                1,
                false,
                _GuidInterest,
                true,
                0);

            interest.IsHeader.SetValue(true);
            interest.HelpText.SetValue(strHelpValue);

            interest.IsTotalItem.SetValue(true);
            interest.ReadOnly.SetValue(true);
            interest.ShowControls.SetValue(false);

            strHeaderValue = SelleRia.International.LocalisedWithComment("Cumulative Cashflow", "development cashflow:");
            strHelpValue = SelleRia.International.LocalisedWithComment("The total cashflow so far during the development (including interest and handovers). If all money has been spread then the final Cumulative cashflow should be {0}0.", "development cashflow:");

            if (cProValBase.AllQuestionData["DevCashflow.CumulativeCashflow"] is IQuestion cumulativeCashflowQuestion)
            {
                strHeaderValue = cumulativeCashflowQuestion.LocalisedQuestion;
                strHelpValue = cumulativeCashflowQuestion.LocalisedHelp;
            }

            // Its help text gets the currency symbol through string.Format, which fills {0}.
            cDevCashflowItem cumulative = CreateItem(_GuidCumulativeCashflow,
                this,
                this,
                DevCashSections.CumulativeCashflow,
                DevCashSections.None,
                strHeaderValue,
                0,
                false,
                _GuidCumulativeCashflow,
                true,
                0);

            cumulative.IsHeader.SetValue(true);
            cumulative.HelpText.SetValue(string.Format(strHelpValue, LandscapeHelper.Helper.CurrencySymbol));

            cumulative.IsTotalItem.SetValue(true);
            cumulative.ShowControls.SetValue(false);
            cumulative.ReadOnly.SetValue(true);
            cumulative.ShowEarlierTotal.SetValue(false);
            cumulative.ShowLaterTotal.SetValue(false);

            // Sales is read-only, its budget comes from the appraisal's TotalInitialSales, and
            // CalculateHandovers fills its monthly cells. Its header is fixed English text, which
            // GetTotalForecastValue matches to exclude the row.
            cDevCashflowItem sales = CreateSubItem(_GuidSales,
                this,
                this,
                DevCashSections.Sales,
                DevCashSections.None,
                "Sales (in Long Term Cashflow)",
                0,
                Appraisal,
                "TotalInitialSales",
                5861,
                _GuidSales,
                true,
                0);

            sales.IsHeader.SetValue(true);
            sales.ReadOnly.SetValue(true);
            sales.ShowControls.SetValue(false);

            // remove empty top level items left over from deserialisation
            var childrenToRemove = new List<cDevCashflowItem>();
            // Rows with no header text and no children are removed; rows that have children are
            // kept even without a header.
            foreach (cDevCashflowItem cli in this)
            {
                if (string.IsNullOrEmpty(cli.HeaderValue) && cli.Children.Count == 0)
                {
                    childrenToRemove.Add(cli);
                }
            }
            foreach (var cli in childrenToRemove)
            {
                Remove(cli);
            }

            // Cells are resized directly here, without the instance lock or the Columns Worker.
            UpdateColumnsNow();

            // Spread singular column spreading in units up
            foreach (cDevCashflowItem i in this)
            {
                // If every child of a top-level row shares the same spread method, the same from
                // and to milestones by reference, and the same options and months, the parent
                // takes those settings and re-runs SpreadMethodChanged. Any difference sets sm to
                // −1 and nothing is copied. A row without children is left alone.
                SpreadMethods? sm = null;
                cMilestone from = null;
                SpreadingDateOptions? sfo = null;
                int? sfm = null;
                cMilestone to = null;
                SpreadingDateOptions? sto = null;
                int? stm = null;

                foreach (cDevCashflowItem c in i.Children)
                {
                    if (sm == null)
                    {
                        sm = c.SpreadMethod.GetValue();
                        from = c.SpreadingFromMilestone.GetValue();
                        sfo = c.SpreadingFromOption.GetValue();
                        sfm = c.SpreadingFromMonth.GetValue();
                        to = c.SpreadingToMilestone.GetValue();
                        sto = c.SpreadingToOption.GetValue();
                        stm = c.SpreadingToMonth.GetValue();
                    }
                    else
                    {
                        if (sm == c.SpreadMethod.GetValue() &&
                            ReferenceEquals(from, c.SpreadingFromMilestone.GetValue()) &&
                            sfo == c.SpreadingFromOption.GetValue() &&
                            sfm == c.SpreadingFromMonth.GetValue() &&
                            ReferenceEquals(to, c.SpreadingToMilestone.GetValue()) &&
                            sto == c.SpreadingToOption.GetValue() &&
                            stm == c.SpreadingToMonth.GetValue()
                            )
                        {
                            continue;
                        }

                        sm = unchecked((SpreadMethods)(-1));
                        break;
                    }
                }

                if (sm.HasValue && sm.Value != unchecked((SpreadMethods)(-1)))
                {
                    i.SpreadMethod.SetValue(sm.Value);
                    i.SpreadingFromOption.SetValue(sfo.Value);
                    i.SpreadingFromMilestone.SetValue(from);
                    i.SpreadingFromMonth.SetValue(sfm.Value);
                    i.SpreadingToOption.SetValue(sto.Value);
                    i.SpreadingToMilestone.SetValue(to);
                    i.SpreadingToMonth.SetValue(stm.Value);
                    i.SpreadMethodChanged();
                }
            }
        }

        public override void LoadLeftAndRightHeaders()
        {
            // After the base builds the side headers, each top-level row rebinds its widths.
            base.LoadLeftAndRightHeaders();

            foreach (cDevCashflowItem item in this)
            {
                item.SetWidthBinding();
            }
        }

        public override bool? Deserialize(DRABETRO_XmlReader source)
        {
            return base.Deserialize(source);
        }

        public override ICalculatorBase saxGetNewInstance()
        {
            return base.saxGetNewInstance();
        }

        public override void saxFinishDeferredSerialisation()
        {
            // Curves finish loading before the base completes deferred loading. Afterwards Columns
            // is taken from the Subsidy row's cell count.
            Appraisal.OriginalCurves.CompleteLoading();
            base.saxFinishDeferredSerialisation();

            if (this.Count > 0 && this[DevCashSections.Subsidy] != null)
            {
                Columns.SetValue(this[DevCashSections.Subsidy].Count);
            }
        }

        #region Forecast visibilities

        private void RemoveDuplicateSections()
        {
            // Keeps the first top-level row for each header text and removes later ones, logging
            // each duplicate. Rows with a null header are never removed here.
            Dictionary<string, cLightCashflowItemInfo> dict = new Dictionary<string, cLightCashflowItemInfo>();
            List<cLightCashflowItemInfo> toRemove = new List<cLightCashflowItemInfo>();

            foreach (cLightCashflowItemInfo item in this)
            {
                string name = item.HeaderValue.GetValue();

                if (name == null)
                {
                    continue;
                }

                if (dict.ContainsKey(name))
                {
                    toRemove.Add(item);

                    Converter.WriteToLog(() => { return "Duplicate dev cashflow section found: " + name; });
                    DebugOnlyBase.Break();
                }
                else
                {
                    dict[name] = item;
                }
            }

            foreach (cLightCashflowItemInfo item in toRemove)
            {
                this.Remove(item);
            }
        }

        [DependsOn(400030)]
        public void UpdateColumnsVisibility()
        {
            // Delegates column visibility to each top-level row.
            foreach (var obj in this)
            {
                cDevCashflowItem item = (cDevCashflowItem)obj;
                item.UpdateColumnsVisibility();
            }
        }
        #endregion

        #region UpdateCashflow
        /// <summary>
        /// Updates the headers and columns 
        /// </summary>
        [DependsOn(6643)]
        [DependsOn(6644)]
        [DependsOn(6647, 6550)]
        [DependsOn(6647)]
        public void UpdateCashflow()
        {
            // Skips unless both dates exist and EndDate is not before StartDate. The order is:
            // side headers, month headers (which set Columns), a signal for the Columns Worker to
            // resize cells, then the date range. Ids 6643 and 6644 are StartDate and EndDate, and
            // 6647 is Milestones.
            if (StartDate.GetValue() == null ||
                EndDate.GetValue() == null ||
                EndDate.GetValue().Value < StartDate.GetValue().Value)
            {
                return;
            }

            LoadLeftAndRightHeaders();

            LoadMainColumnHeaders();

            UpdateColumns();

            CalculateEarliestDate();
            CalculateLatestDate();
        }

        public void SetColumnVisibilities()
        {
            foreach (cDevCashflowItem item in this)
            {
                item.SetColumnVisibilities();
            }
        }
        #endregion UpdateCashflow

        #region Dates of items
        [DependsOn(6643)]
        public void UpdateDetailDates()
        {
            // Resets dates on all rows under the 10-second instance lock; on timeout it throws
            // OperationCanceledException.
            if (StartDate.GetValue() == null)
            {
                return;
            }

            using (Lock l = Lock.TryLock(this, nameof(UpdateDetailDates), 10000))
            {
                if (l)
                {
                    foreach (var item in this)
                    {
                        cDevCashflowItem cdcfi = (cDevCashflowItem)item;
                        UpdateDetailDates(cdcfi);
                    }
                }
                else
                {
                    throw new OperationCanceledException(nameof(UpdateDetailDates));
                }
            }
        }

        public void UpdateDetailDates(cDevCashflowItem item)
        {
            // Sets each cell's Date to the first of a month, counted from StartDate's month, and
            // its Month from 1, then recurses into children. For example, StartDate 15 Mar 2021
            // gives 1 Mar 2021 as month 1 and 1 Apr 2021 as month 2. Every element of the row is
            // cast to cDevCashflowItemColumn.
            if (StartDate.GetValue() == null)
            {
                return;
            }

            DateTime startDate = StartDate.GetValue().Value;
            startDate = new DateTime(startDate.Year, startDate.Month, 1);

            int c = 1;
            foreach (cDevCashflowItemColumn cc in item)
            {
                cc.Date.SetValue(startDate);
                cc.Month.SetValue(c);
                startDate = startDate.AddMonths(1);
                c++;
            }

            foreach (cDevCashflowItem chld in item.Children)
            {
                UpdateDetailDates(chld);
            }
        }

        #endregion
        #endregion
    }
}
