using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Interfaces;
using ProValCashflow;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, IHaveAppraisal,IHasCashflow
    {
        public ThreadSafeLinkedList<string> _LoansList = new ThreadSafeLinkedList<string>();

        public List<cBRMA> AllBRMAs = new List<cBRMA>();

        private const int DEFAULT_FINANCIAL_YEAR_START_MONTH = 4;

        /// <summary>
        /// Holds the pool of jobs that should be execute right after deserialisation
        /// </summary>
        protected JobPool jobPool;

        /// <summary>
        /// Flag to indicate if this appraisal & its summary is allowed to load the manual spreading
        /// </summary>
        /// <remarks>
        /// Even if this flag is true, we should make sure that we've deserialised from XML & that the manual spreading hasn't already been loaded
        /// </remarks>
        public volatile bool CanLoadManualSpreading = false;

        /// <summary>
        /// Flag to indicate that this appraisal has finished everything that the derserialisation tasks should do for it.
        /// </summary>
        public volatile bool HasFinishedDeserialising = false;

        /// <summary>
        /// Flag to indicate that this appraisal has done the manual spreading
        /// </summary>
        public volatile bool ManualSpreadingLoaded = false;

        /// <summary>
        /// Flag to indicate that this appraisal has loaded its summary items
        /// </summary>
        public bool SummaryItemsLoaded = false;

        #region NPV Calculations

        private Answer<decimal> _NPVatFirstHandover;
        private Answer<decimal> _NetPresentValueAppraisal;
        private Answer<decimal> _GrossArea;

        #endregion NPV Calculations

        private IEnumerable<ISummaryItem> appraisalSummaryItems;
        private IEnumerable<ISummaryItem> productsSummaryItems;
        private IEnumerable<ISummaryItem> sectionESummaryItems;
        private bool? _showAllLoans;
        protected ThreadSafeLinkedList<IProductType> productTypeCollection;
        protected ThreadSafeLinkedList<string> fundingSourceCollection;
        private static MethodInstance productSummaryCalculatorMethod;
        protected JobPool savePool;
        protected bool isUserGrossComArea;
        protected bool isUserGrossResArea;
        private bool loaded;
        private IEditableAppraisal _Appraisal;
        protected volatile bool quit;
        protected string originalXml;
        public bool DisableSaving;

        public abstract void CalculateTotalInterest();

        protected abstract IEnumerable<cCostBase> GetAllAcquisitionCosts();

        protected abstract IEnumerable<cCostBase> GetAllWorksCosts();

        protected abstract IEnumerable<cCostBase> GetAllFees();

        protected abstract IEnumerable<cCostBase> GetAllOtherCosts();

        protected abstract bool GetCanSpreadFeesManually();

        [DependsOn(5312, 5042)]
        [Affects(5430)]    // YEAR 1 DEPRECIATION
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateYear1Depreciation()
        {
            // With PRA switched off the answer is left as it was; nothing is written.
            if (!Configuration.UsePRA) return;

            decimal sum = 0;
            foreach (var unit in this.ValidUnits)   // unit of currency
            {
                // Each unit type's per-unit figure is scaled by its unit count, e.g. 3 units at
                // 1,000 add 3,000.
                sum += unit.SafeUnits * unit.Year1Depreciation.GetValue();
            }
            this.Year1Depreciation.SetValue(sum);
        }

        #region IRR Less RPI Target Calculations

        [DependsOn(5531)]
        [DependsOn(5387)]
        [Affects(5436)]    // IRR Less RPI
        public void CalculateIRRLessRPI()
        {
            // For example an IRR of 0.07 against a base rate of 0.03 gives 0.04.
            this.IRRLessRPI.SetValue(this.IRR.GetValue() - this.BaseRate.GetValue());
        }
        #endregion IRR Less RPI Target Calculations

        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5043)]
        [Affects(5431)]    // PRA IN YEAR 1
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateYear1PRA()
        {
            if (!Configuration.UsePRA) return;
            this.Year1PRA.SetValue(GetYear1PRA(this.ValidUnits));
            this.GetLTCF().CalculatePRA();
        }

        public decimal GetYear1PRA(IEnumerable<cUnitType> units)
        {
            // Returns 0 rather than a sum when PRA is off, so callers always get a number.
            if (!Configuration.UsePRA) return 0;
            decimal Year1PRA = 0;
            foreach (var unit in units)  // unit of currency
            {
                Year1PRA += unit.SafeUnits * unit.Year1PRA.GetValue();
            }
            return Year1PRA;
        }

        /// <summary>
        ///  by Summary Product
        ///  Calculate the number of years that are in deficit, across the 100-year PRA stream over which Revenue exceeds PRA + Depreciation.
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5041)]
        [DependsOn(5312, 5051)]
        [Affects(5433)]    // PRA YEARS IN DEFICIT
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculatePRAYearsInDeficit()
        {
            if (!Configuration.UsePRA) return;
            int deficitYearCount, peakDeficitYear;
            // Count and peak year come from the same pass, so the two answers always describe the
            // same stream.
            GetPRAYearsInDeficit(this.ValidUnits, out deficitYearCount, out peakDeficitYear);
            this.PRAYearsInDeficit.SetValue(deficitYearCount);
            this.PRAPeakDeficitYear.SetValue(peakDeficitYear);
        }

        internal static int GetPRAYearsInDeficit(IEnumerable<cUnitType> unitSet, out int countDeficitYears, out int peakDeficitYear)
        {
            int StartYear = 0; // this variable not used
            // A standalone summary object is built only to run the surplus and deficit count over
            // the given units; the start year it also returns is dropped.
            var summaryData = new cUnitSummaryData(null, -1, null);
            summaryData.CalculatePRASurplusAndDeficitYears(unitSet, out countDeficitYears, out StartYear, out peakDeficitYear);
            return countDeficitYears;
        }

        [DependsOn(6345)]      // PRA Investment Surplus
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateInvestmentSurpluses()
        {
            if (!Configuration.UsePRA) return;
            // Runs over AllUnits, not ValidUnits, so every unit type gets its own figures even
            // where it is left out of the scheme totals.
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateInvestmentSurplus();
                unit.CalculateNetMargin();
            }
            return;
        }

        [DependsOn(5803)]      // YEARS REQUIRED TO REACH THE INVESTMENT TARGET OVER WHICH THERE IS REVENUE IN EXCESS OF THE CASHFLOWS AS HELD ON THIS SCREEN
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateDepreciationDetails()
        {
            if (!Configuration.UsePRA) return;
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateDepreciationDetails();
                unit.CalculateInvestmentShortfallAtTargetPRA();
                unit.CalculateInvestmentShortfallAtTargetPRADeficitYears();
            }
        }

        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6195)]   // Investment Surplus/(Shortfall) for Products
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateInvestmentSurplus()
        {
            if (!Configuration.UsePRA) return;
            this.InvestmentSurplus.SetValue(GetInvestmentSurplus(this.ValidUnits));
        }

        public decimal GetInvestmentSurplus(IEnumerable<cUnitType> units)
        {
            if (!Configuration.UsePRA) return 0;
            decimal InvestmentSurplus = 0;
            // Each summary item's title selects the units whose product type equals it. A unit
            // whose product type matches no title adds nothing, and a title listed twice counts
            // its units twice.
            foreach (var suma in ProductsSummaryItems)
            {
                decimal prod =
                    cUnitSummaryData.CalculateSummary_InvestmentSurplus(units.Where(unit => unit.DrabetroProductType.GetValue() == (string)suma.Title)).GetValueOrDefault();
                InvestmentSurplus += prod;
            }
            return InvestmentSurplus;
        }

        [DependsOn(5387)]
        [Affects(6193)]   // REAL IRR
        public void CalculateRealIRR()
        {
            // All unit types, as with the PRA per-unit figures above.
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateRealIRR();
            }
        }


        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6199)]
        [Affects(6347)]   // NPV AT TARGET IRR
        public void CalculateNPVAtTargetIRR()
        {
            decimal add = 0m;
            foreach (cUnitType u in this.ValidUnits)
            {
                // A unit type with no NPV counts as zero; the rest are weighted by unit count.
                add += u.NPVAtTargetIRR.GetValue().GetValueOrDefault() * (decimal)u.SafeUnits;
            }
            this.NPVAtTargetIRR.SetValue(add);
        }

        /// <summary>
        /// For PRA (which DRABETRO calls 'Grow to Sell'):
        /// NPV Breakeven uses Residual Loan instead of Peak Cumulative Debt.
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6197)]
        public void CalculateResidualLoan()
        {
            decimal add = 0m;
            foreach (cUnitType u in this.ValidUnits)
            {
                add += u.ResidualLoan.GetValue() * (decimal)u.SafeUnits;
            }
            this.ResidualLoan.SetValue(add);
        }

        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculatePRA()
        {
            if (!Configuration.UsePRA) return;

            // Calculate the full PRA stream:
            foreach (cUnitType u in this.ValidUnits)
            {
                u.CalculatePRADetails();        // run this first
            }
            for (byte i = 1; i < 100; i += 1)
            {
                this.CalculatePRA(i);
            }
        }

        /// <param name="year">cashflow year number</param>
        private void CalculatePRA(byte year)
        {
            if (!Configuration.UsePRA) return;
        }

        /// <summary>
        /// For PRA (which DRABETRO calls 'Grow to Sell')
        /// 
        /// Investment Shortfall is the portion of the residual loan not met by Revenue in excess of Costs.
        /// Therefore Investment Shortfall = Peak debt * (Years in Deficit / 100).
        /// For example, given a peak debt of £1,254,230 and 11 years in deficit, the Investment Shortfall will be £137,967.30.
        /// 
        /// This method uses saved input data -- if you have edited data
        /// on any screens you should call Cashflow.calcCalculate() before calling this method.
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6196)]
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateInvestmentShortfall()
        {
            if (!Configuration.UsePRA) return;
            decimal shortfall = this.GetInvestmentShortfall(this.ValidUnits);
            this.InvestmentShortfall.SetValue(shortfall);
        }

        public decimal GetInvestmentShortfall(IEnumerable<cUnitType> units)
        {
            if (!Configuration.UsePRA) return 0;
            decimal InvestmentShortfall = 0;
            foreach (cUnitType u in units)
            {
                // The total is the sum of per-unit shortfalls times unit counts; a missing
                // shortfall counts as zero.
                InvestmentShortfall += u.InvestmentShortfall.GetValue().GetValueOrDefault() * (decimal)u.SafeUnits;
            }
            return InvestmentShortfall;
        }

        /// <summary>
        /// For PRA (which DRABETRO calls 'Grow to Sell')
        /// 
        /// Recoverable Grant is the amount of grant recoverable in PRA. Where an appraisal does not meet the relevant PRA stress test, the grant is recoverable to the extent that the scheme can recover the grant taking into account revenue that is in excess of revenue required to meet the relevant PRA stress test.  If Recoverable Grant is reached in the refined PRA stream then grant is added back to Revenue Available for Debt Service, that is, we assume the grant is repaid. So this is a real cash receipt.
        /// 
        /// Recoverable Grant is to be calculated by schemeSummaryProduct. (That is, Social Housing and Market Sale recoverable grant amounts are calculated separately).
        /// 
        /// This calculation is not subject to Scheme Summary information, unlike the PRA information that identifies the number of years in deficit and the peak deficit year.
        /// 
        /// This method uses saved input data -- if you have edited data
        /// on any screens you should call Cashflow.calcCalculate() before calling this method.
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6194)]
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.PRAStress)]
        public void CalculateRecoverableGrant()
        {
            if (!Configuration.UsePRA) return;
            decimal grant = 0;
            // for each unit type: sum up the individual unit amounts
            foreach (cUnitType u in this.ValidUnits)
            {
                grant += u.RecoverableGrant.GetValue() * (decimal)u.SafeUnits;
            }
            // set the appraisal value:
            this.RecoverableGrant.SetValue(grant);
        }

        #region Net Margin

        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6192)]    // PRODUCT/TOTAL NET MARGIN
        public void CalculateNetMargin() {
            decimal? netMarginTotal = null;
            // Any exception from the summary leaves the net margin as null rather than stopping
            // the calculation run.
            try
            {
                 netMarginTotal = CalculateSummary_SalesMargin(this.ValidUnits);
            }
            catch (Exception e)
            {
                netMarginTotal = null;
            }

            this.NetMargin.SetValue(netMarginTotal);
        }

        public static decimal? CalculateSummary_CashMarkup(IEnumerable<cUnitType> units)
        {
            decimal? cashMarkup = null;

            // No units gives null, not zero, so an empty set stays distinguishable from a zero
            // markup.
            if (!units.Any()) return null;

            decimal totalRevenue = 0;
            decimal totalPrice = 0;
            decimal totalSubsidy = 0;

            // Only a set made wholly of shared-equity units gets a markup; any other mix returns
            // null.
            if (units.All(unit => unit.IsSharedEquity))
            {
                foreach (var unit in units)
                {
                    // A unit type with nothing sold at outset adds neither revenue, subsidy nor
                    // cost.
                    if (unit.SalesPercentAtOutset.GetValue() > 0)
                    {
                        // ?? binds looser than *, so a null in any factor makes the whole term 0
                        // instead of making the total null.
                        totalRevenue +=
                            unit.SafeUnits * unit.SalesPercentAtOutset.GetValue()
                                * unit.MarketValue.GetValue() ?? 0;

                        totalSubsidy +=
                            unit.SafeUnits * unit.TotalSubsidy.GetValue();

                        totalPrice +=
                            unit.SafeUnits * unit.TotalSchemeCost.GetValue();
                    }
                }

                // Markup is (revenue + subsidy - cost) / cost, e.g. 300,000 + 50,000 - 300,000
                // over 300,000 gives about 0.167; zero cost gives null.
                if (totalPrice == 0) return null;
                cashMarkup = Converter.Divide(totalRevenue + totalSubsidy - totalPrice, totalPrice);
            }

            return cashMarkup;
        }

        [SummaryMethod]
        public static decimal? CalculateSummary_SalesMargin(IEnumerable<cUnitType> units)
        {
            decimal? salesMargin = null;
            if (!units.Any()) return null;

            decimal totalRevenue = 0;
            decimal totalPrice = 0;

            foreach (var unit in units)
            {
                // Only unit types with initial sales take part.
                if (unit.InitialSales.GetValue() > 0)
                {
                    // As in the markup, a null market value makes this unit type's revenue 0.
                    totalRevenue += unit.SafeUnits * unit.MarketValue.GetValue() ?? 0;
                    totalPrice += (unit.SafeUnits * unit.TotalSchemeCost.GetValue());
                }
            }
            // Margin is (revenue - cost) / revenue, e.g. 200,000 - 150,000 over 200,000 gives
            // 0.25. Zero revenue, including when no unit type has initial sales, gives null.
            if (totalRevenue == 0) return null;
            salesMargin = Converter.Divide(totalRevenue - totalPrice, totalRevenue);

            return salesMargin;
        }

        #endregion Net Margin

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

        #region Scheme-Unit Type Calculations

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6086)]
        [DependsOn(5312, 6223)]
        [Affects(5876)]      // TOTAL PERSONS
        public virtual void CalculateTotalPersons()
        {
            int total = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                // Unit types with no unit count are skipped; a missing persons figure counts as
                // zero.
                if (u.Units.GetValue().HasValue)
                {
                    total += (u.Persons.GetValue() * u.Units.GetValue().Value).GetValueOrDefault();
                }
            }
            this.TotalPersons.SetValue(total);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6013)]
        [DependsOn(5312, 6223)]
        [Affects(5860)]      // TOTAL HABITABLE ROOMS
        public virtual void CalculateTotalHabRooms()
        {
            int total = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                total += u.SafeUnits * u.HabitableRooms.GetValue();
            }
            this.TotalHabRooms.SetValue(total);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6049)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6358)]
        [Affects(5871)]      // TOTAL MARKET SALES VALUE
        public virtual void CalculateTotalMarketSalesValue()
        {
            decimal total = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                if (u.Units.GetValue().HasValue)
                {
                    // A missing market value counts as zero.
                    total += u.MarketValue.GetValue().GetValueOrDefault() * (decimal)u.Units.GetValue().Value;
                }
            }
            this.TotalMarketSalesValue.SetValue(total);
        }

        [DependsOn(5312, 5090)]
        [DependsOn(5312, 6223)]
        [Affects(5498)]      // GROSS AREA
        public virtual void CalculateGrossArea()
        {
            this.CalculateGrossResFloorArea();
            this.CalculateGrossComFloorArea();
            this.GrossArea.SetValue(this.GetGrossArea());
        }

        [DependsOn(5748)]
        [Affects(5075)]      // LONG TERM CASHFLOW START
        public void CalculateLongTermCashflowStart()
        {
            // With no handover date, or one at either DateTime limit, the start falls back to
            // today; this also keeps AddMonths from throwing on DateTime.MaxValue.
            DateTime start = this.SchemeHandoverDate.GetValue() ?? DateTime.Today;
            if (start == DateTime.MinValue || start == DateTime.MaxValue)
            {
                start = DateTime.Today;
            }
            // The start is one calendar month after handover; AddMonths clamps the day, so 31
            // January gives the last day of February.
            this.LongTermCashflowStart.SetValue(start.AddMonths(1));
        }

        [DependsOn(5075)]
        [Affects(5076)]      // LONG TERM CASHFLOW END
        public void CalculateLongTermCashflowEnd()
        {
            // The end is MAX_LTCF_YEARS after the start on the same day and month, except that 29
            // February becomes 28 February in a non-leap target year.
            DateTime end = this.LongTermCashflowStart.GetValue().AddYears(Helper.MAX_LTCF_YEARS);
            if (end == DateTime.MinValue)
            {
                end = DateTime.Today;
            }
            this.LongTermCashflowEnd.SetValue(end);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5997)]
        [DependsOn(5312, 5090)]
        [Affects(5500)]    // GROSS COM FLOOR AREA
        public void CalculateGrossComFloorArea()
        {
            this.GrossComFloorArea.SetValue(this.GetCommercialFloorArea(true));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5997)]
        [DependsOn(5312, 5090)]
        [Affects(5502)]      // GROSS RES FLOOR AREA
        public void CalculateGrossResFloorArea()
        {
            this.GrossResFloorArea.SetValue(this.GetResidentialFloorArea(true));
        }

        /// <summary>
        /// Calculate the Average OnCostAllowance across all the units types in the scheme
        /// Updated Weighting math for 3.1.3
        /// </summary>
        [DependsOn(5841)]
        [DependsOn(6)]
        [Affects(5)]
        public void CalculateAverageOnCostAllowance()
        {
            // Only unit types with a non-zero on-cost allowance carry weight, each weighted by its
            // acquisition and works cost times its unit count; e.g. 20,000 of standard on-costs
            // over a weighted 400,000 gives 0.05.
            decimal units = UnitTypes.Where(unit => unit.OnCostAllowance.GetValue() != 0).Sum(unit => unit.TotalAcqWksCost.GetValue() * (Decimal)unit.SafeUnits);

            this.AverageOnCostAllowance.SetValue(Converter.Divide(this.TotalStandardOnCosts.GetValue(), units));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6838)]
        [DependsOn(5312, 6223)]
        [Affects(6)]   // Total Standard OnCosts
        public void CalculateTotalStandardOnCosts()
        {
            decimal sum = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                // The totals below follow the same pattern: per-unit value times SafeUnits, over
                // valid units only.
                sum += u.SafeUnits * u.StandardOnCosts.GetValue();
            }
            this.TotalStandardOnCosts.SetValue(sum);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6839)]
        [DependsOn(5312, 6223)]
        [Affects(7)]   // Total Discount OnCosts
        public void CalculateTotalDiscountOnCosts()
        {
            decimal sum = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                sum += u.SafeUnits * u.DiscountOnCosts.GetValue();
            }
            this.TotalDiscountOnCosts.SetValue(sum);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6840)]
        [DependsOn(5312, 6223)]
        [Affects(8)]   // Total Notional Scheme Cost
        public void CalculateTotalNotionalSchemeCost()
        {
            decimal sum = 0;
            foreach (cUnitType u in this.ValidUnits )
            {
                sum += u.SafeUnits * u.NotionalSchemeCost.GetValue();
            }
            this.TotalNotionalSchemeCost.SetValue(sum);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6841)]
        [DependsOn(5312, 6223)]
        [Affects(9)]   // Total OnCost Surplus
        public void CalculateTotalOnCostSurplus()
        {
            decimal sum = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                sum += u.SafeUnits * u.OnCostSurplus.GetValue();
            }
            this.TotalOnCostSurplus.SetValue(sum);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6842)]
        [DependsOn(5312, 6223)]
        [Affects(10)]   // Actual OnCosts
        public void CalculateActualOnCosts()
        {
            decimal sum = 0;
            foreach (cUnitType u in this.ValidUnits)
            {
                sum += u.SafeUnits * u.ActualOnCosts.GetValue();
            }
            this.ActualOnCosts.SetValue(sum);
        }


        [DependsOn(5312)]
        [DependsOn(5312, 6208)]
        [DependsOn(5312, 6223)]
        [Affects(5531)]   // IRR
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.FinalYearSurplusInNPV)]
        public void CalculateIRR()
        {
            // Per-unit cashflows and the long-term cashflow are alternative sources; the early
            // return keeps the second from overwriting the first.
            if (UseCashflowForNpvCalculations)
            {
                this.IRR.SetValue(cUnitSummaryData.GetIRRFromUnitCashflows(this.ValidUnits, this.FirstHandoverDate.GetValue()));
                return;
            }
            this.GetLTCF().CalculateIRR();
            IRR.SetValue(this.GetLTCF().IRR);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6208)]
        [DependsOn(5312, 6223)]
        [Affects(5532)]  //NPV Breakeven Year
        public void CalculateNPVBreakevenYear()
        {
            if (UseCashflowForNpvCalculations)
            {
                this.NPVBreakevenYear.SetValue(cUnitSummaryData.GetNPVBreakevenFromUnitCashflows(this.ValidUnits, this.FirstHandoverDate.GetValue()));
                return;
            }
            this.NPVBreakevenYear.SetValue(this.GetNPVBreakevenYearFromRentStream());
        }

        private DateTime? GetNPVBreakevenDateFromRentStream()
        {
            // With no valid units there is nothing to break even on, so the breakeven year is null
            // too.
            if (!this.ValidUnits.Any()) return null;

            SortedDictionary<DateTime, decimal> rentList;
            SortedDictionary<DateTime, decimal> capitalList;

            var cashflow = new FinancialCalculations.Cashflow();

            foreach (cUnitType u in this.ValidUnits)
            {
                // Each unit type's flows are cut off 100 years after its own handover.
                DateTime endCashflow = u.HandoverDate.GetValue().AddYears(100);

                // Rents and capital receipts are discounted back to the scheme's first handover
                // date so all unit types share one base; a missing discount rate is taken as 0.
                rentList = FinancialCalculations.Cashflow.PresentValues(
                    date: (DateTime)this.FirstHandoverDate,
                    futureCashflow: u.RentList,
                    discountRate: u.UnitNPVDiscountRate.GetValue().GetValueOrDefault());

                capitalList = FinancialCalculations.Cashflow.PresentValues(
                    date: (DateTime)this.FirstHandoverDate,
                    futureCashflow: u.CapitalReceiptList,
                    discountRate: u.UnitNPVDiscountRate.GetValue().GetValueOrDefault());

                // The 30-day offset is passed only for rent, and only when the tenant pays at
                // month end; capital receipts get none.
                cashflow.Merge(rentList, endCashflow, u.SafeUnits, (bool)TennantPaysAtEndOfMonth ? new TimeSpan(30, 0, 0, 0, 0) : (TimeSpan?)null);
                cashflow.Merge(capitalList, endCashflow, u.SafeUnits);
                // The opening loan, including sales, enters as an outflow at the unit type's
                // handover, scaled by its unit count.
                cashflow.AddFlow((DateTime)u.HandoverDate, -u.AllocatedOpeningLoanIncSales * u.SafeUnits);
            }

            // Breakeven is the first flow at which the running total goes strictly above zero; a
            // total that never does gives null.
            decimal? net = 0;
            foreach (var flow in cashflow.Flows)
            {
                net += flow.Value;
                if (net > 0)
                    return flow.Key;
            }
            return null;
        }

        private int? GetNPVBreakevenYearFromRentStream()
        {

            DateTime? date = this.GetNPVBreakevenDateFromRentStream();
            if (!date.HasValue) return null;

            // Months become a 1-based cashflow year, rounded up: 1 to 12 months is year 1, 13 is
            // year 2, 25 gives (25 + 11) / 12 = 3. Under one month, including a date before first
            // handover, counts as year 1.
            int monthsBetween = Converter.MonthsDifferenceStrict(this.FirstHandoverDate.GetValue(), date.Value);
            if (monthsBetween < 1) return 1;
            return (monthsBetween + 11) / 12;
        }


        [DependsOn(5312, 6038)]
        [Affects(5572)]
        [Affects(5570)]     // LOAN REPAYMENT DATE
        [ExternalDependency(ExternalDependency.Sources.DataLink, DataLinkEnum.Questions.TennantPaysAtEndOfMonth)]
        public void CalculateLoanRepaymentDate()
        {
            DateTime? loanRepaymentDate = null;
            byte? loanRepaymentYear = GetLTCF().CalculateLoanRepaymentYear(out loanRepaymentDate, this.GetYear1MonthsOffset());
            this.LoanRepaymentYear.SetValue(loanRepaymentYear);
            this.LoanRepaymentDate.SetValue(loanRepaymentDate);
        }


        [Affects(5718)]     // Peak Loan Date
        public void CalculatePeakLoanDate()
        {
            // PeakLoanYear is 1-based: year 1 is the cashflow start itself, year 3 is two years
            // later; zero or below leaves no date.
            if (this.GetLTCF().PeakLoanYear > 0)
                this.PeakLoanDate.SetValue(this.LongTermCashflowStart.GetValue().AddYears(this.GetLTCF().PeakLoanYear-1));
            else
                this.PeakLoanDate.SetValue(null);
        }


        [Affects(5458)]        // DATE REVENUE FIRST EXCEEDS COSTS
        public void CalculateDateRevenueFirstExceedsCosts()
        {
            // Takes the first year whose net rent receipts and interest are strictly positive; if
            // none is, the date is cleared.
            foreach (var x in this.LTCFEnumerator)
            {
                if (x.GetNetRentReceiptsAndInterest() > 0)
                {
                    this.DateRevenueFirstExceedsCosts.SetValue(x.GetCashflowYear());
                    return;
                }
            }
            this.DateRevenueFirstExceedsCosts.SetValue(null);
        }



        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6083)]
        [Affects(5715)]        // PEAK DEBT
        public void CalculatePeakCumulativeDebt()
        {
            // Sums over UnitTypes rather than ValidUnits, unlike most totals here.
            this.PeakCumulativeDebt.SetValue(
                UnitTypes.Sum(u => u.PeakCumDebt.GetValue() * u.SafeUnits)
                );
        }


        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6084)]
        [Affects(5716)]      // PEAK DEBT YEAR
        public void CalculatePeakCumulativeDebtYear()
        {
            // The year and the date are set together by one pass, so they always point to the same
            // peak.
            this.CalculatePeakCumulativeDebtDate(); // don't want 2 IOPS saying the same thing
        }


        [Affects(5714)]        // PEAK DEBT DATE
        public void CalculatePeakCumulativeDebtDate()
        {
            DateTime? yearCashflowDate = null;    // Peak Debt Date
            decimal cumDebt = 0;
            decimal peakCumDebt = 0;
            // The running total starts at zero and only a strictly lower total moves the peak, so
            // a cashflow never below zero keeps year 1 with no date, and ties keep the earlier
            // year. For example yearly nets of -100, -50 and +200 give running totals of -100,
            // -150 and +50, so the peak is year 2.
            int cumDebtYear = 1;
            foreach (var x in this.LTCFEnumerator)
            {
                cumDebt += x.GetSurplus() - x.GetDeficit();
                if (cumDebt < peakCumDebt)
                {
                    peakCumDebt = cumDebt;
                    cumDebtYear = x.GetYear();
                    yearCashflowDate = x.GetCashflowYear();
                }
            }
            this.PeakCumulativeDebtYear.SetValue(cumDebtYear);
            this.PeakCumulativeDebtDate.SetValue(yearCashflowDate);
        }

        #endregion Scheme-Unit Type Calculations
    }
}
