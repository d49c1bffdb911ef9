using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Interfaces;
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    /// <summary>
    /// The combined (development and long term) cashflow of a unit type, a loan, an appraisal or a consolidation:
    /// its financial years, each made of four quarters of three months. The cost and subsidy lines of the months
    /// follow the lines of <see cref="SubsidySources"/>, <see cref="AcqItems"/>, <see cref="WksItems"/>,
    /// <see cref="FeesItems"/> and <see cref="OtherCostsItems"/>, position by position.
    /// </summary>
    public class CombinedCashflow : MTObservableCollection<CashflowYear>, ILTCFInfo
    {
        public class SettingsCollection<T> : MTObservableCollection<CombinedCashflowItemSettings<T>>
        {
        }

        readonly ICashflowCellChanged _cellChanged;
        readonly ILogImbalanceError _imbalanceLog;
        int _financialYearStartMonth;

        /// <summary>
        /// Without cellChanged, edits go unreported; without imbalanceLog, CheckIsBalanced reports
        /// nothing.
        /// </summary>
        public CombinedCashflow(int financialYearStartMonth, bool isEditable = false, ICashflowCellChanged cellChanged = null, ILogImbalanceError imbalanceLog = null)
        {
            _financialYearStartMonth = financialYearStartMonth;
            IsEditable = isEditable;
            _cellChanged = cellChanged;
            _imbalanceLog = imbalanceLog;
        }

        /// <summary>Whether values typed into its manually spread lines go back to their costs and subsidies.</summary>
        public bool IsEditable { get; }

        /// <summary>Whether a repayment year ends the interest only loans that repay annually (they then repay in full).</summary>
        public static bool InterestOnlyLoanHasRepaymentYear { get; set; }

        public string Title { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FirstHandover { get; set; }
        public bool DevelopmentCostsOccurAtStartOfMonth { get; set; }
        public bool Is100PercentSales { get; set; }
        public bool AllowCrossSubsidy { get; set; }
        /// <summary>The units of a unit type whose one unit this cashflow holds (0 for the cashflows of loans and appraisals).</summary>
        public int TotalUnits { get; set; }
        /// <summary>The balances to forecast of a unit type's cashflow (one unit's) are multiplied by this (its units).</summary>
        public int TotalsMultiplier { get; set; } = 1;
        public Dictionary<Guid, decimal> Totals { get; } = new Dictionary<Guid, decimal>();
        /// <summary>Years this cashflow starts after the earliest of a consolidation.</summary>
        public int ExtraConsolidationYears { get; set; }
        /// <summary>Lines of different appraisals are matched by name when combined (consolidations).</summary>
        public bool FindCostAndSubsidyLinesByName { get; set; }
        /// <summary>The total that is still to be spread over the cashflow (null until computed).</summary>
        public decimal? Unbalanced { get; private set; }

        public SettingsCollection<string> SubsidySources { get; } = new SettingsCollection<string>();
        public SettingsCollection<string> AcqItems { get; } = new SettingsCollection<string>();
        public SettingsCollection<string> WksItems { get; } = new SettingsCollection<string>();
        public SettingsCollection<string> FeesItems { get; } = new SettingsCollection<string>();
        public SettingsCollection<string> OtherCostsItems { get; } = new SettingsCollection<string>();
        public SettingsCollection<decimal> BalanceToForecastSubsidySources { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> BalanceToForecastAcqItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> BalanceToForecastWksItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> BalanceToForecastFeesItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> BalanceToForecastOtherCostsItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> TotalsSubsidySources { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> TotalsAcqItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> TotalsWksItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> TotalsFeesItems { get; } = new SettingsCollection<decimal>();
        public SettingsCollection<decimal> TotalsOtherCostsItems { get; } = new SettingsCollection<decimal>();

        public int FinancialYearStartMonth
        {
            get { return _financialYearStartMonth; }
            set
            {
                if (_financialYearStartMonth != value)
                {
                    _financialYearStartMonth = value;
                    UpdateStartDate(StartDate);
                }
            }
        }

        /// <summary>The months of the cashflow in date order, from the first month of its first year.</summary>
        public IEnumerable<CashflowMonth> Months => this.SelectMany(year => year.Children).SelectMany(quarter => ((CashflowItemGroup)quarter).Children).Cast<CashflowMonth>();

        /// <summary>The position of the month of <see cref="StartDate"/> among the <see cref="Months"/>.</summary>
        public int OffsetMonths => Count == 0 ? 0 : (StartDate.Year - this[0].Date.Year) * 12 + StartDate.Month - this[0].Date.Month;

        public CashflowMonth GetMonth(int index)
        {
            // A negative index, or one past the last month, gives null.
            return index < 0 ? null : Months.ElementAtOrDefault(index);
        }

        internal void OnCellChanged(IManualSpreadingItem item)
        {
            // Cell changes are dropped while the cashflow fills itself, when it is not editable,
            // or when no listener was given.
            if (IsEditable && !_updating)
            {
                _cellChanged?.CellChanged(item);
            }
        }

        bool _updating;

        /// <summary>Tells those bound to the cashflow that its values changed.</summary>
        public void SetSomethingChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, CashflowYear item)
        {
            base.InsertItem(index, item);
            // Every insert renumbers the years and relinks the months.
            LinkMonths();
        }

        /// <summary>Numbers the years from 1 and links each month to the one before.</summary>
        void LinkMonths()
        {
            for (int i = 0; i < Count; i++)
            {
                // Years are bytes, so numbering holds for up to 255 years.
                this[i].Year = (byte)(i + 1);
            }
            CashflowItem previous = null;
            foreach (var month in Months)
            {
                // The first month has no Previous.
                month.Previous = previous;
                previous = month;
            }
        }

        /// <summary>
        /// Starts the cashflow at the financial year holding <paramref name="startDate"/>: each year is dated a year after
        /// the one before, its quarters and months follow.
        /// </summary>
        public void UpdateStartDate(DateTime startDate)
        {
            StartDate = startDate;
            // With the year starting in April, a start in February 2021 gives April 2020 and one
            // in May 2021 gives April 2021. A FinancialYearStartMonth outside 1 to 12 throws.
            var first = new DateTime(startDate.Month >= FinancialYearStartMonth ? startDate.Year : startDate.Year - 1, FinancialYearStartMonth, 1);
            for (int i = 0; i < Count; i++)
            {
                this[i].Date = first.AddYears(i);
            }
            SetSomethingChanged();
        }

        #region Filling the months
        /// <summary>The offset into a stream (whose index 0 is the month of the start date) of the first month of each year.</summary>
        int YearOffset(int year) => year * 12 - OffsetMonths;

        public void SetReceipts(SalesStreams streams, int handoverMonthIndex)
        {
            for (int i = 0; i < Count; i++)
            {
                // The receipt streams count from the handover month, so its index is taken off the
                // offset.
                this[i].SetReceipts(streams, YearOffset(i) - handoverMonthIndex);
            }
        }

        public void SetRent(decimal[] rentStream, bool isCommercial)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetRent(rentStream, isCommercial, YearOffset(i));
            }
        }

        public void SetAllowances(AllowanceStreams streams)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetAllowances(streams, YearOffset(i));
            }
        }

        /// <summary>
        /// Fills the cost and subsidy lines of the months: a manually spread stream holds a value for each month of the
        /// cashflow, the others start at the month of the start date.
        /// </summary>
        public void SetCostsAndSubsidy(CostSubsidyStreams streams)
        {
            _updating = true;
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    // Manually spread streams are read from the year's first month counted from
                    // the cashflow's first month (i × 12), not from the start date.
                    this[i].SetCostsAndSubsidy(streams, YearOffset(i), i * 12);
                }
            }
            finally
            {
                // The mute is lifted even if a stream throws.
                _updating = false;
            }
        }

        /// <summary>
        /// Gives each month the loan, and the months left on its term: the term runs from the month at
        /// <paramref name="loanStartMonth"/>; no term leaves the loan closed (null).
        /// </summary>
        public void SetLoanInfo(LoanInfo loanInfo, int loanStartMonth, int monthsTerm)
        {
            int index = 0;
            foreach (var month in Months)
            {
                month.LoanInfo = loanInfo;
                // Months are counted from the first month of the cashflow. A term of 24 from month
                // 3 gives 24 up to month 3, 23 at month 4 and 0 from month 27 on; a term of 0 or
                // less gives null to every month.
                month.LoanMonthsRemaining = monthsTerm <= 0 ? (int?)null : Math.Max(0, monthsTerm - Math.Max(0, index - loanStartMonth));
                index++;
            }
        }
        #endregion

        #region Calculation
        /// <summary>
        /// Runs the months in date order: each opens with the closing balances of the month before, takes its totals,
        /// interest and loan repayment; then the quarters and years total their months.
        /// </summary>
        public void Recalculate()
        {
            decimal developmentBalance = 0, longTermBalance = 0, cumulativeCashflow = 0, cumulativePostDevCF = 0;
            foreach (var month in Months)
            {
                // Each month opens with the closings of the month before, so the months must run
                // in date order; the first month opens at 0.
                month.OpeningDevelopmentBalance = developmentBalance;
                month.OpeningLongTermBalance = longTermBalance;
                month.OpeningCumulativeCashflow = cumulativeCashflow;
                month.OpeningCumulativePostDevCF = cumulativePostDevCF;
                // This is set before the totals, since it decides whether OtherReceipts are
                // Adjustments or LongTermReceipts. With FirstHandover left at its default, no
                // month is a development month.
                month.IsDevelopment = month.Date < FirstHandover;
                month.CalculateMinimumSalesRepayment();
                month.CalculateMidMonthTotals();
                // Interest sits between the mid-month and end-of-month totals; the closing
                // balances below are read only after the end-of-month step.
                month.CalculateInterest();
                month.CalculateEndOfMonthTotals(FirstHandover);

                developmentBalance = month.ClosingDevelopmentBalance;
                longTermBalance = month.ClosingLongTermBalance;
                // The cumulative figures include this month; the opening ones exclude it.
                cumulativeCashflow += month.CashflowBeforeInterest;
                cumulativePostDevCF += month.CapitalRevenueXSubsidyLoan;
                month.CumulativeCashflow = cumulativeCashflow;
                month.CumulativePostDevCF = cumulativePostDevCF;
            }
            // Years are totalled only after every month is done.
            foreach (var year in this)
            {
                year.CalculateTotals();
            }
            SetSomethingChanged();
        }

        /// <summary>
        /// Makes each month the total of the same month of <paramref name="cashflows"/> (a unit type's times its
        /// <see cref="TotalUnits"/>; each moved on by its
        /// <see cref="ExtraConsolidationYears"/> where <paramref name="alignByConsolidationYears"/>), line by line
        /// (matched by ID, or by name with <see cref="FindCostAndSubsidyLinesByName"/>); then recalculates its
        /// interest and balances where <paramref name="recalculate"/>, else totals the quarters and years.
        /// </summary>
        public void Combine(IEnumerable<CombinedCashflow> cashflows, bool recalculate = true, bool alignByConsolidationYears = false)
        {
            // Null sources and this cashflow itself are left out, so its own months never feed
            // their own totals. Each source's months are listed once.
            var sources = cashflows.Where(cashflow => cashflow != null && cashflow != this).ToList();
            var months = Months.ToList();
            var sourceMonths = sources.Select(cashflow => cashflow.Months.ToList()).ToList();
            // Cell changes are muted while filling, so the combined values are not reported as
            // typed-in cells; the finally block unmutes even after an exception.
            _updating = true;
            try
            {
                for (int m = 0; m < months.Count; m++)
                {
                    var parts = new List<(CashflowMonth month, CombinedCashflow source)>();
                    for (int s = 0; s < sources.Count; s++)
                    {
                        // A source with ExtraConsolidationYears of 2 starts at month 24 here.
                        // Months before its start or after its end take nothing from it.
                        int index = m - (alignByConsolidationYears ? sources[s].ExtraConsolidationYears * 12 : 0);
                        if (index >= 0 && index < sourceMonths[s].Count)
                        {
                            parts.Add((sourceMonths[s][index], sources[s]));
                        }
                    }
                    // A month with no parts still runs, and gets a Value, InflatedValue,
                    // SalesProportion and line totals of 0.
                    CombineMonth(months[m], parts);
                }
            }
            finally
            {
                _updating = false;
            }
            if (recalculate)
            {
                Recalculate();
            }
            else
            {
                foreach (var year in this)
                {
                    year.CalculateTotals();
                }
                SetSomethingChanged();
            }
        }

        /// <summary>The units a cashflow stands for: a unit type's cashflow holds the values of one of its units.</summary>
        decimal Units => TotalUnits > 0 ? TotalUnits : 1;

        void CombineMonth(CashflowMonth month, List<(CashflowMonth month, CombinedCashflow source)> parts)
        {
            // Each part counts once for every unit its source stands for.
            month.SumFrom(parts.Select(part => (CashflowItem)part.month).ToList(), false, parts.Select(part => part.source.Units).ToList());
            month.Value = parts.Sum(part => part.month.Value * part.source.Units);
            month.InflatedValue = parts.Sum(part => part.month.InflatedValue * part.source.Units);
            decimal units = parts.Sum(part => part.source.Units);
            // This is a weighted average, not a sum. 10 units at 0.5 and 30 at 0.1 give (5 + 3) /
            // 40 = 0.2; no units gives 0.
            month.SalesProportion = units == 0 ? 0 : parts.Sum(part => part.month.SalesProportion * part.source.Units) / units;
            CombineLines(month.SubsidyValues, SubsidySources, parts, item => item.SubsidyValues, cashflow => cashflow.SubsidySources);
            CombineLines(month.AcquisitionValues, AcqItems, parts, item => item.AcquisitionValues, cashflow => cashflow.AcqItems);
            CombineLines(month.WorksValues, WksItems, parts, item => item.WorksValues, cashflow => cashflow.WksItems);
            CombineLines(month.FeesValues, FeesItems, parts, item => item.FeesValues, cashflow => cashflow.FeesItems);
            CombineLines(month.OtherCostsValues, OtherCostsItems, parts, item => item.OtherCostsValues, cashflow => cashflow.OtherCostsItems);
        }

        void CombineLines(MTObservableCollection<CombinedCashflowItemSettings<decimal>> values, SettingsCollection<string> lines, List<(CashflowMonth month, CombinedCashflow source)> parts,
            Func<CashflowItem, MTObservableCollection<CombinedCashflowItemSettings<decimal>>> partValues, Func<CombinedCashflow, SettingsCollection<string>> sourceLines)
        {
            // This grows the month's values to one per line, each new one at 0 with the line's
            // item and editability.
            while (values.Count < lines.Count)
            {
                values.AddNew(this, lines[values.Count].Item, 0m, lines[values.Count].IsEditable);
            }
            for (int i = 0; i < lines.Count; i++)
            {
                decimal total = 0;
                foreach (var (part, source) in parts)
                {
                    // The source's line is found by ID, or by name with
                    // FindCostAndSubsidyLinesByName. Its position there picks the value in the
                    // source month, and a source without the line adds nothing.
                    var sourceLine = sourceLines(source).FirstOrDefault(line => FindCostAndSubsidyLinesByName ? line.Value == lines[i].Value : line.ID == lines[i].ID);
                    int index = sourceLine == null ? -1 : sourceLines(source).IndexOf(sourceLine);
                    var lineValues = partValues(part);
                    if (index >= 0 && index < lineValues.Count)
                    {
                        total += lineValues[index].Value * source.Units;
                    }
                }
                // The value is overwritten rather than added to, so combining again does not
                // double it.
                values[i].Value = total;
            }
        }

        /// <summary>
        /// The balance to forecast of each line: its total less what the months hold of it (costs are negative in the
        /// months, subsidy positive), times <see cref="TotalsMultiplier"/> (the units of a unit type's cashflow, which holds
        /// the values of one unit); <see cref="Unbalanced"/> is their sum.
        /// </summary>
        public void ComputeBalanceToForecast()
        {
            var months = Months.ToList();
            decimal unbalanced = 0;
            unbalanced += ComputeBalance(SubsidySources, TotalsSubsidySources, BalanceToForecastSubsidySources, months, month => month.SubsidyValues, -1);
            unbalanced += ComputeBalance(AcqItems, TotalsAcqItems, BalanceToForecastAcqItems, months, month => month.AcquisitionValues, 1);
            unbalanced += ComputeBalance(WksItems, TotalsWksItems, BalanceToForecastWksItems, months, month => month.WorksValues, 1);
            unbalanced += ComputeBalance(FeesItems, TotalsFeesItems, BalanceToForecastFeesItems, months, month => month.FeesValues, 1);
            unbalanced += ComputeBalance(OtherCostsItems, TotalsOtherCostsItems, BalanceToForecastOtherCostsItems, months, month => month.OtherCostsValues, 1);
            Unbalanced = unbalanced;
        }

        decimal ComputeBalance(SettingsCollection<string> lines, SettingsCollection<decimal> totals, SettingsCollection<decimal> balances, List<CashflowMonth> months,
            Func<CashflowItem, MTObservableCollection<CombinedCashflowItemSettings<decimal>>> values, int sign)
        {
            decimal sum = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                var total = totals.FirstOrDefault(t => t.ID == lines[i].ID);
                var balance = balances.FirstOrDefault(b => b.ID == lines[i].ID);
                // A line lacking a total or a balance entry is skipped and keeps its old balance.
                if (total == null || balance == null)
                {
                    continue;
                }
                // Values are taken by position, so month value i belongs to line i; a month with
                // fewer values adds 0.
                decimal spread = months.Sum(month => i < values(month).Count ? values(month)[i].Value : 0);
                // Costs are negative in the months and subsidy positive, hence sign +1 and −1. A
                // cost total of 1000 with −600 spread leaves 400, and a subsidy of 500 with 200
                // spread leaves 300; times a multiplier of 10 these become 4000 and 3000.
                balance.Value = (total.Value + sign * spread) * TotalsMultiplier;
                sum += balance.Value;
            }
            return sum;
        }

        /// <summary>Reports each line whose total is not spread in full (to the log given at construction).</summary>
        public void CheckIsBalanced()
        {
            ComputeBalanceToForecast();
            // Without a log the balances are still computed and Unbalanced is set.
            if (_imbalanceLog == null)
            {
                return;
            }
            // Earlier errors are cleared first, so only the current imbalances remain.
            _imbalanceLog.RemoveImbalanceErrors();
            var source = new WarningSource { SourceName = Title };
            foreach (var pair in new[] { (SubsidySources, BalanceToForecastSubsidySources), (AcqItems, BalanceToForecastAcqItems), (WksItems, BalanceToForecastWksItems), (FeesItems, BalanceToForecastFeesItems), (OtherCostsItems, BalanceToForecastOtherCostsItems) })
            {
                // Balances under 1 either way go unreported.
                foreach (var balance in pair.Item2.Where(b => Math.Abs(b.Value) >= 1))
                {
                    var line = pair.Item1.FirstOrDefault(l => l.ID == balance.ID);
                    // A balance whose line is not found is reported under the cashflow's title.
                    _imbalanceLog.AddImbalanceError(balance.ID, line?.Value ?? Title, balance.Value, source);
                }
            }
        }

        /// <summary>The first month whose net rent exceeds its long term interest.</summary>
        public DateTime? CalculateRevenueFirstExceedsCosts()
        {
            // The result is both stored and returned; it is null when no month qualifies.
            RevenueFirstExceedsCosts = Months.FirstOrDefault(month => month.NetRent > 0 && month.NetRent > -month.LongTermInterest)?.Date;
            return RevenueFirstExceedsCosts;
        }
        #endregion

        #region Present values
        /// <summary>The present value at <paramref name="present"/> of an amount of <paramref name="month"/>.</summary>
        decimal Discount(decimal amount, DateTime date, DateTime present, decimal rate, bool tenantPaysAtEndOfMonth)
        {
            // Rent paid at the end of a month is discounted from the next month's date.
            var flows = new SortedDictionary<DateTime, decimal> { [tenantPaysAtEndOfMonth ? date.AddMonths(1) : date] = amount };
            return FinancialCalculations.Cashflow.FastNPV(rate, present, null, flows);
        }

        IEnumerable<CashflowMonth> MonthsFrom(DateTime present, int years)
        {
            // The window starts on the first of the present's month and ends before the same month
            // the given years later. 15 June 2021 and 2 years give June 2021 to May 2023.
            var start = new DateTime(present.Year, present.Month, 1);
            return Months.Where(month => month.Date >= start && month.Date < start.AddYears(years));
        }

        /// <summary>
        /// Net present value of the net rent and receipts (less the initial sales unless <paramref name="includeInitialSales"/>)
        /// over <paramref name="years"/> from <paramref name="present"/>, with <paramref name="assetValue"/> at their end.
        /// </summary>
        public decimal GetNpv(decimal rate, DateTime present, int years, decimal assetValue, bool tenantPaysAtEndOfMonth, bool includeInitialSales = true)
        {
            decimal npv = MonthsFrom(present, years).Sum(month => GetPresentValueForMonth(month, present, tenantPaysAtEndOfMonth, rate, includeInitialSales));
            // The asset value is discounted from the exact day the given years after present.
            return npv + Discount(assetValue, present.AddYears(years), present, rate, false);
        }

        public decimal GetPresentValueForMonth(CashflowMonth month, DateTime present, bool tenantPaysAtEndOfMonth, decimal rate, bool includeInitialSales)
        {
            if (month == null)
            {
                return 0;
            }
            decimal receipts = month.GetReceipts() - (includeInitialSales ? 0 : month.InitialSale);
            return Discount(month.NetRent, month.Date, present, rate, tenantPaysAtEndOfMonth) + Discount(receipts, month.Date, present, rate, false);
        }

        public decimal GetNpvOfNetRentOnly(decimal rate, DateTime present, int years, bool tenantPaysAtEndOfMonth)
        {
            return MonthsFrom(present, years).Sum(month => Discount(month.NetRent, month.Date, present, rate, tenantPaysAtEndOfMonth));
        }

        public decimal GetNpvOfReceiptsIncludingInitialSales(decimal rate, DateTime present, int years)
        {
            return MonthsFrom(present, years).Sum(month => Discount(month.GetReceipts(), month.Date, present, rate, false));
        }

        public decimal GetNpvOfStaircasing(decimal rate, DateTime present, int years)
        {
            return MonthsFrom(present, years).Sum(month => Discount(month.Staircasing, month.Date, present, rate, false));
        }

        /// <summary>The development costs and subsidy of the months, valued at the month at <paramref name="monthIndex"/> from the start date.</summary>
        public decimal GetNpvOfDevelopmentExcludingSales(decimal rate, int monthIndex)
        {
            // monthIndex counts from the start date; past the last month, the start date is used.
            var at = GetMonth(OffsetMonths + monthIndex)?.Date ?? StartDate;
            return Months.Sum(month => Discount(month.DevelopmentCostsAndSubsidy, month.Date, at, rate, false));
        }

        public byte? GetLoanRepaymentYear(int monthsOffset)
        {
            return CalculateLoanRepaymentYear(out DateTime? _, monthsOffset);
        }
        #endregion

        #region Long term cashflow (ILTCFInfo)
        public int? CumulativeSurplusYear { get; set; }
        public decimal CumulativeSurplus { get; set; }
        public decimal? IRR { get; set; }
        public int? TargetInterestCoverFirstMetYear { get; set; }
        public DateTime? RevenueFirstExceedsCosts { get; set; }
        public decimal TotalInterest { get; set; }
        public decimal? CapitalGrowthRate { get; set; }
        public int? LoanRepaymentMonth { get; set; }
        public DateTime ltYearStart { get; set; }
        public LoanRepaymentMethods LoanRepaymentMethod { get; set; }

        public decimal OpeningLoan
        {
            get { return this.FirstOrDefault()?.GetOpeningLoan() ?? 0; }
            set { GetMonth(0)?.SetOpeningLoan(value); }
        }

        /// <summary>
        /// Both are recomputed from offset 0 on every read.
        /// </summary>
        public byte PeakLoanYear { get { CalculatePeakLoan(out int year, 0); return (byte)year; } }
        public decimal PeakLoan => CalculatePeakLoan(out int _, 0);
        public ILTCFItem LastYear => this.LastOrDefault();
        public int InternalItemsCount => Count;

        /// <summary>
        /// The years of the long term cashflow: twelve months each, from the month at <paramref name="monthsOffset"/>.
        /// </summary>
        public IEnumerable<ILTCFItem> GetLongTermYears(int monthsOffset)
        {
            // A negative offset counts as 0, and the last year may be short: 30 months give years
            // of 12, 12 and 6. Each call summarises the months anew.
            var months = Months.Skip(Math.Max(0, monthsOffset)).ToList();
            for (int year = 0; year * 12 < months.Count; year++)
            {
                var summary = new CashflowSummaryYear();
                summary.Summarise(months.Skip(year * 12).Take(12).ToList<CashflowItem>(), (byte)(year + 1));
                yield return summary;
            }
        }

        public ILTCFItem GetYear1(int monthsOffset) => GetLongTermYears(monthsOffset).FirstOrDefault();

        public ILTCFItem GetLongTermYear(byte year, int monthsOffset) => GetLongTermYears(monthsOffset).ElementAtOrDefault(year - 1);

        /// <summary>The internal rate of return of the capital and revenue of the months from the start date.</summary>
        public void CalculateIRR()
        {
            var flows = new SortedDictionary<DateTime, decimal>();
            // Months before the start date are left out; no months gives a null IRR.
            foreach (var month in Months.Skip(OffsetMonths))
            {
                flows[month.Date] = month.Capital + month.Revenue;
            }
            IRR = flows.Count == 0 ? null : FinancialCalculations.Cashflow.IRR(flows.Keys.First(), null, flows);
        }

        /// <summary>The PRA of each year: its net rent less its loan interest.</summary>
        public void CalculatePRA()
        {
            foreach (var year in this)
            {
                year.SetPRA(year.NetRent + year.LoanInterest);
            }
        }

        public decimal CalculatePeakLoan(out int peakLoanYear, int monthsOffset)
        {
            decimal peakLoan = 0;
            peakLoanYear = 1;
            foreach (var year in GetLongTermYears(monthsOffset))
            {
                year.CalculateMaximumLoan();
                // The test is strictly greater, so the earliest of equal peaks wins; with no loan
                // above 0 the peak is 0 in year 1.
                if (year.GetMaximumLoan() > peakLoan)
                {
                    peakLoan = year.GetMaximumLoan();
                    peakLoanYear = year.GetYear();
                }
            }
            return peakLoan;
        }

        public byte? CalculateLoanRepaymentYear(out DateTime? repaidDate, int monthsOffset)
        {
            repaidDate = null;
            byte? repaymentYear = null;
            // This walks back from the last year: the repayment year starts the final run of years
            // closing under 0.5. Closing loans of 5000, 0.2, 900, 0.1, 0 give year 4; a last year
            // still at 0.5 or more gives null.
            foreach (var year in GetLongTermYears(monthsOffset).Reverse())
            {
                if (year.GetClosingLoan() >= 0.5m)
                {
                    return repaymentYear;
                }
                repaidDate = year.GetCashflowYear();
                repaymentYear = year.GetYear();
            }
            return repaymentYear;
        }

        public void CalculateCumulativeBreakevenYears(out byte? first, out byte? last, int monthsOffset)
        {
            bool wasBreakingEven = false;
            first = null;
            last = null;
            foreach (var year in GetLongTermYears(monthsOffset))
            {
                // Only years that start breaking even count: with F, T, T, F, T the first is year
                // 2 and the last is year 5.
                if (!wasBreakingEven && year.GetHasBrokeEven())
                {
                    last = year.GetYear();
                    if (first == null)
                    {
                        first = last;
                    }
                }
                wasBreakingEven = year.GetHasBrokeEven();
            }
        }
        #endregion

        #region Output
        public void Serialize(DRABETRO_XmlWriter writer)
        {
            writer.WriteStartElement("CombinedCashflow");
            writer.WriteAttribute("Title", Title);
            // The "s" format does not depend on culture.
            writer.WriteAttribute("StartDate", StartDate.ToString("s"));
            writer.WriteAttribute("FinancialYearStartMonth", FinancialYearStartMonth);
            writer.WriteStartElement("Years");
            foreach (var year in this)
            {
                year.Serialize(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>The years as comma separated lines: a line of titles, then a line for each value.</summary>
        public string ToCsv()
        {
            var csv = new StringBuilder();
            csv.AppendLine(Title + "," + string.Join(",", this.Select(year => year.LongTitle)));
            // There is one line per decimal property of CashflowItem, leaving out indexers.
            foreach (var property in typeof(CashflowItem).GetProperties().Where(p => p.PropertyType == typeof(decimal) && p.GetIndexParameters().Length == 0))
            {
                csv.AppendLine(property.Name + "," + string.Join(",", this.Select(year => property.GetValue(year))));
            }
            return csv.ToString();
        }
        #endregion

        public override void Dispose()
        {
            // The line collections are disposed before the base collection.
            foreach (var collection in new IDisposable[] { SubsidySources, AcqItems, WksItems, FeesItems, OtherCostsItems,
                BalanceToForecastSubsidySources, BalanceToForecastAcqItems, BalanceToForecastWksItems, BalanceToForecastFeesItems, BalanceToForecastOtherCostsItems,
                TotalsSubsidySources, TotalsAcqItems, TotalsWksItems, TotalsFeesItems, TotalsOtherCostsItems })
            {
                collection.Dispose();
            }
            base.Dispose();
        }
    }
}
