/*
 * Computes appraisal-level figures by summing or taking extremes of per-unit values from
 * ValidUnits, AllUnits or UnitTypes (mostly weighted by SafeUnits or Units), and by reading
 * results from the object returned by GetLTCF(). Each result is written into an answer property
 * with SetValue. The numeric ids in the DependsOn, Affects and ExternalDependency attributes are
 * not read by these method bodies. Some results feed others: CapNetRevenueDeficit feeds its
 * per-unit and per-person ratios, RevenueFirstExceedsCosts feeds its year, and DiscountPeriod is
 * pushed into GetLTCFBase(). The Trigger methods only set a signal and leave the cashflow work to
 * other code. LoansList, productTypeCollection and fundingSourceCollection are created on first
 * use and then reconciled in place: stale entries are removed and new ones added.
 */
using System;
using DRABETRO.BL.Core;
using System.Linq;
using LandscapeHelper;
using System.Collections.Generic;
using FinancialCalculations;
using ZenveVel;
using Interfaces;
using cEnumDbAccess = ProValLS.BusinessRules.DataLinkEnum.Questions;
namespace ProValLS.BusinessRules
{
   
    public abstract partial class cAppraisalSharedProperies
    {
        #region 5013
        /// <summary>
        /// 5105, 6355
        /// Output properties: 
        /// </summary>
        
        [Affects(5105), Affects(6355)]
        internal void CalculateCumulativeBreakevenData()
        {
            // year receives the first out value and year1 the second; either may come back without
            // a value, and SetCumulativeBreakevenResults handles that case.
            byte? year, year1;
            GetLTCF().CalculateCumulativeBreakevenYears(out year, out year1, GetYear1MonthsOffset());
            // The first out value fills the First... date and year pair and the second fills the
            // Last... pair; CalculateLastCumulativeBreakevenDate below repeats the second half of
            // this work on its own.
            SetCumulativeBreakevenResults(year, FirstCumulativeBreakevenDate, FirstCumulativeBreakevenYear);
            SetCumulativeBreakevenResults(year1, LastCumulativeBreakevenDate, LastCumulativeBreakevenYear);
        }

        /// <summary>
        /// Writes a breakeven year and its date together so the two answers can't disagree. With a
        /// year, the date is that long-term year's cashflow year, computed with the same month
        /// offset; without a year, both answers are set to null.
        /// </summary>
        private void SetCumulativeBreakevenResults(byte? year, Answer<DateTime?> dateResult, Answer<int?> yearResult)
        {
            if (year.HasValue)
            {
                DateTime? first = GetLTCF().GetLongTermYear(year.Value, GetYear1MonthsOffset()).GetCashflowYear();
                dateResult.SetValue(first);
            }
            else
            {
                dateResult.SetValue(null);
            }
            // Set in both branches, so a missing year leaves yearResult null rather than stale.
            yearResult.SetValue(year);
        }

        /// <summary>
        /// 5722
        /// Input properties: 5871, 5888
        /// Output properties: 5722
        /// </summary>		
        [DependsOn(5888)]
        [DependsOn(5871)]
        [Affects(5722)]
        public void CalculateRatioTotalSchemeCostDividedByTotalMarketSalesValue()
        {
            // Divide returns a nullable result; whenever it yields null, the ratio is stored as 0
            // rather than left empty.
            RatioTotalSchemeCostDividedByTotalMarketSalesValue.SetValue(TotalSchemeCost.GetValue().Divide(TotalMarketSalesValue.GetValue()) ?? 0.0m);
        }



        /// <summary>
        /// 5717
        /// Input properties: 
        /// Output properties: 
        /// </summary>		
        [Affects(5717)]
        public void CalculatePeakLoan()
        {
            // This starting value is always replaced, because CalculatePeakLoan assigns it through
            // its out parameter.
            int year = 1;
            decimal peak = GetLTCF().CalculatePeakLoan(out year, GetYear1MonthsOffset());
            PeakLoan.SetValue(peak);
            PeakLoanYear.SetValue(year);
            // The peak year counts from 1, starting at FirstHandoverDate: year 1 maps to the
            // handover date itself and year 3 to two years after it.
            PeakLoanDate.SetValue(FirstHandoverDate.GetValue().AddYears(year - 1));
        }

        public void CalculateRevenueFirstExceedsCosts()
        {
            // Copies a value held by GetLTCF(); CalculateRevenueFirstExceedsCostsYear reads
            // RevenueFirstExceedsCosts, so this must run before it for the year to be current.
            RevenueFirstExceedsCosts.SetValue(GetLTCF().RevenueFirstExceedsCosts);
        }



        /// <summary>
        /// 5741
        /// Input properties: 5473, 5740
        /// Output properties: 5741
        /// </summary>		
        [DependsOn(5473)]
        [DependsOn(5740)]
        [Affects(5741)]
        public void CalculateRevenueFirstExceedsCostsYear()
        {
            // The && chain checks GetLTCF() for null before calling GetYear1 on it; if any check
            // fails, the year is cleared.
            if (RevenueFirstExceedsCosts.GetValue().HasValue && GetLTCF() != null && GetLTCF().GetYear1(GetYear1MonthsOffset()) != null)
            {
                // The year is 1 plus the calendar-year gap from first handover, floored at 1. A
                // handover in year Y with revenue first exceeding costs in Y+3 gives 4, and a
                // revenue date in or before the handover year gives 1.
                RevenueFirstExceedsCostsYear.SetValue(1 + Math.Max(0, RevenueFirstExceedsCosts.GetValue().Value.Year - FirstHandoverDate.GetValue().Year));
            }
            else
            {
                RevenueFirstExceedsCostsYear.SetValue(null);
            }
        }

        [DependsOn(5570)]
        [Affects(5569)]
        [ExternalDependency(ExternalDependency.Sources.MirrorPro, cEnumDbAccess.LoanRepeymentDateProVal)]
        public void CalculateLoanRepaidBy()
        {
            
            // With no repayment date, LoanRepaidBy keeps whatever value it held before; it is not
            // cleared.
            if (LoanRepaymentDate.GetValue().HasValue)
            {            
                    LoanRepaidBy.SetValue(LoanRepaymentDate.GetValue());                            
            }          
        }

     
        /// <summary>
        /// 5463
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6003)]
        [Affects(5463)]
        public void CalculateDiscountPeriod()
        {
            // With no valid units, DiscountPeriod, DiscountPeriods and the long-term cashflow
            // discount period all keep their earlier values.
            if (ValidUnits.Count() == 0)
            {
                return;
            }

            // The appraisal discount period is the longest period among the valid units.
            DiscountPeriod.SetValue(ValidUnits.Max(unit => unit.DiscountPeriod.GetValue()));

            // The range text scans AllUnits, not just ValidUnits, so it can differ from the
            // maximum above. For example, periods 10, 25 and 25 give "10 - 25", while all units at
            // 30 give "30".
            int minimum = int.MaxValue, maximum = int.MinValue;
            foreach (cUnitType unit in this.AllUnits)
            {
                if (unit.DiscountPeriod.GetValue() < minimum)
                { minimum = unit.DiscountPeriod.GetValue(); }
                if (unit.DiscountPeriod.GetValue() > maximum)
                { maximum = unit.DiscountPeriod.GetValue(); }
            }
            if (minimum != maximum)
            { this.DiscountPeriods.SetValue(string.Format("{0} - {1}", minimum, maximum)); }
            else
            { this.DiscountPeriods.SetValue(string.Format("{0}", minimum)); }

            // The chosen period reaches GetLTCFBase() only when HideLongTermCashflow converts to
            // false.
            if (!(bool)HideLongTermCashflow)
            {
                GetLTCFBase().SetDiscountPeriod(DiscountPeriod.GetValue());
            }
        }

        /// <summary>
        /// 5707
        /// Input properties: 5453, 5829
        /// Output properties: 5707
        /// </summary>		
        [DependsOn(5829)]
        [DependsOn(5453)]
        [Affects(5707)]
        public void CalculateCumulativeSurplusPerUnit()
        {
            // The per-unit surplus is stored as 0 whenever Divide yields null.
            CumulativeSurplusPerUnit.SetValue(CumulativeSurplus.GetValue().Divide(SumUnits.GetValue()) ?? 0.0m);
        }

        /// <summary>
        /// 5708
        /// Input properties: 5453, 5876
        /// Output properties: 5708
        /// </summary>		
        [DependsOn(5876)]
        [DependsOn(5453)]
        [Affects(5708)]
        public void CalculateCumulativeSurplusPerPerson()
        {
            // Same pattern per person: the result is stored as 0 whenever Divide yields null.
            CumulativeSurplusPerPerson.SetValue(CumulativeSurplus.GetValue().Divide(TotalPersons.GetValue()) ?? 0.0m);
        }

        /// <summary>
        /// Inputs - 5709, 6129, 6223, 6358, 5312
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6129)]
        [DependsOn(5312, 6223)]
        [Affects(5709)]
        public void CalculateTotalSetAsideReceipts()
        {
            // Missing set-aside receipts count as 0 before being multiplied by SafeUnits, so one
            // blank unit doesn't make the total null.
            TotalSetAsideReceipts.SetValue(ValidUnits.Sum(u => (u.SetAsideReceipts.GetValue() ?? 0.0m) * u.SafeUnits));
        }

        /// <summary>
        /// Inputs - 5996, 6223, 6358, 5312
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5996)]
        [Affects(5446)]
        public void CalculateCapNetRevenueDeficit()
        {
            // Sums over UnitTypes rather than ValidUnits. The result is the input for
            // CalculateCapNetRevenueDeficitPerUnit and CalculateCapNetRevenueDeficitPerPerson.
            this.CapNetRevenueDeficit.SetValue(
                this.UnitTypes.Sum(u => u.CapYr1NetRevDeficit.GetValue() * u.SafeUnits)
            );
        }
        /// <summary>
        /// 5455
        /// Input properties: 5312, 6003, 6223
        /// Output properties: 5455
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6003)]
        [Affects(5455)]
        public void CalculateCumulativeSurplusYear()
        {
            // Uses the same maximum as DiscountPeriod; with no valid units, the previous value is
            // kept.
            if (ValidUnits.Any())
            { CumulativeSurplusYear.SetValue(ValidUnits.Max(unit => unit.DiscountPeriod.GetValue())); }
        }
        /// <summary>
        /// 5447
        /// Input properties: 5446, 5829
        /// Output properties: 5447
        /// </summary>		
        [DependsOn(5829)]
        [DependsOn(5446)]
        [Affects(5447)]
        public void CalculateCapNetRevenueDeficitPerUnit()
        {
            // Reads CapNetRevenueDeficit as stored, so CalculateCapNetRevenueDeficit must have run
            // first; a null Divide result becomes 0.
            this.CapNetRevenueDeficitPerUnit
                .SetValue(this.CapNetRevenueDeficit.GetValue()
                          .Divide(this.SumUnits.GetValue())
                              ?? 0.0m);
        }

        /// <summary>
        /// 5448
        /// Input properties: 5446, 5876
        /// Output properties: 5448
        /// </summary>		
        [DependsOn(5876)]
        [DependsOn(5446)]
        [Affects(5448)]
        public void CalculateCapNetRevenueDeficitPerPerson()
        {
            // Same as the per-unit ratio but divided by TotalPersons; a null Divide result becomes
            // 0.
            this.CapNetRevenueDeficitPerPerson
                .SetValue(this.CapNetRevenueDeficit.GetValue()
                          .Divide(this.TotalPersons.GetValue())
                              ?? 0.0m);
        }

        /// <summary>
        /// 5831
        /// Input properties: 5584, 5672,5830
        /// Output properties: 5831
        /// </summary>		
        [DependsOn(5830)]
        [DependsOn(5672)]
        [DependsOn(5584)]
        [Affects(5831)]
        public void CalculateTargetInterestCoverFirstMetYear()
        {
            // Delegates entirely to CalculateMinInterestCoverData and sets nothing itself.
            CalculateMinInterestCoverData();
        }

        /// <summary>
        /// 5538
        /// </summary>
        [Affects(5538)]
        [Affects(6356)]
        public void CalculateLastCumulativeBreakevenDate()
        {
            // Same call as in CalculateCumulativeBreakevenData, but only the second out value is
            // used here.
            byte? year = null, year1 = null;
            GetLTCF().CalculateCumulativeBreakevenYears(out year, out year1, GetYear1MonthsOffset());
            DateTime? lastCumulativeYear = default(DateTime?);
            if (year1.HasValue)
            {
                //NOTE: year is off by one because the first year of the appraisal is defined as starting with financial year index 1.

                //Even though the result we want is a DATE, if we just set the value to the END of the year, 
                //we will lose the INFLATION which accrues (cumulatively) during the year itself.
                lastCumulativeYear = GetLTCF().GetLongTermYear(year1.Value, GetYear1MonthsOffset()).GetCashflowYear();
            }
            // Null whenever year1 has no value, so the date and the year are cleared together.
            LastCumulativeBreakevenDate.SetValue(lastCumulativeYear);
            LastCumulativeBreakevenYear.SetValue(year1);
        }

       /// <summary>
       /// 5670
       /// Input properties: 5667, 5706
       /// Output properties: 5670
       /// </summary>
        [DependsOn(5706)]
        [DependsOn(5667)]
        [Affects(5670)]
        public void CalculateMaxAnnualDeficitPerRentedUnit()
        {
            // Unlike the cumulative ratios, there is no ?? fallback here, so a null Divide result
            // is stored as null, not 0.
            MaxAnnualDeficitPerRentedUnit.SetValue(MaxAnnualDeficit.GetValue().Divide(NumberOfRentedUnits.GetValue()));
        }

        /// <summary>
        /// 5669
        /// Input properties: 5667, 5705
        /// Output properties: 5669
        /// </summary>		
        [DependsOn(5705)]
        [DependsOn(5667)]
        [Affects(5669)]
        public void CalculateMaxAnnualDeficitPerPersonInRentedUnits()
        {
            // Also has no fallback: a null Divide result is stored as null.
            MaxAnnualDeficitPerPersonInRentedUnits.SetValue(MaxAnnualDeficit.GetValue().Divide(NumberOfPersonsInRentedUnits.GetValue()));
        }

        /// <summary>
        /// Inputs - 5691, 6223, 5312, 6263, 6358
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6263)]
        [DependsOn(5312, 6223)]
        [Affects(5691)]
        public void CalculateNPV()
        {
            // Each unit's stored NPV at first handover is multiplied by SafeUnits and summed.
            decimal totalNPV = 0.0m;
            foreach (var unit in ValidUnits)
            {
                totalNPV += unit.NetPresentValueAtFirstHandover.GetValue() * unit.SafeUnits;
            }
            NPV.SetValue(totalNPV);
        }
        /// <summary>
        /// Inputs - 5312, 6223, 6263, 6358
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6263)]
        [DependsOn(5312, 6223)]
        [Affects(6264)]
        public void CalculateNPVatFirstHandover()
        {
            NPVatFirstHandover.SetValue(this.GetNPVatFirstHandover());
        }

        /// <summary>
        /// Differs from CalculateNPV in two ways: it skips units whose Units value is null, and it
        /// calls GetNetPresentValueAtFirstHandover() instead of reading the stored
        /// NetPresentValueAtFirstHandover answer.
        /// </summary>
        public decimal GetNPVatFirstHandover()
        {
            var npv = 0m;
            foreach (var unit in this.ValidUnits)
            {
                if (unit.Units.GetValue().HasValue)
                {
                    npv = npv + (unit.GetNetPresentValueAtFirstHandover() * unit.SafeUnits);
                }

            }
            return npv;
        }
        /// <summary>
        /// years is passed straight through to each unit's rolling figure; units with null Units
        /// are skipped as in GetNPVatFirstHandover.
        /// </summary>
        public decimal GetRollingNPVatFirstHandover(int years)
        {
            var npv = 0m;
            foreach (var unit in this.ValidUnits)
            {
                if (unit.Units.GetValue().HasValue)
                {
                    var unitNPV = unit.GetRollingNPVRentReceiptsAndAssetsExcludingAssetValueAtFirstHandover(years);
                    npv = npv + (unitNPV * unit.SafeUnits);
                }
            }
            return npv;
        }

        /// <summary>
        /// Inputs - 5312, 6223, 5990
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5990)]
        public void CalculateResidualValue()
        {
            // Each unit's residual value is weighted by SafeUnits; this method has no Affects
            // attribute, unlike its neighbours.
            decimal totalResidualValue = 0.0m;
            foreach (var unit in ValidUnits)
            {
                totalResidualValue += unit.ResidualValue.GetValue() * unit.SafeUnits;
            }
            ResidualValue.SetValue(totalResidualValue);
        }

        [DependsOn(6809)]
        public void CalculateUnitDevCashClosingBalance()
        {
            // Returns early so the equal-split branch below never divides by a zero SumUnits; unit
            // balances are left unchanged in that case.
            if (SumUnits.GetValue() == 0) { return; }

            // The first choice of weights is ExtraDevCFHandoverAllocation times SafeUnits for each
            // valid unit.
            decimal totalAllocation = 0;
            foreach (var unit in ValidUnits)
            {
                totalAllocation += unit.SafeUnits * unit.ExtraDevCFHandoverAllocation;
            }
            // When isEquivalentTo reports those weights total 0, the weights switch to
            // TotalSchemeCostExInterestMinusSubsidy.
            if (totalAllocation.isEquivalentTo(0))
            {
                totalAllocation = 0;
                foreach (cUnitType unit in ValidUnits)
                {
                    totalAllocation += unit.SafeUnits * unit.TotalSchemeCostExInterestMinusSubsidy;
                }
                foreach (cUnitType unit in ValidUnits)
                {
                    // If both weightings total 0, every unit gets an equal per-unit share: a
                    // balance of 900 with SumUnits 3 gives 300 to each unit.
                    if (totalAllocation == 0)
                    {
                        unit.DevCashClosingBalance.SetValue(DevCashClosingBalance.GetValue() / SumUnits.GetValue());
                    }
                    else
                    {
                        // The stored share is per unit, because the numerator lacks SafeUnits. For
                        // example, a balance of 1000 and two single-unit types with weights 1 and
                        // 3 give 250 and 750.
                        unit.DevCashClosingBalance.SetValue(DevCashClosingBalance.GetValue() * unit.TotalSchemeCostExInterestMinusSubsidy / totalAllocation);
                    }

                }
            }
            else
            {
                foreach (cUnitType unit in ValidUnits)
                {
                    // Same proportional split using ExtraDevCFHandoverAllocation; totalAllocation
                    // is not zero on this path.
                    unit.DevCashClosingBalance.SetValue(DevCashClosingBalance.GetValue() * unit.ExtraDevCFHandoverAllocation / totalAllocation);
                }
            }
        }

        public decimal Test_NPVFirstHandover
        {
            get
            {
                decimal npvfirst = 0;

                foreach (cUnitType unit in ValidUnits)
                {
                    if (unit.Units.GetValue().HasValue)
                    {
                        // Multiplies by Units rather than SafeUnits, and the ?? 0 applies to the
                        // whole product, which has a value here because of the HasValue check.
                        npvfirst += unit.NetPresentValueAtFirstHandover.GetValue() * unit.Units.GetValue() ?? 0;

                    }
                }
                return npvfirst;
            }
        }
        #endregion



        string IWarningSource.SourceName
        {
            get
            {
                // A null, empty or whitespace scheme name falls back to "Appraisal".
                string name = SchemeName.GetValue();
                if (string.IsNullOrWhiteSpace(name)) { return "Appraisal"; }
                return name;
            }
            // Assignments are discarded; the name always comes from SchemeName.
            set { }
        }

        /// <summary>
        /// Inputs - 5437, 5312, 6358, 6223, 5964, 6252
        /// </summary>		
        [DependsOn(6252)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5964)]
        [Affects(5437)]
        public void CalculateNetYieldOverLoan()
        {
            // The divisor is each unit's AllocatedOpeningLoanIncSales weighted by SafeUnits; the
            // yield becomes 0 whenever Divide yields null.
            decimal totalOpeningBalance = 0;
            foreach (var unit in ValidUnits)
            {
                totalOpeningBalance += unit.SafeUnits * unit.AllocatedOpeningLoanIncSales;
            }
            NetYieldOverLoan.SetValue(Year1NetRent.GetValue().Divide(totalOpeningBalance) ?? 0.0m);
        }

        /// <summary>
        /// Inputs - 5312, 6184, 6223
        /// </summary>		
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6184)]
        [Affects(5686)]
        public void CalculateNetPresentValueAtCustomMilestone()
        {
            // Each unit's NPV at the custom milestone is weighted by SafeUnits and summed.
            decimal totalNPVcustom = 0.0m;
            foreach (var unit in ValidUnits)
            {
                totalNPVcustom += unit.NpvAtCustomMilestone.GetValue() * unit.SafeUnits;
            }
            NetPresentValueAtCustomMilestone.SetValue(totalNPVcustom);
        }

        [DependsOn(6256)]
        [DependsOn(5731)]
        [DependsOn(5571)]
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5229)]
        [DependsOn(5312, 6014)]
        [DependsOn(5312, 6036)]
        [DependsOn(5312, 5233)]
        [DependsOn(5312, 6181)]
        [DependsOn(5312, 6066)]
        [DependsOn(5312, 6002)]
        [DependsOn(5691)]
        [DependsOn(5312, 6003)]
        [DependsOn(5312, 5017)]
        [DependsOn(5013, 6670)]
        [DependsOn(5013)]
        [DependsOn(6320)]
        [Affects(5585)]
        public virtual void TriggerLTCFCalculation()
        {
            // The counter increases on every call, even when GetLTCF() is null, but LtcfSignal is
            // set only when it isn't.
            LTCFRequestsCounter++;
            if (GetLTCF() != null)
            {
                LtcfSignal.Set();
            }
        }
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5013)]
        [DependsOn(5731)]
        [DependsOn(5571)]
        [DependsOn(5312, 5017)]
        [DependsOn(5312, 6036)]
        [DependsOn(5312, 5233)]
        [DependsOn(5013, 6670)]
        [DependsOn(6320)]
        [DependsOn(5561)]
        [DependsOn(5077)]
        [DependsOn(5312, 6066)]
        [DependsOn(5312, 5229)]
        [DependsOn(5312, 6014)]
        [DependsOn(5312, 6181)]
        [DependsOn(5312, 6002)]
        [DependsOn(5861)]
        [DependsOn(5312, 6145)]
        [DependsOn(5312, 6152)]
        [DependsOn(5312, 6146)]
        [DependsOn(5312, 6148)]
        [DependsOn(5312, 6183)]
        [DependsOn(5312, 5961)]
        [DependsOn(5312, 5960)]
        [DependsOn(5312, 5964)]
        [DependsOn(5523)]
        [DependsOn(5524)]
        [DependsOn(6337)]
        [DependsOn(5001)]
        [DependsOn(5001, 5006)]
        [DependsOn(5001, 5012)]
        [DependsOn(5001, 5010)]
        [DependsOn(5001, 5406)]
        [DependsOn(5001, 5413)]
        public virtual void TriggerCombinedCashflowCalculation()
        {
            // Unlike TriggerLTCFCalculation, no counter is kept here; the signal is set only when
            // GetLTCF() is not null.
            if (GetLTCF() != null)
            {
                CombinedCashflowSignal.Set();
            }
        }


        /// <summary>
        /// Reconciles LoansList in two passes. Loan names not yet listed are added and an Add
        /// notification is raised at once. Names no longer in Loans are removed, and their Remove
        /// notification is queued through CalculatorBase.Dispatcher.BeginInvoke rather than raised
        /// inline.
        /// </summary>
        protected void UpdateLoansList()
        {
            // This returns before the list is created, so while Loans is null the LoansList getter
            // returns null.
            if (Loans == null) { return; }
            if (this._LoansList == null) { this._LoansList = new ThreadSafeLinkedList<string>(); }
            foreach (cLoan loan in Loans)
            {
                if (!LoansList.Contains((string)loan.Name.GetValue()))
                {
                    LoansList.Add((string)loan.Name.GetValue());
                    LoansList.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, loan.Name.GetValue()));
                }
            }
            // Iterates a ToList snapshot so that removing names does not alter the collection
            // being enumerated.
            foreach (string name in LoansList.ToList())
            {
                // Names are compared with ==, so a renamed loan shows up as one addition and one
                // removal.
                if (!Loans.Any(loan => loan.Name.GetValue() == name))
                {
                    LoansList.Remove(name);
                    CalculatorBase.Dispatcher.BeginInvoke(new Action(() => LoansList.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, name))));
                }
            }
        }

        /// <summary>
        /// 5015
        /// Inputs - Loans.Name
        /// </summary>
        [PropID(5015)]
        public ThreadSafeLinkedList<string> LoansList
        {
            get
            {
                // The list is built on first read; if Loans is null it stays null, and every later
                // read tries again.
                if (this._LoansList == null)
                {
                    UpdateLoansList();
                }
                return this._LoansList;
            }
            set
            {
                // The setter replaces the list without reconciling it against Loans.
                this._LoansList = value;
            }

        }



        /// <summary>
        /// Inputs - 5697, 5312, 6358, 6223, 6073
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6073)]
        [Affects(5697)]
        public void CalculateNPVOfReceipts()
        {
            decimal totalNPViscounted = 0.0m;

            foreach (var unit in ValidUnits)
            {
                // Uses Units with null taken as 0, rather than SafeUnits, as the weight.
                totalNPViscounted += (unit.Units.GetValue() ?? 0.0m) * unit.NPVCapReceiptsAtFH.GetValue();
            }
            NPVOfReceipts.SetValue(totalNPViscounted);
        }

        /// <summary>
        /// Inputs - 5674, 5312, 6358, 6223, 6074
        /// </summary>		
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6074)]
        [Affects(5698)]
        public void CalculateNPVOfStaircasing()
        {
            decimal totalNPViscounted = 0.0m;

            foreach (var unit in ValidUnits)
            {
                // Same weighting as CalculateNPVOfReceipts, applied to each unit's staircasing
                // NPV.
                totalNPViscounted += (unit.Units.GetValue() ?? 0.0m) * unit.NPVStaircasingAtFH.GetValue();
            }
            NPVOfStaircasing.SetValue(totalNPViscounted);
        }
        /// <summary>
        /// Inputs - 5312, 6358, 5360
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5360)]
        public void CalculateUsedProductTypes()
        {

            // Follows the same reconcile pattern: stale entries are dropped first, then missing
            // ones are added.
            if (productTypeCollection == null) { productTypeCollection = new ThreadSafeLinkedList<IProductType>(); }

            var removed = new List<IProductType>();
            foreach (var item in productTypeCollection)
            {
                bool found = false;
                foreach (cUnitType unit in ValidUnits)
                {
                    // Stale product types are matched against each unit's object with ==, while
                    // the add step below matches by ptName.
                    if (unit.DrabetroProductTypeObject.GetValue() == item) { found = true; break; }
                };
                if (!found) { removed.Add(item); }
            };
            foreach (var item in removed)
            {
                productTypeCollection.Remove(item);
            }
            foreach (cUnitType unit in ValidUnits)
            {

                // A unit whose product type object is null or has an empty ptName recomputes it
                // before being checked.
                if (unit.DrabetroProductTypeObject.GetValue() == null || string.IsNullOrEmpty(unit.DrabetroProductTypeObject.GetValue().ptName)) { unit.CalculateDrabetroProductTypeObject(); }
                if (unit.DrabetroProductTypeObject.GetValue() != null)
                {
                    // Entries are deduplicated by ptName, so two distinct objects with the same
                    // name appear only once.
                    if (!productTypeCollection.Select(pt => pt.ptName).Contains(unit.DrabetroProductTypeObject.GetValue().ptName)) { productTypeCollection.Add(unit.DrabetroProductTypeObject.GetValue()); }
                }
            };
        }

        /// <summary>
        /// Inputs - 5312, 6358, 5344
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5344)]
        public void CalculateUsedFundingSources()
        {
            if (fundingSourceCollection == null) { fundingSourceCollection = new ThreadSafeLinkedList<string>(); }

            // Removals are gathered first so that fundingSourceCollection is not changed while it
            // is being enumerated.
            List<string> removed = new List<string>();

            try
            {
                foreach (var item in fundingSourceCollection)
                {
                    bool found = false;

                    foreach (cUnitType unit in ValidUnits)
                    {
                        foreach (cSubsidyValue source in unit.UnitGrantInput)
                        {
                            // This break leaves only the inner loop; the scan over units continues
                            // even after a match.
                            if ((string)source.Source == item)
                            { found = true; break; }
                        }
                    };
                    if (!found) { removed.Add(item); }
                };
                foreach (var item in removed)
                {
                    fundingSourceCollection.Remove(item);
                }

                foreach (cUnitType unit in ValidUnits)
                {
                    foreach (cSubsidyValue source in unit.UnitGrantInput)
                    {
                        if (!fundingSourceCollection.Contains((string)source.Source))
                        { fundingSourceCollection.Add((string)source.Source); }
                    };
                }
            }
            catch (Exception exc)
            {
                // Any failure in the reconcile is passed to DebugOnly.Break and
                // HelperFuncs.Writeline, and then CalculationException.Throw() is called.
                LandscapeHelper.DebugOnly.Break(exc);
                HelperFuncs.Writeline(exc);
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// 5095
        /// Inputs - 5312, 5096
        /// </summary>
        [DependsOn(5312, 5096)]
        [Affects(5095)]
        public void CalculateSoldOn()
        {
            // Units without a SoldOn date are ignored; if none remain, SoldOn is cleared,
            // otherwise it gets the earliest date.
            var validUnits = ValidUnits.Where(u => u.SoldOn.GetValue() != null);
            if (validUnits.Count() == 0) { SoldOn.SetValue(null); return; }
            SoldOn.SetValue(validUnits.Min(u => u.SoldOn.GetValue().Value));
        }

        /// <summary>
        /// Inputs - 5094, 5312, 6358, 6223, 6050
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6050)]
        [Affects(5094)]
        public void CalculateActualSales()
        {
            // Each unit's ActualSales is weighted by SafeUnits.
            ActualSales.SetValue(ValidUnits.Sum(u => u.ActualSales.GetValue() * u.SafeUnits));
        }


        /// <summary>
        /// 6354
        /// Inputs - 5312, 6353
        /// </summary>
        [DependsOn(5312, 6353)]
        [Affects(6354)]
        public void CalculateYear1GrossCommercialRent()
        {
            // Sums over UnitTypes rather than ValidUnits, with each unit's figure weighted by
            // SafeUnits.
            Year1GrossCommercialRent.SetValue(UnitTypes.Sum(u => u.Year1GrossCommercialRent.GetValue() * u.SafeUnits));
        }

        [DependsOn(6428),DependsOn(5387)]
        public void BaseRateChanged()
        {
            // The base rate is read once, inflation rates are recalculated, and then every
            // product-type inflation's BaseRate is overwritten with that value.
            var PBR = BaseRate.GetValue();
            Inflatables.RecalculateInflationRates();
            foreach (var inflation in ProductTypeInflations)
            {
                inflation.Rates.BaseRate.SetValue(PBR);
            }
        }

       
        #region 5281
        
        /// <summary>
        /// 5281
        /// </summary>
        [Affects(5312, 5281)]
        public void CalculateMajorRepairsTotalAtYearX()
        {
            // The per-unit work is passed to CalculateAllUnits as a lambda.
            this.CalculateAllUnits((unit) => unit.CalculateMajorRepairsTotalAtYearX());
        }
        #endregion

        #region Effective Rates
        [DependsOn(6679)]
        public void CalculateEffectiveRates()
        {
            // Effective rates are computed first so that each unit in AllUnits rebuilds its rent
            // list against the new rates.
            this.ProductTypeInflations.CalculateEffectiveRates();
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateRentList();
            }
        }
        #endregion

        public void RecalculateNPVOfStaircasing()
        {
            // Carries no DependsOn or Affects attributes; the per-unit staircasing NPV is run
            // through CalculateAllUnits.
            this.CalculateAllUnits((unit) => unit.CalculateNPVOfStaircasing());
        }
    }
}
