/*
 * Builds a year-by-year long-term cashflow for one loan across a set of units, filling one
 * cLTCFItemLoan per year. RecalculateYear runs five phases in a fixed order: start of year
 * (loan-to-value, income and cost lines, monthly rate, annuity), during year (interest and capital
 * repayment), end of year (receipts, set-aside, interest), close (closing loan, balances,
 * deficits) and yields. Most yearly figures sum each valid unit's monthly array over months
 * 12*(year-1) to 12*year-1 and multiply by the unit count. Reset rebuilds the shared
 * StartMonthlyCashflow and EndMonthlyCashflow arrays, which later steps then add into. The Loan
 * link comes from SetLoan or from a name match after deserialisation; static helpers merge unit
 * cashflows to compute an IRR.
 */
using Attributes;
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Yearly items created for this cashflow are cLTCFItemLoan instances, and most Set steps below
    /// only run when the item for a year has that type.
    /// </summary>
    [DefaultGenericType(typeof(cLTCFItemLoan))]
    public class cLoanLTCF : cLTCFBase, ILTCFInfo
    {
        /// <summary>
        /// Chains to the main constructor with no parent property.
        /// </summary>
        public cLoanLTCF(ICalculator parent, int propID) : this(parent, null, propID)
        { }

        /// <summary>
        /// Supplies the repayment model, repayment method, rates, term, surplus interest rate and
        /// name; it stays null until SetLoan or saxFinishDeferredSerialisation assigns it, and
        /// several steps skip their work while it is null.
        /// </summary>
        public cLoan Loan;

        public cLoanLTCF(ICalculator parent, PropertyInfo parentProperty,
                                            int propID)
            : base(parent, parentProperty, propID)
        {

        }

        /// <summary>
        /// The base is disposed first, then the loan link is dropped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Loan = null;
        }

        /// <summary>
        /// Takes Appraisal from the parent's parent element when that element is a cSchemeLTCF; if
        /// Appraisal is still null afterwards, it breaks under the debugger and throws, so
        /// initialisation cannot go on without an appraisal.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            if (parent.ParentElement is cSchemeLTCF schLtcf)
            {
                Appraisal = schLtcf.Appraisal;
            }

            if (Appraisal == null)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                throw new ArgumentException("I expected \"parent\" to be a cBusinessAppraisal.");
            }
        }


        /// <summary>
        /// Returns 0 when there is no item for the year; otherwise the loan's minimum repayment
        /// model picks the formula. In the default case, with month-1 sales 100, staircasing 20,
        /// sales receipts 150 and InitialLoanToValue 0.6, equity is 20 + (150 - 100) = 70 and the
        /// result is 100 + 70 * 0.6 = 142.
        /// </summary>
        public override decimal GetLoanToPayOffBasedOnSales(byte year)
        {
            ILTCFItemClassic item = this[year];
            if (item == null)
            {
                return 0;
            }
            else
            {
                MinRepaymentMethods method = Loan.MinimumRepaymentModel.GetValue();
                switch (method)
                {
                    case MinRepaymentMethods.CreditMonth1Sales:
                        return item.GetMonth1Sales();
                    case MinRepaymentMethods.DefaultToCreditMonth1Sales:
                        decimal result = 0m;
                        foreach (cUnitLTCF unitltcf in ValidUnits)
                        {
                            // Division binds before subtraction, so the unit's year is year minus
                            // (11 + offset) / 12 in whole years: offset 0 gives no shift, offsets
                            // 1 to 12 shift by one, and offset 13 shifts by two, so year 3 becomes
                            // unit year 1.
                            result += unitltcf.GetLoanToPayOffBasedOnSales((byte)(year - (11 + unitltcf.Unit.HandOverOffset) / 12)) * unitltcf.Unit.SafeUnits;
                        }
                        return result;
                    case MinRepaymentMethods.CreditInflatedEquity:
                        decimal results = 0m;
                        foreach (cUnitLTCF unitltcf in ValidUnits)
                        {
                            results += unitltcf.GetLoanToPayOffBasedOnInflatedEquity((byte)(year - (11 + unitltcf.Unit.HandOverOffset) / 12)) * unitltcf.Unit.SafeUnits;
                        }
                        // The scheme item's month-1 sales are added on top of the unit
                        // inflated-equity amounts, which use the same year shift as above.
                        return item.GetMonth1Sales() + results;
                    default:
                        decimal sales = item.GetMonth1Sales();
                        decimal staircasingReceipts = item.GetStaircasingReceipts();
                        decimal salesReceipts = item.GetSalesReceipts();
                        decimal equityAmount = staircasingReceipts + (salesReceipts - sales);
                        return sales + (equityAmount * InitialLoanToValue);
                }
            }
        }

        /// <summary>
        /// Sums unit values for the same year without any handover shift.
        /// </summary>
        public decimal GetLoanToPayOffBasedOnSales_OLD(byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unitltcf in ValidUnits)
            {
                result += unitltcf.GetLoanToPayOffBasedOnSales(year) * unitltcf.Unit.SafeUnits;
            }
            return result;
        }


        [PropID(5268)]
        [DefaultGenericType(typeof(cUnitLTCF))]
        public cUnitLTCFs Units { get; internal set; }

        /// <summary>
        /// Each enumeration re-filters a copy of Units taken with ToList, skipping null wrappers,
        /// units with no Unit and units that are not valid; the many sums over ValidUnits therefore
        /// each walk the list again.
        /// </summary>
        public IEnumerable<cUnitLTCF> ValidUnits
        {
            get
            {
                foreach (var unit in Units.ToList())
                {
                    if (unit != null && unit.Unit != null && unit.Unit.IsValid)
                    {
                        yield return unit;
                    }
                }
            }
        }

        /// <summary>
        /// Excluded from both XML and JSON serialisation.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(5260)]
        public override decimal OpeningLoan { get; set; }

        /// <summary>
        /// False whenever no loan is linked.
        /// </summary>
        public bool CrossSubsidy
        {
            get
            {
                bool result = false;
                if (Loan != null && Loan.CrossSubsidy)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// The new item is tagged with a fixed property id and given its year before it is
        /// returned.
        /// </summary>
        public override ILTCFItem CreateCashflowItem(cLTCFBase ltcf, byte year)
        {
            cLTCFItemLoan item = new cLTCFItemLoan(ltcf, 5597);
            item.Year.SetValue(year);
            return item;
        }

        public void SetLoan(cLoan loan)
        {
            Loan = loan;

        }

        /// <summary>
        /// InitialLoanToValue is the unit-weighted opening loan including sales divided by the
        /// unit-weighted market value less month-1 sales, and becomes 0 when Divide yields null.
        /// Two units with loan 80, value 200 and month-1 sales 40 give 160 / 320 = 0.5. Every item
        /// is then reset.
        /// </summary>
        internal void RecalculateStartOfYears()
        {
            InitialLoanToValue = ValidUnits.Sum(u => u.Unit.SafeUnits * u.Unit.AllocatedOpeningLoanIncSales).Divide(ValidUnits.Sum(u => u.Unit.SafeUnits * (u.Unit.MarketValue.GetValue() - u.Unit.Month1Sales))) ?? 0;

            foreach (ILTCFItemClassic item in InternalItems)
            {
                item.Reset();
            }


        }

        /// <summary>
        /// Name and repayment method are refreshed from the loan even when the rest is skipped;
        /// with fewer items than the year number the year is treated as not yet created.
        /// </summary>
        internal void RecalculateStartOfYear(byte year)
        {
            if (Loan != null)
            {
                Name.SetValue(Loan.Name);
                LoanRepaymentMethod = Loan.RepaymentMethod.GetValue();
            }

            if (InternalItems.Count < year)
            {
                return; // Not ready yet.
            }

            if (InternalItems.FirstOrDefault(i => i.GetYear() == year) is cLTCFItemLoan item)
            {
                item.Reset();

                // Month-1 sales count only units whose handover offset falls inside this year;
                // year 2 covers offsets 12 to 23.
                InitialLoanToValue = ValidUnits.Sum(u => u.Unit.SafeUnits * u.Unit.AllocatedOpeningLoanIncSales).Divide(ValidUnits.Sum(u => u.Unit.SafeUnits * (u.Unit.MarketValue.GetValue() - u.Unit.Month1Sales))) ?? 0;
                decimal month1sales = 0m;
                foreach (cUnitLTCF unit in ValidUnits)
                {
                    int handOverOffset = unit.Unit.HandOverOffset.GetValue();
                    if (handOverOffset >= (year - 1) * 12 && handOverOffset < year * 12)
                    {
                        month1sales += unit.Unit.SafeUnits * unit.Unit.Month1Sales;
                    }
                }
                item.Month1Sales.SetValue(month1sales);

                // Order matters: gross income sums the rent and income lines set before it, net
                // rent follows the cost and allowance lines, and the monthly rate must be set
                // before the annuity payment reads it.
                SetOpeningLoan(item, year);
                SetStartingBalance(item, year);
                SetCashflowYear(item, year);
                SetHandovers(item, year);

                //Correcting missing EndMonthlyCashflow arrays
                if (EndMonthlyCashflow == null)
                {
                    // EndMonthlyCashflow must exist before SetEndMonthlyCashflow adds into it
                    // below.
                    Recalculate();
                }

                SetGrossResidentialRent(item, year);
                SetGrossCommercialRent(item, year);
                SetTotalServiceCharges(item, year);
                SetGroundRents(item, year);
                SetOtherIncome(item, year);
                SetVoids(item, year);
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
                SetEndMonthlyCashflow(year);
                SetMonthlyInterestRate(item, year);
                SetAnnuityPayment(item, year);
            }
        }

        /// <summary>
        /// Adds each valid unit's net monthly amounts for the year into EndMonthlyCashflow; values
        /// accumulate, and Reset is what clears the array.
        /// </summary>
        private void SetEndMonthlyCashflow(int year)
        {
            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                SetTotalEndMonthlyCashflowForyear(year, unitLTCFs);
            }
        }

        /// <summary>
        /// Only the interest and capital repayment step runs mid-year.
        /// </summary>
        internal void RecalculateDuringYear(byte year)
        {
            if (InternalItems.FirstOrDefault(i => i.GetYear() == year) is cLTCFItemLoan item)
            {
                SetInterestAndCapitalLoanRepayment(item, year);
            }
        }

        /// <summary>
        /// Component receipts are set before SetReceipts and interest on balance before total
        /// income, so each total reads figures already written for this year.
        /// </summary>
        internal void RecalculateEndOfYear(byte year)
        {
            if (InternalItems.FirstOrDefault(i => i.GetYear() == year) is cLTCFItemLoan item)
            {
                SetOtherCapitalReceipts(item, year);

                SetSalesReceipts(item, year);

                SetStaircasingReceipts(item, year);

                SetGroundRentSalesReceipts(item, year);

                SetSetAside(item, year);

                SetReceipts(item, year);

                SetCapitalValue(item, year);

                SetInterestOnBalance(item, year);

                SetTotalIncome(item, year);

                if (item.ClosingLoan > 0 && Loan != null)
                {
                    // With InterestBeforeCrossSubsidy 1000, CrossSubsidy 5000, rate change 0.01
                    // and a year rate of 0.04, interest becomes 1000 - 5000 * 0.05 = 750; this
                    // only happens when the closing loan is positive and a loan is linked.
                    item.Interest.SetValue(item.InterestBeforeCrossSubsidy.GetValue() - (item.CrossSubsidy.GetValue() *
                        (Appraisal.LoanRateChange.GetValue() +
                        Loan.LoanRates.GetValueForYear(year))));
                }

                // Run after the interest override so the repayment total uses the adjusted
                // interest.
                SetLoanRepaymentTotal(item, year);
            }
        }

        /// <summary>
        /// Repeats the repayment, total income and repayment total steps so the closing loan uses
        /// the latest values; the closing loan precedes the cashflow, the cumulative balance
        /// follows it, and the deficit precedes the cumulative deficit.
        /// </summary>
        internal void RecalculateClose(byte year)
        {
            ILTCFItemClassic item = this[year];
            if (item == null)
            {
                return; // Not ready yet.
            }

            SetInterestAndCapitalLoanRepayment(item, year);

            SetTotalIncome(item, year);

            SetLoanRepaymentTotal(item, year);

            SetClosingLoan(item, year);

            SetCashflow(item, year);

            SetCumulativeBalance(item, year);

            SetNetRentReceiptsAndInterest(item, year);

            SetDeficit(item, year);

            SetCumulativeDeficit(item, year);

            // The item's own derived figures are computed last, from the values set above.
            item.CalculateMaximumLoan();

            item.CalculateHasBrokeEven();

            item.CalculateInterestCover();

            item.CalculateTotalExpenditure();

        }
        /// <summary>
        /// Yields are only set when the item for the year is a cLTCFItemLoan.
        /// </summary>
        internal void RecalculateYields(byte year)
        {
            if (this[year] is cLTCFItemLoan item)
            {
                SetGrossYieldOverMarketValue(item, year);

                SetGrossYieldOverTSC(item, year);

                SetGrossYieldOverAcquisition(item, year);

                SetNetYieldOverMarketValue(item, year);

                SetNetYieldOverTSC(item, year);

                SetNetYieldOverAcquisition(item, year);
            }
        }
        /// <summary>
        /// The phases must run in this order for each year because every phase reads values the
        /// earlier ones wrote into the same item.
        /// </summary>
        public void RecalculateYear(byte year)
        {
            RecalculateStartOfYear(year);
            RecalculateDuringYear(year);
            RecalculateEndOfYear(year);
            RecalculateClose(year);
            RecalculateYields(year);
        }

        /// <summary>
        /// Appraisal's top parent cast to cAppraisalSharedProperies; when the cast fails it breaks
        /// under the debugger and returns null.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        internal override cAppraisalSharedProperies TopLevelCashflow
        {
            get
            {
                cAppraisalSharedProperies item = Appraisal.TopParentElement as cAppraisalSharedProperies;
                if (item == null)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                }

                return item;

            }
        }

        /// <summary>
        /// After the base reset, missing monthly arrays are rebuilt, both arrays are cleared, and
        /// the start array is seeded again from every valid unit, so yearly steps that add into
        /// these arrays begin from a clean state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            //Correcting missing arrays
            if (StartMonthlyCashflow == null || EndMonthlyCashflow == null)
            {
                Recalculate();
            }



            if (StartMonthlyCashflow != null && EndMonthlyCashflow != null)
            {
                //Reset monthly cashflow
                StartMonthlyCashflow.Clear();
                EndMonthlyCashflow.Clear();

                //Init Arrays
                foreach (cUnitLTCF unitLTCFs in ValidUnits)
                {
                    InitialiseStartMonthlyCashflow(unitLTCFs.Unit);
                }
            }

            if (Appraisal != null)
            {
                // The long-term year start follows the appraisal's first handover date when an
                // appraisal is present.
                ltYearStart = Appraisal.FirstHandoverDate.GetValue();
            }

            // A year outside 2000 to 2100 is replaced by today's date.
            if (ltYearStart.Year < 2000 || ltYearStart.Year > 2100)
            {
                ltYearStart = DateTime.Today;
            }


        }
        #region Reset
        /// <summary>
        /// Seeds the start array for one unit: the opening loan excluding sales goes in as an
        /// outflow at the unit's long-term offset month, and initial sales come in from the
        /// occupancy offset month after that.
        /// </summary>
        private void InitialiseStartMonthlyCashflow(cUnitType unit)
        {
            //Add Opening balance of Loan to cashflow start to be as an outflow for annuity payment calculation
            int longTermOffset = GetLongTermOffset(unit);

            if (StartMonthlyCashflow.Length > longTermOffset)
            {
                StartMonthlyCashflow[longTermOffset] -= unit.AllocatedOpeningLoanExSales * unit.SafeUnits;
            }

            //Add receipts from sales
            if (unit.SalesPerMonth > 0)
            {
                int countAddedSales = 0;
                int numberOfMonths = 0;
                while (countAddedSales < unit.SafeUnits && numberOfMonths < StartMonthlyCashflow.Length)
                {
                    // Sales are released cumulatively as floor(SalesPerMonth * months so far),
                    // capped at the unit count. With 5 units at 2 a month the months receive 2, 2
                    // and 1; at 0.5 a month the first month gets none and the second gets 1.
                    int unitsToAdd = (int)Math.Min(unit.SafeUnits, Math.Floor(unit.SalesPerMonth * (numberOfMonths + 1))) - countAddedSales;
                    // A month past the end of the array is skipped but its units still count, and
                    // the loop also stops once the month count reaches the array length.
                    if (unitsToAdd > 0 && StartMonthlyCashflow.Length > longTermOffset + unit.OccupancyOffset.GetValue() + numberOfMonths)
                    {
                        StartMonthlyCashflow[longTermOffset + unit.OccupancyOffset.GetValue() + numberOfMonths] += unit.InitialSales.GetValue() * unitsToAdd;
                    }
                    countAddedSales += unitsToAdd;
                    numberOfMonths++;
                }
            }
            else if (StartMonthlyCashflow.Length > longTermOffset + unit.OccupancyOffset.GetValue())
            {
                // With no monthly sales rate, every unit's initial sale lands in the single
                // occupancy month.
                StartMonthlyCashflow[longTermOffset + unit.OccupancyOffset.GetValue()] += unit.InitialSales.GetValue() * unit.SafeUnits;
            }
        }
        /// <summary>
        /// Defers to the appraisal's own LTCF base so every cashflow uses the same offset.
        /// </summary>
        public override int GetLongTermOffset(IHandoverOffset unit)
        {
            return Appraisal.GetLTCFBase().GetLongTermOffset(unit);
        }
        #endregion
        /// <summary>
        /// Two contributions. From the development cashflow, a unit's share of the remaining
        /// balance to forecast is balance to forecast * unit balance / appraisal closing balance,
        /// and the unpaid part times the units goes to the year matching the whole years between
        /// handover and the latest date. For example, 600 * 100 / 1000 = 60 paid leaves 40 per
        /// unit, and a 14-month gap gives 14 / 12 = 1, so year 2.
        /// </summary>
        private void SetHandovers(cLTCFItemLoan item, byte year)
        {
            decimal handoverFromDevCashflow = 0m;
            decimal totalInitialSale = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                if (unit.Unit.Appraisal.DevCashflow.LatestDate.GetValue() is var latestDate && latestDate != null)
                {
                    decimal unitDevCashClosingBalance = unit.Unit.Appraisal.DevCashClosingBalance.GetValue();
                    if (!Converter.IsEquivalentTo(unitDevCashClosingBalance, 0))
                    {
                        decimal remainingBalanceToForecast=unit.Unit.Appraisal.TotalRemainingBalanceToForecast.GetValue();
                        decimal unitRemainingBalaceAtSchemeHandover = unit.Unit.DevCashClosingBalance.GetValue();
                        decimal unitAmountPaidOnTime= remainingBalanceToForecast * unitRemainingBalaceAtSchemeHandover / unitDevCashClosingBalance;
                        int difMonths=Converter.MonthsDifferenceStrict(unit.Unit.HandoverDate.GetValue(), latestDate.Value);
                        if (difMonths / 12 == year - 1)
                        {
                            handoverFromDevCashflow += unit.Unit.SafeUnits * (unitRemainingBalaceAtSchemeHandover - unitAmountPaidOnTime);
                        }
                    }
                }

                // Units handing over within this year also add their opening loan excluding sales
                // and their year-1 initial sales.
                if (GetLongTermOffset(unit.Unit) >= (year - 1) * 12 && GetLongTermOffset(unit.Unit) < year * 12)
                {
                    handoverFromDevCashflow += unit.Unit.AllocatedOpeningLoanExSales * unit.Unit.SafeUnits;
                    totalInitialSale += unit.Unit.GetInitialSalesAtYearX(1) * unit.Unit.SafeUnits;
                }
            }
            item.HandoverFromDevCashflow.SetValue(handoverFromDevCashflow);
            item.TotalInitialSale.SetValue(totalInitialSale);
        }

        /// <summary>
        /// Each of the yearly line setters below sums the matching unit array over the year through
        /// GetTotalForYear, weighted by the unit count.
        /// </summary>
        private void SetGrossResidentialRent(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.GrossResidentialRentArray);
            }
            item.GrossResidentialRent.SetValue(result);
        }

        private void SetGrossCommercialRent(cLTCFItemLoan item, byte year)
        {
            decimal result = 0;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.GrossCommercialRentArray);
            }
            item.GrossCommercialRent.SetValue(result);
        }

        /// <summary>
        /// A null array gives 0; year 1 covers indices 0 to 11, and months past the end of the
        /// array add nothing.
        /// </summary>
        private decimal GetTotalForYear(byte year, int unitCount, decimal[] array)
        {
            decimal result = 0m;
            if (array != null)
            {
                for (int i = 12 * (year - 1); i < 12 * year; i++)
                {
                    result += UpdateMonthlyCashflow(i, unitCount, array);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the unit count times the month's value, or 0 when the index is past the array
        /// end; it changes no state.
        /// </summary>
        decimal UpdateMonthlyCashflow(int monthIndex, int unitCount, decimal[] array)
        {
            decimal EndMonthlyCashflowForMonth = 0m;
            if (array.Length > monthIndex)
            {
                decimal output = unitCount * array[monthIndex];
                EndMonthlyCashflowForMonth += output;
            }
            return EndMonthlyCashflowForMonth;
        }

        private void SetTotalEndMonthlyCashflowForyear(int year, cUnitLTCF unitCashflow)
        {
            for (int i = 12 * (year - 1); i < 12 * year; i++)
            {
                SetTotalEndMonthlyCashflowForMonth(i, unitCashflow);
            }
        }

        /// <summary>
        /// Income arrays are added and void and cost arrays subtracted for one month, then the net
        /// amount times the unit count is added into EndMonthlyCashflow.
        /// </summary>
        private void SetTotalEndMonthlyCashflowForMonth(int monthIndex, cUnitLTCF unitCashflow)
        {
            int unitCount = unitCashflow.Unit.SafeUnits;

            decimal TotalAmount = 0m;

            TotalAmount += SafeArrayAccess(unitCashflow.GrossResidentialRentArray, monthIndex);
            TotalAmount += SafeArrayAccess(unitCashflow.GrossCommercialRentArray, monthIndex);
            TotalAmount += SafeArrayAccess(unitCashflow.TotalServiceChargesArray, monthIndex);
            TotalAmount += SafeArrayAccess(unitCashflow.OtherIncomeArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.VoidsArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.ManagingAgentArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.RSLManagementArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.MaintenenceArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.ServicesCostArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.ReinstatementCostArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.AnotherAllowanceArray, monthIndex);
            TotalAmount -= SafeArrayAccess(unitCashflow.MajorRepairsArray, monthIndex);

            decimal output = unitCount * TotalAmount;
            EndMonthlyCashflow[monthIndex] += output;
        }

        /// <summary>
        /// Gives 0 for a null array or an index past its end.
        /// </summary>
        private decimal SafeArrayAccess(decimal[] array, int index)
        {
            if (array != null && array.Length > index)
            {
                return array[index];
            }
            return 0;
        }

        private void SetTotalServiceCharges(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.TotalServiceChargesArray);
            }
            item.TotalServiceCharges.SetValue(result);
        }

        private void SetGroundRents(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.GroundRentsArray);
            }
            item.GroundRents.SetValue(result);
        }

        private void SetOtherIncome(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.OtherIncomeArray);
            }
            item.OtherIncome.SetValue(result);
        }

        private void SetVoids(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.VoidsArray);
            }
            // Voids are stored negated so SetGrossIncome can simply add every line; voids
            // totalling 300 are stored as -300.
            item.Voids.SetValue(-result);
        }

        private void SetGrossIncome(cLTCFItemLoan item, byte year)
        {
            item.GrossIncome.SetValue(item.GrossResidentialRent.GetValue() +
                                    item.GrossCommercialRent.GetValue() +
                                    item.TotalServiceCharges.GetValue() +
                                    item.GroundRents.GetValue() +
                                    item.OtherIncome.GetValue() +
                                    item.Voids.GetValue());
        }

        /// <summary>
        /// The cost lines here and below are stored as positive yearly totals.
        /// </summary>
        private void SetManagingAgent(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.ManagingAgentArray);
            }
            item.ManagingAgent.SetValue(result);
        }

        private void SetRSLManagement(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.RSLManagementArray);
            }
            item.RSLManagement.SetValue(result);
        }

        private void SetMaintenence(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.MaintenenceArray);
            }
            item.Maintenence.SetValue(result);
        }

        private void SetServicesCost(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.ServicesCostArray);
            }
            item.ServicesCost.SetValue(result);
        }

        private void SetReinstatementCost(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.ReinstatementCostArray);
            }
            item.ReinstatementCost.SetValue(result);
        }

        private void SetAnotherAllowance(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.AnotherAllowanceArray);
            }
            item.AnotherAllowance.SetValue(result);
        }

        private void SetMajorRepairs(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unit in ValidUnits)
            {
                result += GetTotalForYear(year, unit.Unit.SafeUnits, unit.MajorRepairsArray);
            }
            item.MajorRepairs.SetValue(result);
        }

        /// <summary>
        /// Rate choice: a year rate from the loan's rate table plus the appraisal's rate change
        /// when the table has entries; otherwise the appraisal's effective rate when APR equals 0;
        /// otherwise APR plus the change. A null APR does not equal 0, so it takes the last branch
        /// as 0 plus the change. Without a loan the rate is left unchanged.
        /// </summary>
        private void SetMonthlyInterestRate(cLTCFItemLoan item, byte year)
        {
            if (Loan != null)
            {
                decimal interestRate = 0m;
                if (Loan.LoanRates.Count > 0)
                {
                    interestRate = Loan.LoanRates.GetValueForYear(year) + Appraisal.LoanRateChange.GetValue();
                }
                else if (Loan.APR.GetValue() == 0)
                {
                    interestRate = Appraisal.GetEffectiveInterestRate(year);
                }
                else
                {
                    interestRate = (Loan.APR.GetValue() ?? 0m) + Appraisal.LoanRateChange.GetValue();
                }

                item.MonthlyInterestRate.SetValue(FinancialCalculations.Cashflow.GetMonthlyRate(interestRate));
            }
        }
        /// <summary>
        /// Only for full repayment on sales, it walks the year month by month from the negated
        /// opening loan: each month adds that month's start cashflow, takes a Pmt over the months
        /// left in the term and sums it, then grows the balance by one month's interest plus that
        /// payment. Otherwise the payment is 0.
        /// </summary>
        private void SetAnnuityPayment(cLTCFItemLoan item, byte year)
        {
            double result = 0;

            if (Loan != null && Loan.RepaymentMethod.GetValue() == LoanRepaymentMethods.FullRepaymentOnSales)
            {
                double openingLoan = -(double)item.OpeningLoan.GetValue();

                for (int i = 0; i < 12; i++)
                {
                    // For a 25-year term in year 1, the first month has 12 * 25 - 0 = 300 months
                    // left.
                    int numberOfMonthsLeft = 12 * (Loan.Term.GetValue() + 1 - year) - i;
                    if (numberOfMonthsLeft > 0)
                    {
                        openingLoan += (double)StartMonthlyCashflow[12 * (year - 1) + i];
                        double payment = Microsoft.VisualBasic.Financial.Pmt((double)item.MonthlyInterestRate.GetValue(), (double)numberOfMonthsLeft, openingLoan, 0.0, Microsoft.VisualBasic.DueDate.EndOfPeriod);
                        result+=payment;
                        openingLoan *= (1+(double)item.MonthlyInterestRate.GetValue());
                        openingLoan += payment;
                    }
                    else
                    {
                        // Once the term has run out, the whole result is replaced, not added to,
                        // by a twelfth of the opening loan.
                        result = (double)item.OpeningLoan.GetValue() / 12;
                    }
                }
            }
            item.AnnuityPayment.SetValue(Converter.AsDecimal(result));

        }
        /// <summary>
        /// Stays 0 unless the appraisal has a capital receipt list; the amounts themselves come
        /// from the unit arrays.
        /// </summary>
        private void SetOtherCapitalReceipts(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;

            if (Appraisal.CapitalReceiptList != null)
            {
                foreach (cUnitLTCF unitLTCFs in ValidUnits)
                {

                    for (int i = (year - 1) * 12; i < year * 12; i++)
                    {
                        if (unitLTCFs.OtherCapitalReceiptsArray != null && unitLTCFs.OtherCapitalReceiptsArray.Length > i)
                        {
                            result += unitLTCFs.Unit.SafeUnits * unitLTCFs.OtherCapitalReceiptsArray[i];
                        }
                    }
                }
            }
            item.OtherCapitalReceipts.SetValue(result);
        }

        private void SetSalesReceipts(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                if (unitLTCFs.SalesReceiptsArray != null)
                {
                    for (int i = (year - 1) * 12; i < year * 12; i++)
                    {
                        if (unitLTCFs.SalesReceiptsArray.Length > i)
                        {
                            result += unitLTCFs.Unit.SafeUnits * unitLTCFs.SalesReceiptsArray[i];
                        }
                    }
                }
            }
            item.SalesReceipts.SetValue(result);
        }

        private void SetStaircasingReceipts(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                for (int i = (year - 1) * 12; i < year * 12; i++)
                {
                    if (unitLTCFs.StaircasingReceiptsArray != null && unitLTCFs.StaircasingReceiptsArray.Length > i)
                    {
                        result += unitLTCFs.Unit.SafeUnits * unitLTCFs.StaircasingReceiptsArray[i];
                    }
                }
            }
            item.StaircasingReceipts.SetValue(result);
        }

        private void SetGroundRentSalesReceipts(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                for (int i = (year - 1) * 12; i < year * 12; i++)
                {
                    if (unitLTCFs.GroundRentSalesReceiptsArray != null && unitLTCFs.GroundRentSalesReceiptsArray.Length > i)
                    {
                        result += unitLTCFs.Unit.SafeUnits * unitLTCFs.GroundRentSalesReceiptsArray[i];
                    }
                }
            }
            item.GroundRentSalesReceipts.SetValue(result);
        }

        /// <summary>
        /// Weighted by the raw Units value rather than SafeUnits, so units with a null count are
        /// skipped; each month's amount is also subtracted from EndMonthlyCashflow, so running this
        /// twice between resets subtracts twice.
        /// </summary>
        private void SetSetAside(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;

            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                if (unitLTCFs.Unit.Units.GetValue() != null && unitLTCFs.SetAsideReceiptsArray != null)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        int monthIndex = 12 * (year - 1) + i;
                        if (monthIndex < unitLTCFs.SetAsideReceiptsArray.Length)
                        {
                            decimal output = unitLTCFs.Unit.Units.GetValue().Value * unitLTCFs.SetAsideReceiptsArray[monthIndex];
                            EndMonthlyCashflow[monthIndex] -= output;
                            result += output;
                        }
                    }
                }
            }

            item.SetAsideReceipts.SetValue(result);
        }

        /// <summary>
        /// Only units that have an item for this year add their capital value.
        /// </summary>
        private void SetCapitalValue(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            foreach (cUnitLTCF unitLTCFs in ValidUnits)
            {
                if (unitLTCFs[year] is ILTCFItemClassic unitItem)
                {
                    result += unitItem.GetCapitalValue() * unitLTCFs.Unit.SafeUnits;
                }
            }
            item.CapitalValue.SetValue(result);

        }

        /// <summary>
        /// Previous year's cumulative balance times the loan's surplus rate as stored; it is 0 for
        /// the first year, with no loan, or when the rate is null.
        /// </summary>
        private void SetInterestOnBalance(cLTCFItemLoan item, byte year)
        {
            decimal result = 0m;
            decimal? interestRate = Loan?.InterestRateOnSurpluses.GetValue();
            if (interestRate.HasValue && item.Previous != null)
            {
                result = item.Previous.GetCumulativeBalance() * interestRate.Value;
            }
            item.InterestOnBalance.SetValue(result);
        }

        /// <summary>
        /// Gross yields divide gross income by inflated market value, total scheme cost or
        /// acquisition cost, giving 0 when Divide yields null.
        /// </summary>
        private void SetGrossYieldOverMarketValue(cLTCFItemLoan item, byte year)
        {
            item.GrossYieldOverMarketValue.SetValue(item.GrossIncome.GetValue().Divide(Appraisal.GetInflatedMarketValue(year)) ?? 0);
        }

        private void SetGrossYieldOverTSC(cLTCFItemLoan item, byte year)
        {
            item.GrossYieldOverTSC.SetValue(item.GrossIncome.GetValue().Divide(Appraisal.TotalSchemeCost.GetValue()) ?? 0);
        }

        private void SetGrossYieldOverAcquisition(cLTCFItemLoan item, byte year)
        {
            item.GrossYieldOverAcquisition.SetValue(item.GrossIncome.GetValue().Divide(Appraisal.TotalAcqCost.GetValue()) ?? 0);
        }

        /// <summary>
        /// Net yields divide net rent by the same three bases, with the same 0 fallback.
        /// </summary>
        private void SetNetYieldOverMarketValue(cLTCFItemLoan item, byte year)
        {
            item.NetYieldOverMarketValue.SetValue(item.NetRent.GetValue().Divide(Appraisal.GetInflatedMarketValue(year)) ?? 0);
        }

        private void SetNetYieldOverTSC(cLTCFItemLoan item, byte year)
        {
            item.NetYieldOverTSC.SetValue(item.NetRent.GetValue().Divide(Appraisal.TotalSchemeCost.GetValue()) ?? 0);
        }

        private void SetNetYieldOverAcquisition(cLTCFItemLoan item, byte year)
        {
            item.NetYieldOverAcquisition.SetValue(item.NetRent.GetValue().Divide(Appraisal.TotalAcqCost.GetValue()) ?? 0);
        }

        /// <summary>
        /// After deserialisation the loan is linked again by an exact name match, falling back to a
        /// loan whose name is equivalent to "Other"; it stays null when neither exists.
        /// </summary>
        public override void saxFinishDeferredSerialisation()
        {
            base.saxFinishDeferredSerialisation();
            Loan = Appraisal.Loans.FirstOrDefault(ll => ll.Name.GetValue() == Name.GetValue());
            if (Loan == null)
            {
                Loan = Appraisal.Loans.FirstOrDefault(ll => ll.Name.GetValue().IsEquivalentTo("Other", StringComparison.InvariantCulture));
            }

        }

        /// <summary>
        /// The IRR covers every valid unit up to its full discount period, dated from the first
        /// handover date.
        /// </summary>
        public override void CalculateIRR()
        {
            IRR = CalculateIRR(null, ValidUnits.Select(unit => unit.Unit), Appraisal.FirstHandoverDate.GetValue());
        }

        /// <summary>
        /// No units gives null, and a single unit returns its own handover IRR directly without the
        /// MaxIRR check. Several units have their cashflows merged and solved, and a result beyond
        /// plus or minus MaxIRR, or any exception, gives null.
        /// </summary>
        public static decimal? CalculateIRR(int? years, IEnumerable<cUnitType> unitList, DateTime targetDate)
        {
            decimal? result;
            if (unitList.Count() == 0)
            {
                result = null;
            }
            else if (unitList.Count() == 1) { return unitList.First().UnitIRRAtSchemeHandover.GetValue(); }
            else
            {
                try
                {
                    FinancialCalculations.Cashflow flow = new FinancialCalculations.Cashflow();
                    foreach (var unit in unitList)
                    {
                        MergeUnitIRRCashflow(years, flow, unit);
                    }
                    decimal? output = flow.IRR(targetDate);
                    if (output > cBusinessAppraisal.MaxIRR || output < -cBusinessAppraisal.MaxIRR)
                    {
                        result = null;
                    }
                    else { result = output; }
                }
                catch (Exception ex)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                    ex.Writeline();
                    result = null;
                }
            }
            return result;
        }

        private static void MergeUnitIRRCashflow(int? years, FinancialCalculations.Cashflow cashflow, cUnitType unit)
        {
            // Each unit's net rents up to its NPV end date are scaled by its unit count.
            cashflow.Merge(unit.NetRentList, unit.GetNPVEndDate(years), unit.SafeUnits, unit.Appraisal.TennantPaysAtEndOfMonth ? new TimeSpan?(new TimeSpan(30, 0, 0, 0, 0)) : null);  //Ths is to enter the actual monthly value as a lump sum at the start of the month - rather than the end.
            // The opening loan including sales goes in as an outflow on the handover date.
            cashflow.AddFlow(unit.HandoverDate.GetValue(), -unit.AllocatedOpeningLoanIncSales * unit.SafeUnits);
            AddCapitalReciptsToIRRCashflow(years, cashflow, unit);
            // The asset value is added for a full-period IRR, or for a rolling one when the
            // configuration asks for it.
            if (years == null || cAppraisalSharedProperies.Configuration.AddAssetValueToRollingNPV)
            {
                AddAssetValueToIRRCashflow(years, cashflow, unit);
            }
        }

        /// <summary>
        /// This adds the asset value to the cashflow.
        /// </summary>
        /// <param name="years"></param>
        /// <param name="cashflow"></param>
        /// <param name="unit"></param>
        private static void AddAssetValueToIRRCashflow(int? years, FinancialCalculations.Cashflow cashflow, cUnitType unit)
        {
            // A null years uses the unit's discount period; the inflated year-1 asset value plus
            // residual value, times the units, is dated one day before that many years after
            // handover.
            int numberOfYears = years ?? unit.DiscountPeriod.GetValue();
            DateTime assetValueDate = unit.HandoverDate.GetValue().AddYears(numberOfYears);
            decimal assetValue = unit.Appraisal.Inflate(unit.AssetValueAtYear1.GetValue() ?? 0, unit.AssetValueInflationRate.GetValue(), (short)numberOfYears);
            assetValue += unit.ResidualValue.GetValue();
            cashflow.AddFlow(assetValueDate.AddDays(-1), assetValue * unit.SafeUnits);
        }

        /// <summary>
        /// The return ends the whole loop at the first receipt dated on or after the NPV end date,
        /// so no receipt listed after it is added, whatever its date; zero receipts are skipped.
        /// </summary>
        private static void AddCapitalReciptsToIRRCashflow(int? years, FinancialCalculations.Cashflow cashflow, cUnitType unit)
        {
            if (unit.CapitalReceiptList != null)
            {
                foreach (var cr in unit.CapitalReceiptList)
                {

                    //IMPORTANT! This will return the capital receipt to date X if the current using date
                    // for unit IRRs is date X!! It may well be a problem also!
                    if (cr.Key >= unit.GetNPVEndDate(years))
                    {
                        return;
                    }
                    if (cr.Value != 0) { cashflow.AddFlow(cr.Key, cr.Value * unit.SafeUnits); }
                }
            }
        }
    }
}
