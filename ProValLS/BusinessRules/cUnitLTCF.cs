using Interfaces;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProValLS.BusinessRules;

namespace ProValLS.BusinessRules {
    using static Microsoft.VisualBasic.Financial;
    using static FinancialCalculations.Cashflow;
    using static LandscapeHelper.DebugOnlyBase;
    using static DRABETRO.BL.Core.HelperFuncs;

    /// <summary>
    ///  Long Term Cashflow for a Unit
    /// </summary>
    [Attributes.DefaultGenericType(typeof(cLTCFItemUnit))]
    public class cUnitLTCF : cLTCFBase {
#pragma warning disable S2178 // Short-circuit logic should be used in boolean contexts

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="cUnitLTCF"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="propID">The prop identifier.</param>
        public cUnitLTCF(ICalculator parent, int propID)
            : this(parent, (PropertyInfo)null, propID) {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="cUnitLTCF"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="parentProperty">The parent property.</param>
        /// <param name="propID">The prop identifier.</param>
        public cUnitLTCF(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) {
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Prepares the initialisation.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected override void PrepareInitialisation(ICalculator parent) {
            // the highest calculator parent (ICalculator) for this class is cUnitType, which has the needed functions avaiable
            if (parent is cUnitType parentClass) {
                // Only this path sets Unit. Under a cLoanLTCF, Unit stays null and only Appraisal
                // is set, so members that read Unit cannot run there.
                Unit = parentClass;
                Appraisal = Unit.Appraisal;
                // the highest calculator parent (ICalculator) for this class is cLoanLTCF (i.e. if its childreen in a list or dictionary),
                // cLoanLTCF in turn has a calculator parent (ICalculator) of cUnitType, which has the needed functions avaiable
            } else if (parent.ParentElement is cLoanLTCF cLoanLTCF) {
                Appraisal = cLoanLTCF.Appraisal;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the npv of cashflow.
        /// </summary>
        /// <value>The npv of cashflow.</value>
        public decimal NPVofCashflow {
            get {
                try {
                    // Keyed by cashflow date. A duplicate date or a null date throws, and any
                    // failure yields 0.
                    var incomes = new SortedDictionary<DateTime, decimal>();
                    foreach (ILTCFItemClassic cost in InternalItems) {
                        incomes.Add(cost.GetCashflowYear().Value, cost.GetCashflow());
                    }
                    // A null discount rate counts as 0.
                    var rate = Unit.UnitNPVDiscountRate.GetValue() ?? 0;
                    var o = ltYearStart;
                    var e = default(DateTime?);
                    return FastNPV(rate, o, e, incomes);
                } catch (Exception ex) {
                    Break(ex);
                    return default(decimal);
                }
            }
        }

        /// <summary>
        /// Calculates the target interest cover first met year.
        /// </summary>
        /// <value>The target interest cover first met year.</value>
        public override int? TargetInterestCoverFirstMetYear {
            get {
                if (Unit.TargetInterestCover.GetValue().HasValue) {
                    // Starts at the unit's minimum interest cover year, raised to 1 if lower.
                    // Returns the first year whose net rent exceeds target × interest, e.g. target
                    // 1.1 and interest 10,000 needs net rent above 11,000. Null when no target is
                    // set or it is never met.
                    for (byte year = (byte)Unit.MinInterestCoverYear.GetValue(); year < Helper.MAX_LTCF_YEARS; year++) {
                        if (year < 1) {
                            year = 1;
                        }
                        // Items are indexed by year number.
                        ILTCFItemClassic item = InternalItems[year];
                        if (item is not null) {
                            if (item.GetNetRent() > Unit.TargetInterestCover.GetValue().Value * item.GetLongTermInterest()) {
                                return item.GetYear();
                            }
                        }
                    }
                }

                return default;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The unit
        /// </summary>
        public cUnitType Unit;
        /// <summary>
        /// Offset from sale date where negative values refer to previous years
        /// e.g. for a property to be bought for construction beginning in early July, this would be -5 to match up cashflows with the
        /// elsewhere LTCF years.
        ///</summary>
        private int initialOffsetMonths;

        /// <summary>
        /// Other capital receipts (from developers contribution, set aside staircasing sales, ground rent sales, etc)
        /// </summary>
        internal decimal[] OtherCapitalReceiptsArray;
        /// <summary>
        /// Sales Receipts.
        /// </summary>
        internal decimal[] SalesReceiptsArray;
        /// <summary>
        /// Staircasing receipts.
        /// </summary>
        internal decimal[] StaircasingReceiptsArray;
        /// <summary>
        /// Ground Rent (sales) receipts.
        /// </summary>
        internal decimal[] GroundRentSalesReceiptsArray;
        /// <summary>
        /// Set to false to include the first tranche of sales in the set aside receipts.
        /// </summary>
        public bool IgnoreFirstTranche = true;


        /// <summary>
        /// Receipts.
        /// </summary>
        internal decimal[] ReceiptsArray;

        /// <summary>
        /// Rent.
        /// </summary>
        internal decimal[] GrossResidentialRentArray;
        /// <summary>
        /// The gross commercial rent array
        /// </summary>
        internal decimal[] GrossCommercialRentArray;
        /// <summary>
        /// Service Charges.
        /// </summary>
        internal decimal[] TotalServiceChargesArray;
        /// <summary>
        /// Ground Rent.
        /// </summary>
        internal decimal[] GroundRentsArray;
        /// <summary>
        /// Other income.
        /// </summary>
        internal decimal[] OtherIncomeArray;
        /// <summary>
        /// Voids.
        /// </summary>
        internal decimal[] VoidsArray;
        /// <summary>
        /// Managing agent array.
        /// </summary>
        internal decimal[] ManagingAgentArray;
        /// <summary>
        /// The rs l management array
        /// </summary>
        internal decimal[] RSLManagementArray;
        /// <summary>
        /// Maintenance.
        /// </summary>
        internal decimal[] MaintenenceArray;
        /// <summary>
        /// Cost of services.
        /// </summary>
        internal decimal[] ServicesCostArray;
        /// <summary>
        /// Reinstatement.
        /// </summary>
        internal decimal[] ReinstatementCostArray;
        /// <summary>
        /// Another allowance.
        /// </summary>
        internal decimal[] AnotherAllowanceArray;
        /// <summary>
        /// Major repairs.
        /// </summary>
        internal decimal[] MajorRepairsArray;
        /// <summary>
        /// Set Aside Receipts
        /// </summary>
        internal decimal[] SetAsideReceiptsArray;

        /// <summary>
        /// Gets the top level cashflow.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        internal override cAppraisalSharedProperies TopLevelCashflow {
            get {
                // Null when Unit is unset, as happens under a cLoanLTCF parent or after Dispose.
                if (Unit == default(cUnitType)) {
                    return null;
                }
                var parent = Unit.Appraisal.TopParentElement as cAppraisalSharedProperies;
                if (parent is null) {
                    Break();
                }

                return parent;
            }
        }
        #endregion

        #region Calculate

        /// <summary>
        /// Recalculates this instance.
        /// </summary>
        public override void Recalculate() {
            try {
                // Checked first because Dispose nulls Unit.
                if (IsDisposing || IsDisposed) {
                    return;
                }
                // An invalid unit clears the cashflow rather than leaving stale figures.
                if (!Unit.IsValid.GetValue()) {
                    Reset();
                    return;
                }

                cLoan logic = Unit.LongTermLoanSource;
                if (logic != null) {
                    // Without a repayment method the cashflow is left as it is, not reset.
                    if (logic.RepaymentMethod == null) {
                        return;
                    }
                    LoanRepaymentMethod = logic.RepaymentMethod.GetValue();
                    base.Recalculate();
                    Name.SetValue((string)Unit.DwellingDescription);
                    DiscountPeriod.SetValue(Unit.DiscountPeriod.GetValue());
                    // Must run before SetYearlyValues. It adds the initial sales into
                    // StartMonthlyCashflow, which the annuity step reads, and sets
                    // InitialLoanToValue, which GetLoanToPayOffBasedOnSales uses.
                    InitialiseLTCFSales();
                    // The longest of the three periods, e.g. appraisal 30, YEARS 25 and unit 40
                    // give 40.
                    int years = Math.Max(Appraisal.DiscountPeriod.GetValue(), Math.Max(YEARS, DiscountPeriod.GetValue()));
                    // The monthly arrays are sized here and written by every year's setters, so
                    // this must come before SetYearlyValues.
                    InitialiseLTCFAllowances(years);
                    // Rebuilt before SetOtherCapitalReceipts reads Unit.OtherCapitalReceiptsList.
                    Unit.CalculateOtherCapitalReceiptsList();
                    SetYearlyValues(years);
                    // Results read the completed yearly items, so they come last.
                    CalculateLTCFResults();
                    // A .NET format with positive;negative;zero sections, so a zero repayment year
                    // displays as "Never".
                    Unit.LoanRepaymentYearFormat = "#;#;Never";
                }
            } catch (OverflowException) {
                // After a decimal overflow the zero section shows "Overflow". Figures set before
                // the overflow are kept.
                Unit.LoanRepaymentYearFormat = "#;#;Overflow";
            } catch (Exception ex) {
                // Other errors are logged, then appraisal-level long-term and combined cashflow
                // recalculations are triggered.
                Converter.WriteToLog(() => ex.ToString());
                Break(ex);
                if (Appraisal != null) {
                    Appraisal.TriggerLTCFCalculation();
                    Appraisal.TriggerCombinedCashflowCalculation();
                }
            }
        }

        /// <summary>
        /// Sets the yearly values.
        /// </summary>
        /// <param name="years">The years.</param>
        private void SetYearlyValues(int years) {
            for (byte year = 1; year <= years; year++) {
                // A missing year triggers one attempt to extend the cashflow. A year still missing
                // afterwards is skipped.
                if (!(this[year] is cLTCFItemUnit item)) {
                    EnsureCashflowHasCorrectNumberOfYears();
                }

                if (this[year] is cLTCFItemUnit item2) {
                    SetYearlyValues(year, item2);
                }
            }
        }

        /// <summary>
        /// Sets the yearly values.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="item">The item.</param>
        private void SetYearlyValues(byte year, cLTCFItemUnit item) {
            // The order matters: each step reads values set earlier. Voids reads the monthly rent
            // arrays, gross income sums the income steps, the annuity needs the monthly rate, and
            // set-aside needs the sales and staircasing receipts.
            SetCashflowYear(item, year);
            SetOpeningLoan(item, year);
            SetHandovers(item, year);
            SetOtherCapitalReceipts(item, year);
            SetSalesReceipts(item, year);
            SetStaircasingReceipts(item, year);
            SetGroundRentSalesReceipts(item, year);
            SetMonthlyInterestRate(item, year);
            // Needs the monthly rate and the opening loan set just above.
            SetAnnuityPayment(item, year);
            SetCapitalValue(item, year);
            SetInterestOnBalance(item, year);
            SetReceipts(item, year);
            SetGrossResidentialRent(item, year);
            SetGrossCommercialRent(item, year);
            SetTotalServiceCharges(item, year);
            SetGroundRents(item, year);
            SetOtherIncome(item, year);
            // Must follow both rent setters, since it reads GrossResidentialRentArray and
            // GrossCommercialRentArray.
            SetVoids(item, year);
            // Needs every income component above; voids are already negative here.
            SetGrossIncome(item, year);
            SetManagingAgent(item, year);
            SetRSLManagement(item, year);
            SetMaintenence(item, year);
            SetServicesCost(item, year);
            SetReinstatementCost(item, year);
            SetAnotherAllowance(item, year);
            SetMajorRepairs(item, year);
            SetTotalAllowances(item, year);
            SetNetRent(item, year);
            SetTotalIncome(item, year);
            SetStartingBalance(item, year);
            // Reads this year's sales and staircasing receipts, so it must follow them.
            SetSetAsideReceipts(item, year);
            SetInterestAndCapitalLoanRepayment(item, year);
            SetLoanRepaymentTotal(item, year);
            SetCashflow(item, year);
            SetCumulativeBalance(item, year);
            SetCumulativeDeficit(item, year);
            SetGrossYieldOverMarketValue(item, year);
            SetGrossYieldOverTSC(item, year);
            SetGrossYieldOverAcquisition(item, year);
            SetNetYieldOverMarketValue(item, year);
            SetNetYieldOverTSC(item, year);
            SetNetYieldOverAcquisition(item, year);
            SetClosingLoan(item, year);
            SetNetRentReceiptsAndInterest(item, year);
            SetDeficit(item, year);
            // Called a second time, after SetDeficit has set this year's deficit.
            SetCumulativeDeficit(item, year);
            // These item-level results use the values set above.
            item.CalculateMaximumLoan();
            item.CalculateHasBrokeEven();
            item.CalculateInterestCover();
            item.CalculateTotalExpenditure();
        }

        /// <summary>
        /// Initialises the ltcf allowances.
        /// </summary>
        /// <param name="years">The years.</param>
        private void InitialiseLTCFAllowances(int years) {
            // The offset shifts every array index; totalMonths is e.g. 12 × 40 + 5 = 485.
            initialOffsetMonths = Appraisal.GetLTCFBase().GetLongTermOffset(Unit);
            int totalMonths = 12 * years + initialOffsetMonths;
            OtherCapitalReceiptsArray = new decimal[totalMonths];
            SalesReceiptsArray = new decimal[totalMonths];
            StaircasingReceiptsArray = new decimal[totalMonths];
            GroundRentSalesReceiptsArray = new decimal[totalMonths];
            ReceiptsArray = new decimal[totalMonths];
            GrossResidentialRentArray = new decimal[totalMonths];
            GrossCommercialRentArray = new decimal[totalMonths];
            TotalServiceChargesArray = new decimal[totalMonths];
            GroundRentsArray = new decimal[totalMonths];
            OtherIncomeArray = new decimal[totalMonths];
            VoidsArray = new decimal[totalMonths];
            ManagingAgentArray = new decimal[totalMonths];
            RSLManagementArray = new decimal[totalMonths];
            MaintenenceArray = new decimal[totalMonths];
            ServicesCostArray = new decimal[totalMonths];
            ReinstatementCostArray = new decimal[totalMonths];
            AnotherAllowanceArray = new decimal[totalMonths];
            MajorRepairsArray = new decimal[totalMonths];
            SetAsideReceiptsArray = new decimal[totalMonths];
        }

        /// <summary>
        /// Initialises the ltcf sales.
        /// </summary>
        private void InitialiseLTCFSales() {
            // The opening loan, excluding sales, is charged in the first month.
            StartMonthlyCashflow[0] -= Unit.AllocatedOpeningLoanExSales;

            // Initial sales are spread from OccupancyOffset at SalesPerMonth units a month. The
            // floored running total makes the units add up exactly to SafeUnits: 5 units at 1.5 a
            // month sell 1, 2, 1, 1. Each month gets InitialSales × units / SafeUnits.
            if (Unit.SalesPerMonth > 0) {
                for (int qty = 0, totalQty = 0; totalQty < Unit.SafeUnits && qty < StartMonthlyCashflow.Length; qty++) {
                    int toSell = (int)Math.Min(Unit.SafeUnits, Math.Floor((decimal)Unit.SalesPerMonth * (qty + 1))) - totalQty;
                    if (toSell > 0 && StartMonthlyCashflow.Length > Unit.OccupancyOffset.GetValue() + qty) {
                        StartMonthlyCashflow[Unit.OccupancyOffset.GetValue() + qty] += Unit.InitialSales.GetValue() * toSell
                                                                                       / Unit.SafeUnits;
                    }

                    totalQty += toSell;
                }
            } else if (Unit.OccupancyOffset >= 0 && StartMonthlyCashflow.Length > Unit.OccupancyOffset) {
                StartMonthlyCashflow[(int)Unit.OccupancyOffset] += Unit.InitialSales;
            }

            // Loan including sales over market value less month-1 sales, e.g. 120,000 / (200,000 −
            // 50,000) = 0.8. A null quotient becomes 0.
            InitialLoanToValue = Converter.Divide(Unit.AllocatedOpeningLoanIncSales, Unit.MarketValue.GetValue() - (decimal)Unit.Month1Sales)
                                 ?? default(decimal);
        }

        /// <summary>
        /// Calculates the results that depend on the long term cashflow.
        /// </summary>
        private void CalculateLTCFResults() {
            // Each result runs separately, so one failing calculation does not stop the rest.
            TryRunning(Unit.CalculatePeakLoan);
            TryRunning(Unit.CalculateMaxAnnualDeficitYear);
            TryRunning(() => CalculateRevenueFirstExceedsCosts());
            TryRunning(Unit.CalculateRevenueFirstExceedsCosts);
            TryRunning(CalculateTotalInterest);
            TryRunning(Unit.CalculateMinInterestCoverData);
            TryRunning(Unit.CalculateLoanRepaymentDate);
            TryRunning(Unit.CalculateLoanRepaidBy);
            TryRunning(Unit.CalculateTargetInterestCoverFirstMetYear);
            TryRunning(CalculateCumulativeBreakevenYears);
            TryRunning(CalculateReceiptsSetAside);
            TryRunning(Unit.CalculateYear1CostRentExServiceCost);
            TryRunning(Unit.CalculateYear1CostRentIncServiceCost);
            TryRunning(Unit.CalculateYear1NetRent);
            TryRunning(CalculateNPVCashflow);
            TryRunning(Unit.CalculateNPVSinkingFund);
            TryRunning(CalculatePeakCumDebt);
            // Throws if year 1 is missing; TryRunning absorbs it.
            TryRunning(() => Unit.Year1Interest.SetValue(this[1].GetLongTermInterest()));
            TryRunning(Unit.CalculateResidualValue);
            TryRunning(Unit.CalculateCashflowDependantPraResults);
        }

        /// <summary>
        /// Runs the operation, so that a failing calculation does not stop the others.
        /// </summary>
        /// <param name="operation">The operation.</param>
        private void TryRunning(Action operation) {
            try {
                operation();
            } catch (Exception ex) {
                Break(ex);
            }
        }

        /// <summary>
        /// Calculates the year of the minimum interest cover and the number of years the target interest cover is met.
        /// </summary>
        public void CalculateMinInterestCoverYear() {
            // Only years within the discount period count toward years met, and a year with no
            // cover counts as met. The unit target overrides the appraisal's; if both are null,
            // only years with no cover count. The minimum is taken over all years with a cover,
            // giving year 0 and null when there are none.
            int yearsMet = 0;
            decimal minCover = decimal.MaxValue;
            int minCoverYear = 0;
            foreach (ILTCFItemClassic item in InternalItems) {
                decimal? cover = item.GetInterestCover();
                if (item.GetYear() <= DiscountPeriod.GetValue()
                    && (!cover.HasValue || cover >= (Unit.TargetInterestCover.GetValue() ?? Appraisal.TargetInterestCover.GetValue()))) {
                    yearsMet++;
                }

                if (cover.HasValue && cover.Value < minCover) {
                    minCoverYear = item.GetYear();
                    minCover = item.GetInterestCover().Value;
                }
            }

            Unit.MinInterestCoverYear.SetValue(minCoverYear);
            Unit.MinInterestCover.SetValue(minCover != decimal.MaxValue ? minCover : (decimal?)null);
            Unit.YearsInterestCoverIsMet.SetValue(yearsMet);
        }

        /// <summary>
        /// Calculates the peak cum debt.
        /// </summary>
        private void CalculatePeakCumDebt() {
            // Debt is the negated cumulative balance, and only a strictly larger value replaces
            // the peak, so ties keep the earlier year. With no negative balance the result is 0,
            // year 1 and the handover date.
            decimal newPeakCumDebt = default(decimal);
            int peakCumDebtYear = 1;
            DateTime? peakCumDebtDate = Unit.HandoverDate.GetValue();
            foreach (var item in InternalItems) {
                if (-item.GetCumulativeBalance() > newPeakCumDebt) {
                    newPeakCumDebt = -item.GetCumulativeBalance();
                    peakCumDebtYear = item.GetYear();
                    peakCumDebtDate = item.GetCashflowYear();
                }
            }

            Unit.PeakCumDebtYear.SetValue(peakCumDebtYear);
            Unit.PeakCumDebtDate.SetValue(peakCumDebtDate);
            Unit.PeakCumDebt.SetValue(newPeakCumDebt);
        }

        /// <summary>
        /// Calculates the npv cashflow.
        /// </summary>
        private void CalculateNPVCashflow() {
            decimal netSumOfFutureCashflows = default(decimal);
            try {
                // Computed only when the item count equals the discount period exactly, otherwise
                // 0. Year 1 is discounted by 0 periods.
                if (InternalItems.Count == DiscountPeriod.GetValue()) {
                    for (int year = 1; year <= DiscountPeriod.GetValue(); year++) {
                        netSumOfFutureCashflows += cUnitType.DiscountYears(this[year].GetCashflow(),
                            Unit.UnitNPVDiscountRate.GetValue() ?? default(decimal), year - 1);
                    }
                }
            } catch {
                // just to be safe
            }

            Unit.NpvCashflow.SetValue(netSumOfFutureCashflows);
        }

        /// <summary>
        /// Calculates the set aside receipts.
        /// </summary>
        private void CalculateReceiptsSetAside() {
            // Null, not 0, both when set-aside is off and when it totals nothing.
            if (!Unit.UnitGrantSetAside.GetValue()) {
                Unit.SetAsideReceipts.SetValue(null);
                return;
            }
            decimal overall = default(decimal);
            foreach (var item in InternalItems) {
                overall += item.GetSetAsideReceipts();
            }
            if (overall == 0) {
                Unit.SetAsideReceipts.SetValue(null);
                return;
            }
            Unit.SetAsideReceipts.SetValue(overall);
        }

        /// <summary>
        /// Calculates the first years have no or negative cumulative surpluses.
        /// </summary>
        private void CalculateCumulativeBreakevenYears() {
            // Only annuity loans are assessed. A breakeven year is one where the cumulative figure
            // moves from negative to 0 or above. Cumulative −5, −2, +1, −1, +3 gives first year 3
            // and last year 5. With no crossing, first is 1 and last is null.
            decimal workingSurpluses = 0;
            byte? first = null;
            byte? last = null;
            if (Unit.IsAnnuityRepaymentMethod) {
                foreach (var item in InternalItems) {
                    // in theory it could have negative, then decrease and then exceed the breakeven point later (and have a positive cumulative in between years) so have to calc year by year
                    var curr = workingSurpluses + item.GetDeficit() + item.GetSurplus();
                    if (curr >= 0 && workingSurpluses < 0) {
                        last = item.GetYear();
                        if (!first.HasValue) {
                            first = last;
                        }
                    }

                    workingSurpluses = curr;
                }
            }

            Unit.FirstCumBreakevenYear.SetValue(first.HasValue ? first.Value : (int?)1);
            Unit.LastCumBreakevenYear.SetValue(last.HasValue ? (int?)(int)last.Value : default(int?));
        }

        /// <summary>
        /// Calculates the total interest.
        /// </summary>
        private void CalculateTotalInterest() {
            decimal total = default(decimal);
            // The loop stops at the first year past the discount period, so items must be in
            // ascending year order.
            foreach (var item in InternalItems) {
                if (item.GetYear() > Unit.DiscountPeriod.GetValue())
                    break;
                total += item.GetLongTermInterest();
            }

            TotalInterest = total;
            Unit.TotalLongTermInterest.SetValue(total);
        }

        /// <summary>
        /// Calculates the revenue first exceeds costs.
        /// </summary>
        /// <returns></returns>
        internal override DateTime? CalculateRevenueFirstExceedsCosts() {
            Unit.RevenueFirstExceedsCosts.SetValue(base.CalculateRevenueFirstExceedsCosts());
            return RevenueFirstExceedsCosts;
        }

        /// <summary>
        /// Sets the other capital receipts.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetOtherCapitalReceipts(ILTCFItem item, byte year) {
            decimal otherCapitalValue = default(decimal);
            // Payments are matched by their mapped long-term year; a null value counts as 0.
            foreach (ToYear payment in Unit.OtherCapitalReceiptsList) {
                if (Unit.GetLongTermYear((int)payment.Year.GetValue()) == year) {
                    otherCapitalValue += payment.Value.GetValue() ?? 0;
                }
            }

            item.SetOtherCapitalReceipts(otherCapitalValue);
            // Yearly receipts go in the last month of the year: offset 5, year 2 gives index 5 +
            // 12 + 11 = 28.
            OtherCapitalReceiptsArray[initialOffsetMonths + (12 * (year - 1)) + 11] = item.GetOtherCapitalReceipts();
        }

        /// <summary>
        /// Sets the sales receipts.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetSalesReceipts(ILTCFItemClassic item, byte year) {
            // Month-1 sales appear only in the year of first sale.
            if (year == Unit.YearOfFirstSale) {
                decimal temp = Unit.InitialSales.GetValue();
                item.SetMonth1Sales(temp);
            } else {
                item.SetMonth1Sales(default(decimal));
            }

            decimal sales = Unit.GetSales(year, true);
            item.SetSalesReceipts(sales);
            // A year after the first with no sales skips VAT and monthly placement. Year 1 always
            // continues so initial sales can be spread.
            if (sales == 0 && year != 1) {
                return;
            }
            if (Appraisal.CanReclaimVAT) {
                // Reclaimable VAT is added in proportion to the share sold that year.
                item.SetSalesReceipts(item.GetSalesReceipts() + (Unit.TotalVAT * Unit.GetSalesPercent(year)));
            }

            bool defer = Unit.DeferInitialSaleYears.GetValue() == 0;
            // point is the year's last month, e.g. offset 0 and year 2 give 23. When defer is set
            // it drops 11, to 12, the year's first month.
            int point = initialOffsetMonths + ((12 * year) - 1);
            if (defer) {
                point -= 11;
            }

            if (Unit.SalesPerMonth > 0 && Unit.StaircasingSellAtEndOfYear.GetValue() != year) {
                point += Unit.OccupancyOffset.GetValue();
                // set the balance of the 1st sales event over the first n months
                // for the year in which the initial sales takes place
                if (year == 1) {
                    // Same floored spreading as InitialSales placement, here into
                    // SalesReceiptsArray and bounded by its length.
                    for (int qty = 0, totalQty = 0; totalQty < Unit.SafeUnits && qty < StartMonthlyCashflow.Length; qty++) {
                        int toSell = (int)Math.Min(Unit.SafeUnits, Math.Floor((decimal)Unit.SalesPerMonth * (qty + 1))) - totalQty;
                        if (toSell > 0 && SalesReceiptsArray.Length > point + qty) {
                            SalesReceiptsArray[point + qty] += Unit.InitialSales.GetValue() * toSell
                                                               / Unit.SafeUnits;
                        }

                        totalQty += toSell;
                    }
                }
            } else {
                // The whole year's receipts go into a single month, shifted by the occupancy month
                // within the year, e.g. offset 14 adds 2. This assignment replaces whatever that
                // slot held.
                point += Unit.OccupancyOffset.GetValue() % 12;
                SalesReceiptsArray[point] = item.GetSalesReceipts();
            }
        }

        /// <summary>
        /// Sets the staircasing receipts.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetStaircasingReceipts(ILTCFItem item, byte year) {
            decimal receipts = Unit.GetStaircasingReceipts(year);
            // VAT is added only when there are staircasing receipts this year.
            if (receipts > 0 && Appraisal.CanReclaimVAT) {
                receipts += Unit.TotalVAT * Unit.GetSalesPercent(year);
            }

            item.SetStaircasingReceipts(receipts);
            StaircasingReceiptsArray[initialOffsetMonths + (12 * (year - 1)) + 11] = receipts;
        }

        internal override void SetStaircasingPercent(ILTCFItemClassic item, byte year) {
            decimal staircasingPercent = Unit.GetSalesPercent(year);
            item.SetStaircasingPercent(staircasingPercent);
        }

        /// <summary>
        /// Sets the Ground Rent sales receipts.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetGroundRentSalesReceipts(ILTCFItemClassic item, byte year) {
            item.SetGroundRentSalesReceipts(Unit.GetGrountRentSales(year));
            GroundRentSalesReceiptsArray[initialOffsetMonths + (12 * (year - 1)) + 11] = item.GetGroundRentSalesReceipts();
        }

        /// <summary>
        /// Sets the monthly interest rate.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetMonthlyInterestRate(ILTCFItemClassic item, byte year) {
            decimal yearlyRate = Unit.GetLoanRate(year);
            item.SetMonthlyInterestRate(GetMonthlyRate(yearlyRate));
        }

        /// <summary>
        /// Sets the annuity payment.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetAnnuityPayment(ILTCFItemClassic item, byte year) {
            decimal totalAnnuity = default(decimal);
            if (Unit.LongTermLoanSource != null && Unit.LongTermLoanSource.RepaymentMethod.GetValue() == LoanRepaymentMethods.Annuity) {
                // The balance starts as the negated opening loan. Each month adds that month's
                // start cashflow, takes the VB Pmt over the remaining term months, adds a month's
                // interest, then applies the payment. For a 30-year term, year 1 runs from 360
                // periods in month 0 down to 349 in month 11.
                decimal workingTotal = -item.GetOpeningLoan();
                for (int month = 0; month < 12; month++) {
                    int period = 12 * (Unit.LongTermLoanSource.Term.GetValue() + 1 - year) - month;
                    if (period > 0) {
                        workingTotal += StartMonthlyCashflow[(12 * (year - 1)) + month];
                        // Pmt returns the opposite sign to its present value, so a negative
                        // balance gives a positive payment. The rate and balance pass through
                        // double.
                        decimal payment = (decimal)Pmt((double)item.GetMonthlyInterestRate(), period, (double)workingTotal);
                        totalAnnuity += payment;
                        workingTotal *= 1 + item.GetMonthlyInterestRate();
                        workingTotal += payment;
                    } else {
                        // Beyond the loan term this assignment replaces the running total, so the
                        // year's annuity becomes opening loan / 12.
                        totalAnnuity = item.GetOpeningLoan() / 12;
                    }
                }
            }

            item.SetAnnuityPayment(totalAnnuity);
        }

        /// <summary>
        /// Sets the capital value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetCapitalValue(ILTCFItemClassic item, byte year) {
            item.SetCapitalValue(Unit.GetInflatedUnsoldEquityAtStartOfYear(year));
        }

        /// <summary>
        /// Sets the interest on balance.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetInterestOnBalance(ILTCFItemClassic item, byte year) {
            decimal interestOnBalance = 0;
            // No null check is needed, because Recalculate only reaches SetYearlyValues when
            // LongTermLoanSource is set.
            decimal? interestRateOnSurpluses = Unit.LongTermLoanSource.InterestRateOnSurpluses.GetValue();
            if (interestRateOnSurpluses.HasValue) {
                // Year 1 has no previous balance and earns nothing. Otherwise interest is previous
                // cumulative balance × rate, e.g. 10,000 × 0.02 = 200, and is negative on a
                // negative balance.
                if (item.Previous != null) {
                    interestOnBalance = item.Previous.GetCumulativeBalance() * interestRateOnSurpluses.Value;
                }
            }

            item.SetInterestOnBalance(interestOnBalance);
        }

        /// <summary>
        /// Sets the gross rent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The year.</param>
        private void SetGrossResidentialRent(ILTCFItem item, byte year) {
            try {
                decimal rentAllowance = Unit.GetResidentialRentForYear(year, false); //this is the rent at the time they
                                                                                     // buy it, 'HandOverDate'
                decimal grossIncome = default(decimal);
                if (rentAllowance > 0) // no point calculating anything if there is no income anyway
                {
                    int endMonth = 12 * (year - 1) + initialOffsetMonths;
                    DateTime start = item.GetCashflowYear().Value;
                    DateTime point = start;
                    // When the start index lies beyond the array, this returns before
                    // item.SetGrossResidentialRent is reached.
                    if (endMonth >= GrossResidentialRentArray.Length) {
                        return;
                    }

                    GrossResidentialRentArray[endMonth] = default(decimal);
                    if (Unit.RentList != null) {
                        // Entries dated within a year of the cashflow year's start are summed. The
                        // loop stops at the first later entry, so RentList must be in ascending
                        // date order.
                        foreach (KeyValuePair<DateTime, decimal> rent in Unit.RentList) {
                            try {
                                if (rent.Key < start) {
                                    continue;
                                }

                                if (rent.Key >= start.AddYears(1)) {
                                    break;
                                }

                                // Each month boundary passed moves to the next slot and clears it
                                // before adding.
                                while (rent.Key >= point.AddMonths(1) && endMonth + 1 < GrossResidentialRentArray.Length) {
                                    point = point.AddMonths(1);
                                    endMonth++;
                                    GrossResidentialRentArray[endMonth] = default(decimal);
                                }

                                if (endMonth >= GrossResidentialRentArray.Length) {
                                    break;
                                }

                                decimal val = rent.Value;
                                if (GrossResidentialRentArray.Count() > endMonth) {
                                    GrossResidentialRentArray[endMonth] += val;
                                }

                                // EndMonthlyCashflow has no offset, so the residential-array index
                                // is shifted back by initialOffsetMonths.
                                if (EndMonthlyCashflow.Count() > endMonth - initialOffsetMonths) {
                                    EndMonthlyCashflow[endMonth - initialOffsetMonths] += val;
                                }

                                grossIncome += val;
                            } catch (Exception x) {
                                // A failing entry is logged and the remaining entries still count.
                                Writeline(x);
                            }
                        }
                    }
                }

                item.SetGrossResidentialRent(grossIncome);
            } catch (Exception ex) {
                Writeline(ex);
            }
        }

        /// <summary>
        /// Sets the gross commercial rent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetGrossCommercialRent(ILTCFItem item, byte year) {
            decimal baseRent = Unit.GetCommercialRentForYear(year, false, true);
            // Set now so the zero-rent return leaves 0; it is replaced below by the monthly total.
            item.SetGrossCommercialRent(baseRent);
            if (baseRent == 0) {
                return;
            }

            decimal unitsPerMonth = Unit.SalesPerMonth.GetValue();
            // A zero or negative rate treats all units as let from the first month.
            if (unitsPerMonth <= 0) {
                unitsPerMonth = Unit.SafeUnits;
            }

            decimal totalYear = 0;
            for (int month = 0; month < 12; month++) {
                // to be honest I don't know why the Floor is needed, however because the allowances are a rate of decline, they are out by the introduction of any amount of month
                int getUnitsSoFar = (int)Math.Min(Unit.SafeUnits, Math.Floor(unitsPerMonth * (12 * (year - 1) + 1 + month - Unit.GetFirstRentOffset())));
                if (getUnitsSoFar < 1) {
                    getUnitsSoFar = 0;
                }

                decimal allowance = baseRent / 12 * (getUnitsSoFar / (decimal)Unit.SafeUnits);
                totalYear += allowance;
                int pos = (12 * (year - 1)) + month;
                if (GrossCommercialRentArray.Length > initialOffsetMonths + pos) {
                    GrossCommercialRentArray[initialOffsetMonths + pos] = allowance;
                }

                if (EndMonthlyCashflow.Length > pos) {
                    EndMonthlyCashflow[pos] += allowance;
                }
            }

            item.SetGrossCommercialRent(totalYear);
        }

        /// <summary>
        /// Sets the total service charges.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetTotalServiceCharges(ILTCFItemClassic item, byte year) {
            // A multiplier of −1 makes the subtraction in SetAllowance add this income to
            // EndMonthlyCashflow.
            item.SetTotalServiceCharges(SetAllowance(Allowances.ServiceCharges, year, TotalServiceChargesArray, decimal.MinusOne, 0));
        }

        /// <summary>
        /// Sets the ground rents.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetGroundRents(ILTCFItemClassic item, byte year) {
            item.SetGroundRents(SetAllowance(Allowances.GroundRent, year, GroundRentsArray, decimal.MinusOne, 0));
        }

        /// <summary>
        /// Sets the other income.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetOtherIncome(ILTCFItemClassic item, byte year) {
            item.SetOtherIncome(SetAllowance(Allowances.OtherIncome, year, OtherIncomeArray, decimal.MinusOne, 0));
        }

        /// <summary>
        /// Sets the voids.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetVoids(ILTCFItemClassic item, byte year) {
            // Voids are stored negated so gross income can simply add them; the multiplier of 1
            // takes them off the cashflow.
            item.SetVoids(-SetVoidsAllowance(Allowances.Voids, year, VoidsArray, 1.0M, 0));
        }

        /// <summary>
        /// Sets the gross income.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SetGrossIncome(ILTCFItemClassic item, byte year) {
            item.SetGrossIncome(item.GetGrossResidentialRent() + item.GetGrossCommercialRent()
                + item.GetTotalServiceCharges() + item.GetGroundRents() + item.GetOtherIncome() + item.GetVoids());
        }

        /// <summary>
        /// Sets the managing agent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetManagingAgent(ILTCFItemClassic item, byte year) {
            item.SetManagingAgent(SetAllowance(Allowances.ManagingAgent, year, ManagingAgentArray));
        }

        /// <summary>
        /// Sets the rs management.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetRSLManagement(ILTCFItemClassic item, byte year) {
            item.SetRSLManagement(SetAllowance(Allowances.RSLManagement, year, RSLManagementArray));
        }

        /// <summary>
        /// Sets the repairs.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetMaintenence(ILTCFItemClassic item, byte year) {
            item.SetMaintenence(SetAllowance(Allowances.Maintenence, year, MaintenenceArray));
        }

        /// <summary>
        /// Sets the cost of services.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetServicesCost(ILTCFItemClassic item, byte year) {
            item.SetServicesCost(SetAllowance(Allowances.ServicesCost, year, ServicesCostArray));
        }

        /// <summary>
        /// Sets the reinstatement.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetReinstatementCost(ILTCFItemClassic item, byte year) {
            item.SetReinstatementCost(SetAllowance(Allowances.ReinstatementCost, year, ReinstatementCostArray));
        }

        /// <summary>
        /// Sets the another allowance.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetAnotherAllowance(ILTCFItemClassic item, byte year) {
            item.SetAnotherAllowance(SetAllowance(Allowances.OtherAllowance, year, AnotherAllowanceArray));
        }

        /// <summary>
        /// Sets the major repairs.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetMajorRepairs(ILTCFItemClassic item, byte year) {
            // Months before year (defer − 1) carry nothing; a null defer year means no deferral.
            // Deferring to year 3 zeros the first 24 months.
            item.SetMajorRepairs(SetAllowance(Allowances.MajorRepairs, year, MajorRepairsArray, 1.0M,
                (Unit.MajorRepairsDeferStartToYear.GetValue() ?? 1) - 1));
        }

        /// <summary>
        /// Sets the set aside receipts.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetSetAsideReceipts(ILTCFItemClassic item, byte year) {
            // Reset first so a year with no receipts, or with set-aside off, stores 0.
            item.SetSetAsideReceipts(0);
            decimal salesReceipt = item.GetSalesReceipts() + item.GetStaircasingReceipts();
            if (salesReceipt > 0 && Unit.UnitGrantSetAside.GetValue()) {
                decimal totalPercent = 1;

                // In the first-sale year, the early return also skips the array and cashflow
                // writes below. Other years scale by the share unsold at outset, e.g. 1 − 0.25 =
                // 0.75.
                if (IgnoreFirstTranche) {
                    if (year == Unit.YearOfFirstSale) {
                        return;
                    } else {
                        totalPercent = 1 - Unit.SalesPercentAtOutset.GetValue();
                    }
                }

                decimal toReinvest = 0;
                if (Appraisal.InflateSetAside) {
                    // Receipt grossed up by that share, times subsidy over market value: 30,000 /
                    // 0.75 = 40,000, and × 50,000 / 200,000 gives 10,000.
                    decimal initialReceiptPc = Converter.Divide(salesReceipt, totalPercent) ?? default(decimal);
                    decimal? marketValuePc = Converter.Divide(Unit.TotalSubsidy.GetValue(), Unit.MarketValue.GetValue());
                    toReinvest = initialReceiptPc * marketValuePc ?? default(decimal);
                } else {
                    // Share sold this year over the unsold share, times total subsidy: 0.1 / 0.75
                    // × 50,000 ≈ 6,666.67.
                    var toReinvestPc = Converter.Divide(Unit.GetStaircasingPercent(year) + Unit.GetSalesPercent(year), totalPercent);
                    toReinvest = toReinvestPc.GetValueOrDefault() * Unit.TotalSubsidy.GetValue();
                }
                item.SetSetAsideReceipts(Unit.PercentOfLoanToSetAside.GetValue() * toReinvest);
            }

            SetAsideReceiptsArray[initialOffsetMonths + (12 * (year - 1)) + 11] = item.GetSetAsideReceipts();
            //year 1 is actually the 12 months immediately succeeding the start of the long-term cashflow
            EndMonthlyCashflow[(12 * (year - 1)) + 11] -= item.GetSetAsideReceipts();
        }

        /// <summary>
        /// Sets the gross yield over market value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetGrossYieldOverMarketValue(ILTCFItemClassic item, byte year) {
            item.SetGrossYieldOverMarketValue(Converter.Divide(item.GetGrossIncome(), Unit.GetInflatedUnsoldEquityAtStartOfYear(year)).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the gross yield over TSC.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetGrossYieldOverTSC(ILTCFItemClassic item, byte year) {
            item.SetGrossYieldOverTSC(Converter.Divide(item.GetGrossIncome(), Unit.TotalSchemeCost.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the gross yield over acquisition.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetGrossYieldOverAcquisition(ILTCFItemClassic item, byte year) {
            item.SetGrossYieldOverAcquisition(Converter.Divide(item.GetGrossIncome(), Unit.TotalAcquisitionCost.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the net yield over market value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetNetYieldOverMarketValue(ILTCFItemClassic item, byte year) {
            item.SetNetYieldOverMarketValue(Converter.Divide(item.GetNetRent(), Unit.GetInflatedUnsoldEquityAtStartOfYear(year)).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the net yield over TSC.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetNetYieldOverTSC(ILTCFItemClassic item, byte year) {
            item.SetNetYieldOverTSC(Converter.Divide(item.GetNetRent(), Unit.TotalSchemeCost.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the net yield over acquisition.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="year">The row.</param>
        private void SetNetYieldOverAcquisition(ILTCFItemClassic item, byte year) {
            item.SetNetYieldOverAcquisition(Converter.Divide(item.GetNetRent(), Unit.TotalAcquisitionCost.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Sets the allowance.
        /// </summary>
        /// <param name="allowance">The Allowance.</param>
        /// <param name="year">The year.</param>
        /// <param name="allowanceArray">The Allowance array.</param>
        /// <returns>The Allowance</returns>
        private decimal SetAllowance(Allowances allowance, byte year, decimal[] allowanceArray) {
            return SetAllowance(allowance, year, allowanceArray, 1.0M, 0);
        }

        /// <summary>
        /// Sets the allowance.
        /// </summary>
        /// <param name="allowance">The Allowance.</param>
        /// <param name="year">The year.</param>
        /// <param name="allowanceArray">The Allowance array.</param>
        /// <param name="multiplier">The multiplier</param>
        /// <param name="yearsToDefer">The yearsToDefer.</param>
        /// <returns>The Allowance</returns>
        private decimal SetAllowance(Allowances allowance, byte year, decimal[] allowanceArray, decimal multiplier, int yearsToDefer) {
            // Monthly allowance is annual × units occupied / SafeUnits / 12, counting from
            // OccupancyOffset. An annual 1,200 with 10 units at 2 a month gives 1,200 × 2 / 10 /
            // 12 = 20 in the first month.
            if (!Unit.IsValid) {
                return default(decimal);
            }
            // the value of the allowance, this must be decreased in the initial period
            decimal rentAllowance = Unit.GetAllowanceForYear(year, allowance);
            if (rentAllowance == 0) {
                return default(decimal);
            }
            decimal unitsPerMonth = Unit.SalesPerMonth.GetValue();
            if (unitsPerMonth <= 0) {
                unitsPerMonth = Unit.SafeUnits;
            }
            decimal totalYear = 0;
            for (int month = 0; month < 12; month++) {
                int monthPosition = (12 * (year - 1)) + month;
                decimal getUnitsSoFar = Math.Min(Unit.SafeUnits, Math.Floor(unitsPerMonth * (monthPosition + 1 - Unit.OccupancyOffset.GetValue())));
                if (getUnitsSoFar < 1) {
                    getUnitsSoFar = 0;
                }
                decimal allowanceInMonth = 0;
                if (monthPosition >= 12 * yearsToDefer) {
                    allowanceInMonth = rentAllowance * getUnitsSoFar / Unit.SafeUnits / 12;
                }

                totalYear += allowanceInMonth;
                if (allowanceArray.Length > initialOffsetMonths + monthPosition) {
                    allowanceArray[initialOffsetMonths + monthPosition] = allowanceInMonth;
                }
                // The cashflow entry is shifted by HandOverOffset, while the allowance array uses
                // initialOffsetMonths.
                if (EndMonthlyCashflow.Length > monthPosition + Unit.HandOverOffset) {
                    EndMonthlyCashflow[monthPosition + Unit.HandOverOffset] -= multiplier * allowanceInMonth; //get from residual
                }
            }
            return totalYear;
        }

        /// <summary>
        /// Sets the voids allowance.
        /// </summary>
        /// <param name="allowance">The allowance.</param>
        /// <param name="year">The year.</param>
        /// <param name="allowanceArray">The Allowance array.</param>
        /// <param name="multiplier">The multiplier</param>
        /// <param name="yearsToDefer">The yearsToDefer.</param>
        /// <returns>The Allowance</returns>
        private decimal SetVoidsAllowance(Allowances allowance, byte year, decimal[] allowanceArray, decimal multiplier, int yearsToDefer) {
            if (!Unit.IsValid) {
                return default(decimal);
            }
            // the value of the allowance, this must be decreased in the initial period
            decimal voidPercent = Unit.GetAllowanceForYear(year, allowance);
            // This value only gates the calculation; the rate applied comes from
            // Allowances_VoidsPcGrossRents for the year.
            if (voidPercent == 0) {
                return default(decimal);
            }

            decimal unitsPerMonth = Unit.SalesPerMonth.GetValue();
            if (unitsPerMonth <= 0) {
                unitsPerMonth = Unit.SafeUnits;
            }

            decimal totalYear = 0;
            for (int month = 0; month < 12; month++) {
                int monthPosition = (12 * (year - 1)) + month;
                // Reads the rent arrays without a bounds check, so the rent setters must already
                // have filled this year. The rents are already monthly; service and ground rent
                // charges are pro-rated by units and divided by 12 below.
                decimal grossIncome = (GrossResidentialRentArray[initialOffsetMonths + monthPosition] + GrossCommercialRentArray[initialOffsetMonths + monthPosition]);
                decimal serviceCharge = Unit.GetAllowanceForYear(year, Allowances.ServiceCharges);
                decimal groundRentCharge = Unit.GetAllowanceForYear(year, Allowances.GroundRent);
                decimal currentlySold = Math.Min(Unit.SafeUnits, Math.Floor(unitsPerMonth * (monthPosition + 1 - Unit.OccupancyOffset.GetValue())));
                if (currentlySold < 1) {
                    currentlySold = 0;
                }

                decimal allowanceInMonth = 0;
                if (monthPosition >= 12 * yearsToDefer) {
                    allowanceInMonth = (grossIncome + (serviceCharge + groundRentCharge) * currentlySold / Unit.SafeUnits / 12) * Unit.Allowances_VoidsPcGrossRents.GetValueForYear(year);
                }

                totalYear += allowanceInMonth;
                if (allowanceArray.Length > initialOffsetMonths + monthPosition) {
                    allowanceArray[initialOffsetMonths + monthPosition] = allowanceInMonth;
                }
                if (EndMonthlyCashflow.Length > monthPosition + Unit.HandOverOffset) {
                    EndMonthlyCashflow[monthPosition + Unit.HandOverOffset] -= multiplier * allowanceInMonth; //get from residual
                }
            }
            return totalYear;
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// Gets ltcf item a specified date.
        /// </summary>
        /// <param name="date">The DateTime.</param>
        /// <returns>The ltcf item.</returns>
        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public ILTCFItem this[DateTime date] {
            get {
                // Year index from the difference in calendar years against the long-term cashflow
                // start, mapped through Unit.GetLongTermYear.
                byte year = (byte)(date.Year - Appraisal.LongTermCashflowStart.GetValue().Year);
                return InternalItems[Unit.GetLongTermYear(year)];
            }
        }
        public override void Dispose() {
            base.Dispose();
            // breaking any kind of link between objects
            Unit = null;
            Appraisal = null;
        }

        public override void AfterDeserialize() {
            base.AfterDeserialize();
            RecalcAll(false);
        }

        #endregion
        /// <summary>
        /// Creates the ILTCFItem for the cUnitLTCF
        /// </summary>
        /// <param name="ltcf"></param>
        /// <param name="year">the year number</param>
        /// <returns></returns>
        public override ILTCFItem CreateCashflowItem(cLTCFBase ltcf, byte year) {
            var cUnitLTCFItem = new cLTCFItemUnit(ltcf, 5597);
            // The year is set before the item is returned, so indexing by year works at once.
            cUnitLTCFItem.SetYear(year);
            return cUnitLTCFItem;
        }
        private void SetHandovers(ILTCFItemClassic item, byte year) {
#pragma warning disable S1066 // Collapsible "if" statements should be merged

            // Applied only when both the unit and the appraisal have a nonzero development closing
            // balance and a latest contribution date exists. The adjustment is unitProduction −
            // schemeDevCost × unitProduction / completionAmount: 100,000 − 300,000 × 100,000 /
            // 400,000 = 25,000. It lands in the year given by whole years between handover and
            // that date; 26 months gives year 3.
            decimal completionsAdjustment = 0;
            if (!Unit.DevCashClosingBalance.GetValue().IsEquivalentTo(0)) {
                DateTime? latestContribution = Unit.Appraisal.DevCashflow.LatestDate.GetValue();
                if (latestContribution.HasValue) {
                    decimal completionAmount = Appraisal.DevCashClosingBalance.GetValue();
                    if (!completionAmount.IsEquivalentTo(0)) {
                        decimal schemeDevCost = Appraisal.TotalRemainingBalanceToForecast.GetValue();
                        decimal unitProduction = Unit.DevCashClosingBalance.GetValue();
                        decimal proportion = schemeDevCost * unitProduction / completionAmount;
                        if (Unit.HandoverDate.GetValue().MonthsDifferenceStrict(latestContribution.Value) / 12 == (year - 1)) {
                            completionsAdjustment += unitProduction - proportion;
                        }
                    }
                }
            }

#pragma warning restore S1066 // Collapsible "if" statements should be merged
            // Year 1 also carries the opening loan, excluding sales, and the whole initial sale.
            if (year == 1) {
                item.SetHandoverFromDevCashflow(Unit.AllocatedOpeningLoanExSales + completionsAdjustment);
                item.SetTotalInitialSale(Unit.InitialSales.GetValue());
            } else {
                item.SetHandoverFromDevCashflow(completionsAdjustment);
                item.SetTotalInitialSale(0);
            }
        }

        private decimal GetAdditionalSalesProportionOfLoan(byte year) {
            return Unit.AllocatedOpeningLoanIncSales * Unit.GetAdditionalSalesProportion(year);
        }

        public decimal GetLoanToPayOffBasedOnInflatedEquity(byte year) {
            if (year == Unit.YearOfFirstSale) {
                return 0;
            }

            var curr = this[year];
            if (curr is null) {
                return 0;
            }

            decimal loanPlusHandover = curr.GetOpeningLoan() + curr.GetHandoverFromDevCashflow();
            decimal inflatedEquity = Unit.GetInflatedUnsoldEquityAtStartOfYear((byte)(year + 1)); //+1  due to the timing of when this data is taken from the cashflow
            // Loan plus handover above the inflated equity at the initial loan-to-value, e.g.
            // 150,000 − 200,000 × 0.7 = 10,000. Never below 0.
            decimal overLTV = loanPlusHandover - (inflatedEquity * this.InitialLoanToValue);
            return Math.Max(0, overLTV);
        }

        public override decimal GetLoanToPayOffBasedOnSales(byte year) {
            var curr = this[year];
            if (curr is null) { return 0; }
            if (year == Unit.YearOfFirstSale) {
                // special case -> the UnitAllowedLoanMode is not recognised in this method because LoanOnThisSale is calculated differently
                return curr.GetMonth1Sales() + (curr.GetStaircasingReceipts() + (curr.GetSalesReceipts() - curr.GetMonth1Sales()));
            }

            // LongTermLoanSource must be set here.
            switch (Unit.LongTermLoanSource.MinimumRepaymentModel.GetValue()) {
                case MinRepaymentMethods.FixedLoanOnFirstSaleOnly:
                    return curr.GetMonth1Sales();
                case MinRepaymentMethods.FixedLoanAddedOnSales:
                    return curr.GetMonth1Sales() + GetAdditionalSalesProportionOfLoan(year);
                case MinRepaymentMethods.LoanSameAsInflatedEquity:
                    return curr.GetMonth1Sales() + GetLoanToPayOffBasedOnInflatedEquity(year);
                // Unknown models fall through to OtherSalesRecalculated: month-1 sales plus the
                // other receipts × InitialLoanToValue, e.g. 20,000 × 0.8 = 16,000.
                default:
                case MinRepaymentMethods.OtherSalesRecalculated:
                    return curr.GetMonth1Sales() + ((curr.GetStaircasingReceipts() + (curr.GetSalesReceipts() - curr.GetMonth1Sales())) * InitialLoanToValue);
            }
        }
    }
}
