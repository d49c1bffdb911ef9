/*
 * Builds the long-term cashflow view and, beside it, a combined cashflow view for a chosen
 * cashflow instance. On initialisation it creates a grid data object with frozen header and footer
 * rows, links its start and end dates to the appraisal, and walks the section's question sequences
 * recursively. Each subsection becomes a totalling row and each question becomes a row of per-year
 * cells bound to answer values. The combined view is driven by
 * CurrentInstanceWithCashflowSelected: the instance list is rebuilt when unit types, loans or loan
 * visibility change, and loadCashflow pushes the selected instance's data and key lists to the
 * Cashflow control. A chart button opens a scaled chart tab, and DumpContents exports CSV in
 * either the old per-LTCF form or the selected combined cashflow.
 */
using ExpandableCashflow;
using LandscapeHelper;
using Microsoft.Win32;
using Newtonsoft.Json;
using ProValCashflow;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using MibeTo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Interfaces;
using Landscape.Data;
using Landscape;
using Helper = ProValLS.BusinessRules.Helper;

namespace ProValPlugin.Sections {
    /// <summary>
    /// Interaction logic for LTCFSection.xaml
    /// </summary>
    public partial class LTCFSection : CustomSection {
        #region Private Fields

        /// <summary>
        /// Holds the combo's background from the first loadCashflow call; later calls put it back
        /// before a loan colour may be applied, so a colour from a previously selected loan does
        /// not remain.
        /// </summary>
        private Brush _defaultComboColour;

        #endregion

        #region Properties

        /// <summary>
        /// Parsed into a new Guid on every read of SectionID.
        /// </summary>
        private const string SECTIONID = "02530543-0d01-46e2-ba9d-1c28fa63286d";

        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder = null;
        /// <summary>
        /// A [ThreadStatic] field's initialiser only runs on the first thread, so the getter
        /// creates the builder lazily; each thread then gets its own instance on first use.
        /// </summary>
        private static StringBuilder threadSafeStringBuilder {
            get {
                if (_threadSafeStringBuilder == null) {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        #endregion

        #region Construction/Destruction

        public LTCFSection() {
            this.InitializeComponent();
        }

        #endregion

        #region Statics

        public static Guid SectionID {
            get {
                return new Guid(SECTIONID);
            }
        }

        /// <summary>
        /// Bound one way from the grid data's StartDate during initialisation, and also set
        /// directly by UpdateStartDate.
        /// </summary>
        public DateTime? StartDate {
            get { return (DateTime?)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime?), typeof(LTCFSection), new UIPropertyMetadata(null));

        public DateTime? EndDate {
            get { return (DateTime?)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(LTCFSection), new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to 0 and is set to Helper.MAX_LTCF_YEARS during initialisation.
        /// </summary>
        public int Columns {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(LTCFSection), new UIPropertyMetadata(0));

        #endregion

        #region Overrides/Eventhandlers

        /// <summary>
        /// The order is: link dates, call AfterDeserialize on the data, set Columns and the grid's
        /// DataContext, recalculate the ltcf, build rows, recalculate the ltcf again, then the
        /// data. loadCashflow runs last and fills the combined view for the current selection.
        /// </summary>
        public override void InitialiseSection(IProVal proVal, AppraisalSection section) {
            base.InitialiseSection(proVal, section);

            // When the appraisal hides the long-term cashflow, only the combined-cashflow instance
            // list is filled and no grid is built.
            if ((bool)((proVal as cAppraisalSharedProperies).HideLongTermCashflow)) {
                updateInstancesWithCashflows();
                return;
            }

            // Stored in a static field, so the edit-mode state from the last initialised section
            // is seen by every instance.
            showChildCashflows = Landscape.ProVal.Plugin.Instance.Container.IsEditMode;

            var SchemeAppraisal = proVal as cAppraisalSharedProperies;
            if (SchemeAppraisal == null) SomethingWentWrong();

            var ltcf = SchemeAppraisal.GetLTCFBase();
            ltcf.Appraisal = SchemeAppraisal;

            var data = new cDRABETROLongTermCashflowInfo(ltcf, 400000);
            data.HeaderVisible.SetValue(true);
            data.SeparationLineColor.SetValue(Brushes.DarkGray);
            data.VerticalSeparationLineThickness.SetValue(new Thickness(1));
            data.HorizontalSeparationLineThickness.SetValue(new Thickness(1));

            data.IsTopFrozenLineSeparatorVisible.SetValue(true);
            data.IsBottomFrozenLineSeparatorVisible.SetValue(true);
            data.TopFrozenRows.SetValue(1);
            data.BottomFrozenRows.SetValue(2);

            var questions = section.GetTotalQuestions(AppraisalType.SchemeAppraisal, true, AQSType.All);

            // BindOneWayAndSetValue links the appraisal's LongTermCashflowStart with
            // data.StartDate, and the section's StartDate property is then bound one way from that
            // data value; the end date follows the same pattern below.
            SchemeAppraisal.LongTermCashflowStart.Value.BindOneWayAndSetValue(() => data.StartDate.Value.Value);
            this.SetBinding(StartDateProperty, BindingHelper.CreateBinding("StartDate", data, BindingMode.OneWay));

            SchemeAppraisal.LongTermCashflowEnd.Value.BindOneWayAndSetValue(() => data.EndDate.Value.Value);
            this.SetBinding(EndDateProperty, BindingHelper.CreateBinding("EndDate", data, BindingMode.OneWay));

            data.AfterDeserialize();
            System.Threading.Thread.Sleep(100);

            this.Columns = Helper.MAX_LTCF_YEARS;

            this.cashflow.DataContext = data;

            ltcf.Recalculate();
            // Rows are built from level 0 with no parent, so top-level rows are added to data
            // directly.
            InitialiseSectionQuestions(ProVal, section, null, ltcf, data, 0);
            ltcf.Recalculate();
            data.Recalculate();
            loadCashflow();
        }

        /// <summary>
        /// Gets the child sequences for the appraisal's sequence type and AQS type. Entries with an
        /// empty question ID are subsections and go to the InitialiseSection overload, which adds a
        /// header row and recurses one level deeper; the rest become question rows at this level.
        /// An exception is logged and breaks only in debug builds, and it ends the loop, so later
        /// siblings at this level are skipped while the caller carries on.
        /// </summary>
        private void InitialiseSectionQuestions(
            IProVal proVal,
            AppraisalSection section,
            cDRABETROLongTermCashflowItemInfo parent,
            cLTCFBase ltcf,
            cDRABETROLongTermCashflowInfo data,
            int level) {

            var sequences = section.GetChildSequences(
                ((proVal as IHaveAppraisal).Appraisal as Appraisal).AppraisalTypeForSequences,
                (proVal as IHaveAppraisal).Appraisal.AQSType);

            try {
                foreach (AppraisalQuestionSequence sequence in sequences.Values) {
                    if (sequence.aqsQuestionID == Guid.Empty) {
                        InitialiseSection(proVal, sequence.AppraisalSection, sequence.AppraisalQuestion, parent, ltcf, data, level);
                    }
                    else {
                        InitialiseSectionQuestion(proVal, sequence.AppraisalQuestion, parent, ltcf, data, level);
                    }
                }
            }
            catch (Exception ex) {
                System.Converter.WriteToLog(() => { return ex.ToString(); });
                LandscapeHelper.DebugOnlyBase.Break();
            }
        }

        private void InitialiseSection(
            IProVal proVal,
            AppraisalSection section,
            AppraisalQuestion question,
            cDRABETROLongTermCashflowItemInfo parent,
            cLTCFBase ltcf,
            cDRABETROLongTermCashflowInfo data,
            int level) {

            // Top-level rows are computed against the grid data and nested rows against the
            // parent's Children; the same choice is made again when the item is added.
            var grandParent = (parent == null) ? (ICalculator)data : (ICalculator)parent.Children;
            var item = new cDRABETROLongTermCashflowItemInfo(grandParent, 401000);
            item.HeaderValue.SetValue(section.LocalisedName);
            item.HeaderVisible.SetValue(data.HeaderVisible.GetValue());
            item.IsVisible.SetValue(true);
            item.TotalizeChildren = true;

            if (cLightCashflowInfo.ShowBorders) {
                item.BorderThickness = OneThickness;
            }
            else {
                item.BorderThickness = ZeroThickness;
            }

            // The indent shrinks by 3 per level: level 0 gives 20 and level 2 gives 14. Question
            // rows shrink by 1 per level instead.
            item.InitialDummyWidth.SetValue(20d - (3d * level));
            // Every section row takes its header width from the first left column header.
            item.HeaderWidth.SetValue(data.LeftColumnHeaders[0].Width.GetValue());

            // A section whose name contains "Loan Details" shows only its header: its children are
            // not totalled and its content is hidden.
            if (section.asName.Contains("Loan Details")) {
                item.TotalizeChildren = false;
                item.IsContentVisible.SetValue(false);
            }

            int i = 0;
            // Adds one column per long-term year, offset by the appraisal's year-1 months. It
            // stops once the main column headers run out, so a row never has more cells than the
            // header has columns, and each cell copies the width of its matching header.
            foreach (var ltcfItem in ltcf.GetLongTermYears((proVal as cAppraisalSharedProperies).GetYear1MonthsOffset())) {
                if (data.MainColumnHeaders.Count <= i) break;

                var column = new cDRABETROLongTermCashflowColumnInfo(item, 402000);
                column.Width.SetValue(data.MainColumnHeaders[i].Width.GetValue());
                item.Add(column);
                i++;
            }

            if (parent == null) {
                data.Add(item);
            }
            else {
                parent.Children.Add(item);
            }

            // Child rows are built after this row has been added, one level deeper.
            InitialiseSectionQuestions(proVal, section, item, ltcf, data, level + 1);
        }

        private void InitialiseSectionQuestion(
            IProVal proVal,
            AppraisalQuestion question,
            cDRABETROLongTermCashflowItemInfo parent,
            cLTCFBase ltcf,
            cDRABETROLongTermCashflowInfo data,
            int level) {

            try {
                // The year count is corrected before InternalItems is read; a cashflow with no
                // items gives this question no row.
                ltcf.EnsureCashflowHasCorrectNumberOfYears();

                if (ltcf.InternalItems.Count == 0) return;

                // Loan repayment questions get no row here.
                if (question.aqFqName == "DRABETROLongTermCashflowItem.LoanRepayments") {
                    return;
                }

                var grandParent = (parent == null) ? (ICalculator)data : (ICalculator)parent.Children;
                var item = new cDRABETROLongTermCashflowItemInfo(grandParent, 401000);
                item.HeaderValue.SetValue(question.LocalisedQuestion);
                item.HeaderVisible.SetValue(data.HeaderVisible.GetValue());
                item.IsVisible.SetValue(true);
                item.InitialDummyWidth.SetValue(20d - (1d * level));

                if (question.aqFqName == "DRABETROLongTermCashflowItem.LoanRepayments" && ltcf is cSchemeLTCF) {
                    LoanRepaymentsItem = item;
                }

                //hide depreciation item if the preference is off
                if (question.aqFqName == "DRABETROLongTermCashflowItem.PRA" && !Connection.GetGlobal("Show Depreciation Sections", false, true/*getFalseIfZeroRecords*/)) {
                    // The item was built but is not yet added, so returning here leaves no
                    // depreciation row.
                    return;
                }

                if (parent == null) {
                    data.Add(item);
                }
                else {
                    parent.Children.Add(item);
                }

                int i = 0;
                // For each year item, the proxy for this question is read. Its "Value" property is
                // found by reflection and, if it is a Bindable<decimal>, the cell value is bound
                // one way to it. A null proxy still adds an unbound cell. A proxy without a Value
                // property adds no cell and does not advance i, so the next year's cell takes that
                // header's width.
                foreach (var ltcfItem in ltcf.InternalItems) {
                    if (data.MainColumnHeaders == null || data.MainColumnHeaders.Count <= i) break;

                    var answerLight = (ltcfItem as cLTCFItemBase).GetLightProxy(question);

                    var cell = new cDRABETROLongTermCashflowColumnInfo(item, 402000);

                    if (answerLight != null) {
                        var prop = answerLight.GetType().GetProperty("Value");
                        if (prop == null) {
                            continue;
                        }
                        var propValue = prop.GetValue(answerLight, null);
                        if (propValue is Bindable<decimal>) {
                            (propValue as Bindable<decimal>).BindOneWayAndGetValue(() => cell.Value.Value.Value);
                        }
                    }

                    cell.Width.SetValue(data.MainColumnHeaders[i].Width.GetValue());
                    item.Add(cell);
                    i++;
                }
            }
            catch (Exception ex) {
                System.Converter.WriteToLog(() => { return ex.ToString(); });
                LandscapeHelper.DebugOnlyBase.Break();
            }
        }

        private static bool showChildCashflows = false;

        /// <summary>
        /// Shared Thickness values are used for section row borders, depending on
        /// cLightCashflowInfo.ShowBorders.
        /// </summary>
        private static Thickness OneThickness = new Thickness(1);
        private static Thickness ZeroThickness = new Thickness(0);

        private static List<string> _headers = new List<string>();

        private cDRABETROLongTermCashflowItemInfo LoanRepaymentsItem { get; set; }

        /// <summary>
        /// Reacts only to "ltYearStart". The sender is cast to cSchemeLTCF, and the new date is
        /// passed synchronously through CalculatorBase.Dispatcher so UpdateStartDate runs on that
        /// dispatcher's thread.
        /// </summary>
        private void SchemeLTCF_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ltYearStart") {
                StartDateUpdater ltyschanged = new StartDateUpdater(UpdateStartDate);

                CalculatorBase.Dispatcher.Invoke(ltyschanged, new object[] { (sender as cSchemeLTCF).ltYearStart });

            }
        }

        /// <summary>
        /// Sets both the section's StartDate and the grid data's start date to the same value.
        /// </summary>
        private void UpdateStartDate(DateTime d) {
            StartDate = d;
            ((cashflow.DataContext as cDRABETROLongTermCashflowInfo).StartDate.Value.Value) = d;
        }

        private delegate void LoanRepaymentsRebuilder();

        private delegate void StartDateUpdater(DateTime d);
        private int DRABETROLongTermCashflowItem_LoanRepaymentTotalPropertyID { get; set; }
        /// <summary>
        /// Searches only the direct children of item for one whose __Loan has the same ID as loan,
        /// and returns null when none match.
        /// </summary>
        private cDRABETROLongTermCashflowItemInfo GetLoanItemInfo(cDRABETROLongTermCashflowItemInfo item, cLoan loan) {
            foreach (cDRABETROLongTermCashflowItemInfo c in item.Children) {
                if (c.__Loan != null && c.__Loan.ID.GetValue() == loan.ID.GetValue()) {
                    return c;
                }
            }
            return null;
        }

        public void Refresh() { }

        public override bool ShowMissingQuestions() {
            return false;
        }

        public override bool ShowMissingSections() {
            return false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Calculation is triggered first, then the largest discount period and the largest
        /// handover offset are found across unit types. The two maxima may come from different unit
        /// types.
        /// </summary>
        private void btnCharts_Click(object sender, RoutedEventArgs e) {
            (ProVal as cAppraisalSharedProperies).TriggerLTCFCalculation();

            Converter.WriteToLog(() => { return "btnCharts clicked"; });
            LightChartUC addControl = new LightChartUC(ProVal);
            string header = string.Empty;
            addControl.XTitle = "Years";
            header = "LTCF";
            addControl.SeriesCollection = ProVal.GetLTCFChartCollection();
            // Both start at int.MinValue so the first unit type sets each maximum.
            int totalDiscountPeriod = int.MinValue;
            int totalHandOverOffset = int.MinValue;
            foreach (cUnitType p in ProVal.UnitTypes) {
                if (p.DiscountPeriod.GetValue() > totalDiscountPeriod) totalDiscountPeriod = p.DiscountPeriod.GetValue();
                if (p.HandOverOffset.GetValue() > totalHandOverOffset) totalHandOverOffset = p.HandOverOffset.GetValue();
            }

            //Use a minimum of 35 years
            var longestTermLTCF = Math.Max((byte)(totalDiscountPeriod + totalHandOverOffset), (byte)35);

            // The longest term is the byte-cast sum of both maxima, with a floor of 35. For
            // example, 25 + 5 = 30 gives 35 and ScaleX = MAX_LTCF_YEARS / 35, while 30 + 10 gives
            // 40.
            addControl.chart.ScaleX = Helper.MAX_LTCF_YEARS / (double)(longestTermLTCF);

            // Opens a new tab titled "LTCF Chart - " followed by the scheme name, with a fresh
            // Guid for each click.
            ProVal.NotifyAddTab(new cAddTabEventArgs(string.Format("{0} Chart - {1}", header, ProVal.SchemeName.GetValue()), false, addControl, Guid.NewGuid()));
        }

        #endregion Eventhandlers

        #region Cashflow

        public ObservableCollection<IHasCashflow> InstancesWithCashflows {
            get { return (ObservableCollection<IHasCashflow>)GetValue(InstancesWithCashflowsProperty); }
            set { SetValue(InstancesWithCashflowsProperty, value); }
        }
        public static readonly DependencyProperty InstancesWithCashflowsProperty = DependencyProperty.Register("InstancesWithCashflows", typeof(ObservableCollection<IHasCashflow>), typeof(LTCFSection), new PropertyMetadata(null));

        public IHasCashflow CurrentInstanceWithCashflowSelected {
            get { return (IHasCashflow)GetValue(CurrentInstanceWithCashflowSelectedProperty); }
            set { SetValue(CurrentInstanceWithCashflowSelectedProperty, value); }
        }
        /// <summary>
        /// The change callback forwards to OnCurrentInstanceWithCashflowSelectedChange, which
        /// reloads the combined cashflow.
        /// </summary>
        public static readonly DependencyProperty CurrentInstanceWithCashflowSelectedProperty = DependencyProperty.Register("CurrentInstanceWithCashflowSelected", typeof(IHasCashflow), typeof(LTCFSection), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCurrentInstanceWithCashflowSelectedChanged)));
        private static void OnCurrentInstanceWithCashflowSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as LTCFSection).OnCurrentInstanceWithCashflowSelectedChange();
        }

        public void OnCurrentInstanceWithCashflowSelectedChange() {
            loadCashflow();
        }

        /// <summary>
        /// Returns early unless ProVal is a cAppraisalSharedProperies with ShowCombinedCashflow on.
        /// With no selection it falls back to the appraisal itself. A selected loan colours the
        /// combo background, and the selection's data and its subsidy, acquisition, works, fees and
        /// other-cost key lists are then passed to the Cashflow control.
        /// </summary>
        private void loadCashflow() {
            if (_defaultComboColour == null) {
                _defaultComboColour = PART_CashflowCombo.Background;
            }
            else {
                PART_CashflowCombo.Background = _defaultComboColour;
            }

            var SchemeAppraisal = ProVal as cAppraisalSharedProperies;
            if (SchemeAppraisal == null)
                return;

            if (!SchemeAppraisal.ShowCombinedCashflow)
                return;

            // This local shadows the cashflow grid element; the assignments below go to the
            // separate Cashflow control.
            var cashflow = CurrentInstanceWithCashflowSelected;

            if (cashflow == null) {
                cashflow = SchemeAppraisal;
            }

            if (cashflow == null)
                return;

            if (cashflow is cLoan) {
                PART_CashflowCombo.Background = (Brush)(cashflow as cLoan).Colour;
            }

            this.Cashflow.Data = cashflow.Cashflow;
            this.Cashflow.SubsidyKeys = cashflow.Cashflow.SubsidySources;
            this.Cashflow.AcquisitionKeys = cashflow.Cashflow.AcqItems;
            this.Cashflow.WorksKeys = cashflow.Cashflow.WksItems;
            this.Cashflow.FeesKeys = cashflow.Cashflow.FeesItems;
            this.Cashflow.OtherCostsKeys = cashflow.Cashflow.OtherCostsItems;
        }

        /// <summary>
        /// Replaces the whole collection on every call rather than editing it, then selects the
        /// first instance. If the value changes, the property callback reloads the cashflow; an
        /// empty list gives a null selection.
        /// </summary>
        private void updateInstancesWithCashflows() {
            InstancesWithCashflows = new ObservableCollection<IHasCashflow>();
            foreach (var cashflowInstance in (ProVal as cAppraisalSharedProperies).GetAllCashflowInstances()) {

                InstancesWithCashflows.Add(cashflowInstance);
            }
            CurrentInstanceWithCashflowSelected = InstancesWithCashflows.FirstOrDefault();
        }

        /// <summary>
        /// Acts only for a cBusinessAppraisal with ShowCombinedCashflow on. It subscribes to unit
        /// type and loan collection changes and to each loan's visibility value, and each of these
        /// rebuilds the instance list.
        /// </summary>
        public override void OnProValChange() {
            var ProVal = this.ProVal as cBusinessAppraisal;

            if (ProVal == null)
                return;

            if (!ProVal.ShowCombinedCashflow) { return; }

            ProVal.UnitTypes.CollectionChanged += UnitTypes_CollectionChanged;
            ProVal.Loans.CollectionChanged += Loans_CollectionChanged;

            foreach (cLoan loan in ProVal.Loans) {
                loan.IsVisible.Value.PropertyChanged += Loan_PropertyChanged;
            }
            updateInstancesWithCashflows();
        }

        private void Loan_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            updateInstancesWithCashflows();
        }

        /// <summary>
        /// Only added loans are hooked. A change with no new items, such as a removal, returns
        /// without rebuilding the list.
        /// </summary>
        private void Loans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems == null)
                return;

            foreach (cLoan loan in e.NewItems) {
                loan.IsVisible.Value.PropertyChanged += Loan_PropertyChanged;
            }
            updateInstancesWithCashflows();
        }

        private void UnitTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            updateInstancesWithCashflows();
        }
        #endregion Cashflow

        #region Dump to CSV

        /// <summary>
        /// Refactored out from DumpContents to again help with it not being display code.
        /// </summary>
        private string dumpOldCashflow() {
            // Writes three blocks: the scheme LTCF, one block per loan LTCF, and one block per
            // unit type with SafeUnits above 0. Each is dumped from 1 to the scheme's discount
            // period, cast to a byte, and the loan loop casts the ltcf to cSchemeLTCF.
            var csv = new StringBuilder();
            var ltcf = (ProVal as cAppraisalSharedProperies).GetLTCFBase();
            var discountPeriod = (byte)ltcf.DiscountPeriod.GetValue();

            csv.AppendLine("Scheme LTCF");
            csv.AppendLine(ltcf.Dump(1, (byte)discountPeriod));
            csv.AppendLine("");

            csv.AppendLine("Loan LTCFs");
            foreach (var loanLtcf in (ltcf as cSchemeLTCF).Loans) {
                csv.AppendLine(string.Format("LTCF for loan: {0}", loanLtcf.Loan.Name.GetValue()));
                csv.AppendLine(loanLtcf.Dump(1, (byte)discountPeriod));
            }
            csv.AppendLine("");

            csv.AppendLine("Unit LTCFs");
            foreach (var unitType in ProVal.UnitTypes.Where(unit => unit.SafeUnits > 0)) {
                csv.AppendLine(string.Format("LTCF for unit {0}: {1}", unitType.ColumnName.GetValue(), unitType.DwellingDescription.GetValue()));
                csv.AppendLine((unitType.LTCF as cUnitLTCF).Dump(1, (byte)discountPeriod));
            }

            return csv.ToString();
        }

        /// <summary>
        /// for new style cashflow
        /// </summary>
        private string dumpSingleCashflow() {
            // Returns null when nothing is selected or the selection has no cashflow.
            CombinedCashflow cf = CurrentInstanceWithCashflowSelected?.Cashflow;
            if (cf == null) {
                return null;
            }
            return cf.ToCsv();
        }

        /// <summary>
        /// With no selected instance the old per-LTCF dump is used; otherwise only the selected
        /// combined cashflow is exported.
        /// </summary>
        protected override string DumpContents() {
            if (CurrentInstanceWithCashflowSelected == null) {
                return dumpOldCashflow();
            }
            return dumpSingleCashflow();
        }
        #endregion Dump to CSV

        public override void Dispose() {
            base.Dispose();
        }
    }
}
