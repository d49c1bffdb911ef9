/*
 * Computes a business appraisal's unit-level and scheme-level figures: development-period interest
 * for each unit, sales and handover milestones and dates, the cross-subsidy flag, TCI totals and
 * averages, the local-authority and product-type-inflation lists, and the flags for the fee
 * mechanism. Most methods loop over ValidUnits. They either call a per-unit calculation on each
 * cUnitType or sum unit values weighted by SafeUnits, then store the result in a scheme value
 * through SetValue. The interest and milestone methods read or rewrite DevCashflow and then call
 * SetCalcSignal on it.
 */
using System;
using System. Collections. Generic;
using System. Linq;
using DRABETRO.BL.Core;
using Interfaces;
using ProValCashflow;
using System. Threading. Tasks;
#pragma warning disable IDE 0060
namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies
    {
        /// <summary>
        /// Works out each valid unit's development interest from the cashflow columns. Before the
        /// unit's handover, a running balance takes half of each month's weighted funding before
        /// interest is charged and the other half after it. After handover, each month's funding is
        /// split into DevCashPV revenue and a cost remainder, and a second pass keeps charging
        /// interest on the balance. Each unit's result goes into U.TotalInterest. Any exception is
        /// logged and rethrown through CalculationException.Throw.
        /// </summary>
        public void CalculateUnitInterestFromDevCashflow()
        {                      
            try
            {                
                // With no cashflow or no columns, the method returns without touching any unit
                // value.
                if (DevCashflow == null || DevCashflow.Columns == 0)                
                    return;
                // Dictionary of unit ID's, used to check if there is repeated units
                var UnitDict = new Dictionary<Guid, decimal>();
                foreach (var U in AllUnits)
                {
                    var guid = U.ID.GetValue();
                    // A repeated unit ID is written out instead of being added again, so
                    // Dictionary.Add never throws on duplicates and the first occurrence keeps its
                    // entry.
                    if (UnitDict.ContainsKey(guid))                     
                    HelperFuncs.Writeline(guid);                    
                    else                     
                        UnitDict.Add(guid, decimal.Zero);                    
                }                   

                var Int = DevCashflow[DevCashSections.Interest];
                var Cash = DevCashflow[DevCashSections.Cashflow];
                var Acq = DevCashflow[DevCashSections.AcquistionCosts];
                var Works = DevCashflow[DevCashSections.WorksCosts];
                var Fees = DevCashflow[DevCashSections.FeeCosts];
                var Other = DevCashflow[DevCashSections.OtherCosts];
                var Subs = DevCashflow[DevCashSections.Subsidy];
                var Handovers = DevCashflow[DevCashSections.Handovers];
                // If any of the eight sections is missing, the method returns before any unit's
                // interest is changed.
                if (Int == null || Cash == null || Acq == null || Works == null || Fees == null || Other == null || Subs == null || Handovers == null)
                {                   
                    LandscapeHelper.DebugOnlyBase.Break();                        
                    return;                  
                }

                // baseMonthRate applies to negative balances. posMonthRate uses
                // InterestOnPositiveBalances only when AllowPositiveInterest is set or the scheme
                // is not phased; otherwise it equals the negative rate, and the positive-balance
                // switches in the loops below never fire.
                decimal baseMonthRate = 0;
                decimal posMonthRate = 0;
                if (DevCashflow.UseCompoundMonthlyInterest)                
                {                   
                    baseMonthRate = Money.MonthlyCompoundRate(InterestOnNegativeBalances);                  
                    posMonthRate = Money.MonthlyCompoundRate(Configuration.AllowPositiveInterest || !IsPhased ? InterestOnPositiveBalances : InterestOnNegativeBalances);                   
                }
                else                    
                {                    
                    // Without compounding the annual rate is divided evenly, so 6% gives 0.005 per
                    // month.
                    baseMonthRate = InterestOnNegativeBalances / 12;                    
                    posMonthRate = (Configuration.AllowPositiveInterest || !IsPhased ? InterestOnPositiveBalances : InterestOnNegativeBalances) / 12;                    
                }                    

                decimal TotalTotalInterest = 0;
                foreach (cUnitType U in ValidUnits)                
                {                   
                    // These weights scale the scheme-wide costs and subsidy down to this unit's
                    // share of each column.
                    decimal ExpWeight = U.DevCashExpenditureWeight;                    
                    decimal IncWeight = U.DevCashIncomeWeight;                    

                    // Contraint collects the interest charged up to handover plus the Revenue of
                    // every column. It is subtracted from the balance before the post-handover
                    // pass.
                    decimal TotalInterest = 0;                    
                    decimal Contraint = 0;                    
                    // HandoverColumn ends as the last column whose date is on or before the unit's
                    // handover date. It stays 0 if no column qualifies.
                    int HandoverColumn = 0;
                    decimal[] Revenue = new decimal[DevCashflow.Columns];
                    decimal[] DevRevenue = new decimal[DevCashflow.Columns];
                    decimal[] DevCost = new decimal[DevCashflow.Columns];
                    decimal[] Interest = new decimal[DevCashflow.Columns];
                    decimal TotalTempMonths = 0;                    

                    for (int Col = 0; Col < DevCashflow.Columns; ++Col)
                    {
                        // A Cash section shorter than the column count makes the whole method
                        // return. Units already processed keep their new TotalInterest, and the
                        // closing scheme-cost and signal steps are skipped.
                        if (Cash.Count < DevCashflow.Columns)
                            return;
                        decimal Subsidy = 0;                        
                        decimal Acquire = 0;
                        decimal Works1 = 0;
                        decimal Fees1 = 0;
                        decimal Other1 = 0;                        
                        // A section with fewer entries than the current column contributes zero
                        // for that month.
                        if (Subs.Count > Col)                        
                            Subsidy = Subs[Col].Value.GetValue();                           
                        
                        if (Acq.Count > Col)                        
                           Acquire = Acq[Col].Value.GetValue();                           
                        
                        if (Works.Count > Col)
                            Works1 = Works[Col].Value.GetValue();

                        if (Fees.Count > Col)
                            Fees1 = Fees[Col].Value.GetValue();

                        if (Other.Count > Col)
                            Other1 = Other[Col].Value.GetValue();

                        decimal Costs = Acquire + Works1 + Fees1 + Other1;
                        decimal Grant = Subsidy;
                        decimal WeightedGrant = IncWeight * Grant;
                        decimal WeightedCosts = ExpWeight * Costs;
                        // Funding is positive when weighted grant exceeds weighted costs. For
                        // example, IncWeight 0.5 and subsidy 1000 give 500; ExpWeight 0.5 and
                        // costs 3000 give 1500; so WeightedFunding is -1000.
                        decimal WeightedFunding = WeightedGrant - WeightedCosts;
                        DevRevenue[Col] = WeightedFunding;

                        // A column's date is the cashflow start date, or the current time when no
                        // start is set, plus Col months.
                        if ((DevCashflow.StartDate.GetValue() ?? DateTime.Now).AddMonths(Col) <= U.HandoverDate.GetValue())                        
                        {                            
                            HandoverColumn = Col;
                            decimal Temp = TotalTempMonths;                            
                            Revenue[Col] = WeightedFunding;                            
                            // This is the half-month convention. With a zero balance, funding
                            // -1000 and a rate of 0.005, the balance becomes -500, the interest is
                            // -2.5, and the balance carried forward is -500 - 2.5 - 500 = -1002.5.
                            // In the last column the whole funding is added and nothing is carried
                            // forward.
                            if (Col < DevCashflow.Columns - 1)
                                TotalTempMonths = TotalTempMonths + WeightedFunding / 2;                                
                            else                            
                                TotalTempMonths = TotalTempMonths + WeightedFunding;                                
                            
                            decimal MonthRate = baseMonthRate;                            
                            // The positive rate applies when the balance after the half-month
                            // addition plus the balance before it is above zero.
                            if (posMonthRate != baseMonthRate && TotalTempMonths + Temp > 0)
                                MonthRate = posMonthRate;                                
                            
                            Interest[Col] = MonthRate * TotalTempMonths;                            
                            TotalInterest += Interest[Col];                            
                            if (Col < DevCashflow.Columns - 1)                            
                                TotalTempMonths = TotalTempMonths + Interest[Col] + WeightedFunding / 2;
                            
                            Contraint += Interest[Col];
                        }                        
                        else                        
                        {                            
                            decimal MonthRate = baseMonthRate;                            
                            // Past handover, the rate choice uses the balance as it stood at the
                            // handover column, because that balance no longer changes in this
                            // loop.
                            if (posMonthRate != baseMonthRate && TotalTempMonths > 0)
                                MonthRate = posMonthRate;                                
                            
                            // Revenue takes DevCashPV's value for the months elapsed since the
                            // handover column. DevCost keeps the difference from the undiscounted
                            // funding, so Revenue plus DevCost equals WeightedFunding.
                            Revenue[Col] = DevCashPV(MonthRate, Col - HandoverColumn, WeightedFunding);                            
                            DevCost[Col] = WeightedFunding - Revenue[Col];                            
                        }                       
                        // Every column's Revenue, before and after handover, is added to
                        // Contraint.
                        Contraint += Revenue[Col];                        
                    }
                    
                    // The post-handover pass starts from the balance at handover less Contraint.
                    TotalTempMonths = TotalTempMonths - Contraint;                    
                    // This pass reuses the half-month interest scheme from the first loop, but on
                    // the undiscounted DevRevenue of the columns after handover. Its interest is
                    // added to the same unit total.
                    for (int Col = HandoverColumn + 1; Col < DevCashflow.Columns; ++Col)                    
                    {                       
                        decimal Temp = TotalTempMonths;                        
                        if (Col < DevCashflow.Columns - 1)                        
                            TotalTempMonths = TotalTempMonths + DevRevenue[Col] / 2;                            
                        else                        
                            TotalTempMonths = TotalTempMonths + DevRevenue[Col];                            
                      
                        decimal MonthRate = baseMonthRate;                        
                        if (posMonthRate != baseMonthRate && TotalTempMonths + Temp > 0)
                            MonthRate = posMonthRate;                            
                        
                        Interest[Col] = MonthRate * TotalTempMonths;                        
                        TotalInterest = TotalInterest + Interest[Col];                        
                        if (Col < DevCashflow.Columns - 1)                        
                            TotalTempMonths = TotalTempMonths + Interest[Col] + DevRevenue[Col] / 2;                        
                    }                   
                    
                    // The per-unit interest is stored unweighted. The scheme-wide sum multiplies
                    // it by SafeUnits.
                    U.TotalInterest.SetValue(TotalInterest);                    
                    TotalTotalInterest += (TotalInterest * (decimal)U.SafeUnits);                                        
                }                   
                
                // The scheme's TotalInterest is taken from the cashflow's own total, not from the
                // per-unit sum above.
                TotalInterest = DevCashflow.TotalInterest;                 
                foreach (var U in ValidUnits)                
                {                    
                    // These run only after every unit's TotalInterest has been set. Each unit then
                    // rebuilds its total scheme cost and allocated opening loan before the
                    // cashflow is signalled to recalculate.
                    U.CalculateTotalSchemeCost();                    
                    U.CalculateAllocatedOpeningLoan();
                }
                
                DevCashflow.SetCalcSignal();
            }
            catch (Exception ex)
            {
                // The exception is passed to the break helper and written out, then replaced by
                // CalculationException.Throw, so callers see that exception.
                LandscapeHelper.DebugOnlyBase.Break(ex);
                HelperFuncs.Writeline(ex);                
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// Moves the cashflow start date by the whole-month difference that
        /// Converter.MonthsDifferenceStrict returns between the FH milestone date and the new
        /// FirstHandoverDate. Nothing changes when there is no FH milestone, the milestone has no
        /// date, or FirstHandoverDate is DateTime.MinValue. The existing StartDate is read with
        /// .Value, so it must already be set.
        /// </summary>
        [DependsOn(5473)]
        public void FirstHandoverDateChanged()
        {
            var Milestone = DevCashflow.Milestones["FH"];
            if (Milestone != null && Milestone.Date.GetValue().HasValue)
            {
                if (FirstHandoverDate.GetValue() != DateTime.MinValue)
                {
                    DevCashflow.StartDate.SetValue(DevCashflow.StartDate.GetValue().Value.AddMonths(Converter.MonthsDifferenceStrict(DevCashflow.Milestones["FH"].Date.GetValue().Value, FirstHandoverDate.GetValue())));
                }

            }
        }

        /// <summary>
        /// Rewrites the PC, FS and LS milestone formulas from the units' month offsets and splits
        /// each formula after setting it. For example, handover offsets of 3 and 9 give a PC
        /// formula of FH+9. FS is stated relative to FH, and LS relative to FS, so LS carries only
        /// the gap between first and last sale.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5829)]
        [DependsOn(5312, 6120)]
        [DependsOn(5312, 6017)]
        [DependsOn(5312, 6120)]
        [DependsOn(5312, 6272)]
        [DependsOn(5312, 6271)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6272)]
        [DependsOn(5315)]
        public void CalculateSalesMilestones()
        {
            // With no cashflow or no valid units, no formula is touched. CalculateSumUnits runs
            // first because a zero SumUnits forces every offset to 0.
            if (DevCashflow == null || ValidUnits.Count() == 0)
                return;
            CalculateSumUnits();
           
            Int32 DateFirstHandoverMonths = SumUnits.GetValue() == 0 ? 0 : ValidUnits.Min(u => u.HandOverOffset.GetValue());
            Int32 DatePracticalCompletionMonths = SumUnits.GetValue() == 0 ? 0 : ValidUnits.Max(u => u.HandOverOffset.GetValue());
            Int32 DateFirstSaleMonths = DateFirstHandoverMonths;
            Int32 DateLastSaleMonths = DateFirstHandoverMonths;
            
            // Only units with a positive SalesPercentAtOutset affect the sale dates. A unit with
            // handover offset 3, occupancy offset 1 and 6 months between sales gives a first sale
            // at 4 and a last sale at 10, so the LS formula becomes FS+6. Without such units, both
            // sale dates default to the earliest handover offset.
            if (ValidUnits.Any(u => u.SalesPercentAtOutset.GetValue() > 0))
            {
                DateFirstSaleMonths = (SumUnits.GetValue() == 0 ? 0 : ValidUnits.Where(u => u.SalesPercentAtOutset.GetValue() > 0).Min(u => u.HandOverOffset.GetValue() + u.OccupancyOffset.GetValue()));
                DateLastSaleMonths = (SumUnits.GetValue() == 0 ? 0 : ValidUnits.Where(u => u.SalesPercentAtOutset.GetValue() > 0).Max(u => u.HandOverOffset.GetValue() + u.OccupancyOffset.GetValue() + u.MonthsBetweenFirstAndLastSale));
            }
            int DateLastSaleMonthsMinusFirst = DateLastSaleMonths - DateFirstSaleMonths;
            cMilestone Milestone = DevCashflow.Milestones[cMilestone.PC];
            if (Milestone != null)
            {
                // A zero practical-completion offset writes the bare FH token, with no +0.
                if (DatePracticalCompletionMonths == 0)
                    Milestone.Formula.SetValue($"{cMilestone.FH}");
                else
                    Milestone.Formula.SetValue($"{cMilestone.FH}+{DatePracticalCompletionMonths.ToString()}");
                Milestone.SplitFormula();
            }

            Milestone = DevCashflow.Milestones[cMilestone.FS];
            if (Milestone != null)
            {                
                Milestone.Formula.SetValue($"{cMilestone.FH}+{DateFirstSaleMonths.ToString()}");
                Milestone.SplitFormula();
            }

            Milestone = DevCashflow.Milestones[cMilestone.LS];
            if (Milestone != null)
            {
                Milestone.Formula.SetValue($"{cMilestone.FS}+{DateLastSaleMonthsMinusFirst.ToString()}");
                Milestone.SplitFormula();
            }           
            DevCashflow.SetCalcSignal();
        }

        /// <summary>
        /// Copies the milestone dates into the scheme's handover and completion dates, then
        /// recalculates each unit's handover date. SchemeHandoverDate ends as the earliest of the
        /// FH date and all unit handover dates. FirstHandoverMonth falls back to 1 when the FH
        /// milestone has no month count. This line indexes the FH milestone without a null check.
        /// </summary>
        [DependsOn(5083)]
        [DependsOn(5315, 6563)]
        [DependsOn(5315, 6564)]
        [DependsOn(5203)]
        [DependsOn(5256)]
        [DependsOn(5312, 6017)]
        [DependsOn(5312, 6358)]
        [DependsOn(5829)]
        [DependsOn(5312)]
        public void CalculateHandOverDate()
        {
            if (DevCashflow == null)
                return;

            if (DevCashflow.Milestones.DateFirstHandover.GetValue() != null)
            {
                FirstHandoverDate.SetValue(DevCashflow.Milestones.DateFirstHandover.GetValue().Value);
                // SchemeHandoverDate starts at the first-handover date here, and the unit loop
                // below may bring it earlier.
                SchemeHandoverDate.SetValue(FirstHandoverDate.GetValue());
            }
            if (DevCashflow.Milestones.DatePracticalCompletion.GetValue() != null)
            {
                PracticalCompletionDate.SetValue(DevCashflow.Milestones.DatePracticalCompletion.GetValue().Value);
                LastHandoverDate.SetValue(PracticalCompletionDate.GetValue());
            }
            FirstHandoverMonth.SetValue(DevCashflow.Milestones["FH"].Months.GetValue() ?? 1);
            

            // With no valid units, the milestone values above are still written, but the unit
            // handovers and the minimum search are skipped.
            if (ValidUnits.Count() == 0)
                return;
            foreach (cUnitType U in ValidUnits)
            {
                U.CalculateHandoverDate();
            }
            // Min starts at DateTime.MaxValue as a sentinel. The scheme date is overwritten only
            // if some real date was found.
            var Min = DateTime.MaxValue;
            if (SchemeHandoverDate.GetValue() != null)              
                Min = SchemeHandoverDate.GetValue().Value;
                
            foreach (cUnitType U in ValidUnits)
            {
                if (Min > U.HandoverDate.GetValue())
                    Min = U.HandoverDate.GetValue();
            }
            if (Min < DateTime.MaxValue)
                SchemeHandoverDate.SetValue(Min);
        }
        /// <summary>
        /// No Cross Subsidy - if any unit has cross subsidy then this is cleared otherwise it is set.
        /// </summary>
        [DependsOn(5013, 6369)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5017)]
        [DependsOn(5312, 5018)]
        [DependsOn(5013)]
        public void CalculateNoCrossSubsidy()
        {
            // The loop returns at the first unit with cross subsidy, so later units are not
            // checked. An empty ValidUnits leaves NoCrossSubsidy set to true.
            foreach (var Unit in ValidUnits)
            {
                if (Unit.LongTermLoanSource.CrossSubsidy.GetValue())
                {
                    NoCrossSubsidy.SetValue(false);
                    return;
                }
            }
            NoCrossSubsidy.SetValue(true);
        }

        /// <summary>
        /// Replaces the list with a new instance holding ten fixed entries. The first entry is an
        /// empty string, which comes first in the list. The lock is taken on the new instance while
        /// it is filled.
        /// </summary>
        public void BuildTCIGrantRateTypes()
        {
            _TCIGrantRateTypes = new ThreadSafeLinkedList<string>();
            lock (_TCIGrantRateTypes)
            {
                _TCIGrantRateTypes.Add("");
                _TCIGrantRateTypes.Add("NB GN SC");
                _TCIGrantRateTypes.Add("RH/RI/ESP GN SC CAT1/2*");
                _TCIGrantRateTypes.Add("NB Cat 1*");
                _TCIGrantRateTypes.Add("NB Cat 2*");
                _TCIGrantRateTypes.Add("NB GN SHD");
                _TCIGrantRateTypes.Add("RH GN SHD");
                _TCIGrantRateTypes.Add("NB SH SC");
                _TCIGrantRateTypes.Add("RH/RI SH SC");
                _TCIGrantRateTypes.Add("NB/RH/RI SH SHD");
            }
        }
        
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6830)]
        [Affects(6813)]
        public void CalculateAverageTCIGrantRate()
        {
            // The average is weighted by SafeUnits, and units with a zero rate are left out of
            // both sums. For example, two units at 100 and one at 200 give 400 / 3 ≈ 133.33. When
            // Converter.Divide returns null, the ?? stores 0.
            var units = ValidUnits.Where(unit => unit.TCIGrantRate.GetValue() != 0);
            AverageTCIGrantRate.SetValue(Converter.Divide(
                units.Sum(unit => unit.TCIGrantRate.GetValue() * unit.SafeUnits),
                units.Sum(unit => unit.SafeUnits)) ?? 0);
        }

        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6832)]
        [Affects(6814)]
        public void CalculateTotalTCI()
        {
            // Sums each unit's TotalTCI multiplied by its SafeUnits. Empty ValidUnits gives 0.
            TotalTCI.SetValue(ValidUnits.Sum(unit => unit.TotalTCI.GetValue() * unit.SafeUnits));
        }

        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6833)]
        [Affects(6815)]
        public void CalculateTotalTCIGrant()
        {
            // Works the same way as CalculateTotalTCI, using each unit's TCIGrant.
            TotalTCIGrant.SetValue(ValidUnits.Sum(unit => unit.TCIGrant.GetValue() * unit.SafeUnits));
        }
       
        /// <summary>
        /// Keeps _LocalAuthorities in step with the funding year. Authorities that are displayed
        /// and valid for the year are added if missing, and all others are removed. The list is
        /// created once and then updated in place, so repeated calls do not duplicate names.
        /// </summary>
        [DependsOn(5316, 5510)]
        [ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.Header_FundingYear)]
        public void BuildLocalAuthorities()
        {
            var FY = Header.FundingYear.GetValue();
            // The year is taken from the last two characters plus 2000, so "2023/24" gives 2024.
            // An empty year gives 0, which turns off year filtering. A value with fewer than two
            // characters, or non-digit endings, makes int.Parse or Substring throw.
            int? fundingYearNumber = string.IsNullOrEmpty(FY) ? 0 : int.Parse(FY.Substring(FY.Length - 2, 2)) + 2000;
            if (_LocalAuthorities == null)
            {
                _LocalAuthorities = new ThreadSafeLinkedList<string>();
            }

            lock (LocalAuthorityLock)
            {
                foreach (ILocalAuthority LA in cProValBase.AllLocalAuthorityData.Values.OrderBy(la => la.laName))
                {
                    // An authority passes when its end year is 0, or when the funding year falls
                    // within its start and end years, with a null end treated as 9999. Names are
                    // visited in alphabetical order.
                    if (LA.laDisplay && (fundingYearNumber == 0 || LA.laEndYear == 0 || (fundingYearNumber >= LA.laStartYear && fundingYearNumber <= (LA.laEndYear ?? 9999)) || (LA.laStartYear == 0 && LA.laEndYear == 0)))
                    {
                        if (_LocalAuthorities.Any(la => la == LA.laName))
                            continue;
                        _LocalAuthorities.Add(LA.laName);
                    }
                    else
                        _LocalAuthorities.Remove(LA.laName);
                }                
            }
        }

        public void BuildProductTypeInflations()
        {
            // On the first build, an entry is created for each rented or shared-ownership product
            // type, and the Any check stops a second entry for a repeated name.
            if (ProductTypeInflations.Count == 0)
            {
                foreach (var item in AllProductTypes)
                {
                    if (item.ptRented || item.ptSharedOwnership)
                    {
                        if (!ProductTypeInflations.Any(inf => inf.ProductTypeName.GetValue() == item.ptName))
                        {
                            var PTI = CreateProductTypeInflation(item);
                            ProductTypeInflations.Add(PTI);
                        }
                    }
                }
            }
            else
            {
                // On later builds, the existing entries are reconciled: entries for types that are
                // neither rented nor shared ownership are removed, and missing ones are created.
                // AddedType records the names handled in this pass, so a later product type with a
                // name already handled goes down the removal branch. CalculateEffectiveRates runs
                // after either path.
                List<string> AddedType = new List<string>();
                foreach (var item in AllProductTypes)
                {
                    ProductTypeInflation PTI = ProductTypeInflations.FirstOrDefault(pti => pti.ProductTypeName.GetValue() == item.ptName);
                    if ((!item.ptRented && !item.ptSharedOwnership)||AddedType.Contains(item.ptName))
                    {
                        if (PTI != null)
                            ProductTypeInflations.Remove(PTI);
                    }
                    else
                    {
                        if (PTI == null)
                        {
                            var NewPTI = CreateProductTypeInflation(item);
                            ProductTypeInflations.Add(NewPTI);
                        }
                        AddedType.Add(item.ptName);
                    }
                }
            }
            CalculateEffectiveRates();
        }

        /// <summary>
        /// Builds an entry parented to ProductTypeInflations, with the type's name and background
        /// colour. A Colour bindable is created if the constructor left none. The entry is not
        /// added to the collection here; callers add it.
        /// </summary>
        private ProductTypeInflation CreateProductTypeInflation(IProductType item)
        {
            var PTI = new ProductTypeInflation(ProductTypeInflations, null, 6679);
            PTI.ProductTypeName.SetValue(item.ptName);
            if (PTI.Colour == null)
            {
                PTI.Colour = new Bindable<System.Windows.Media.Brush>(ProductTypeInflations);
            }
            PTI.Colour.Value = item.BackgroundColour;
            return PTI;
        }

        [DependsOn(5579)]
        [DependsOn(5573)]
        [DependsOn(5325, 5573)]
        [Affects(5325)]
        public void CalculateLocalAuthority()
        {
            // Looks up the authority only for a non-empty name; otherwise LocalAuthority is set to
            // null. CostGroup is updated only when a lookup succeeds.
            cLocalAuthority la = null;
            if (!string.IsNullOrEmpty(LocalAuthorityName.GetValue()))
            {
                la = cLocalAuthority.Lookup(LocalAuthorityName.GetValue());
            }
            LocalAuthority.Set(la);
            if (la != null)
            {
                CostGroup.SetValue(la.TCI.GetValue());
            }
            // The county comes from the authority unless it is empty or the placeholder "??". In
            // that case the authority name is used as the county, and with no name the county is
            // cleared.
            if (LocalAuthority != null && !string.IsNullOrEmpty(LocalAuthority.County.GetValue()) && LocalAuthority.County.GetValue() != "??")
            {
                SiteAddressCounty.SetValue(LocalAuthority.County.GetValue());
            }
            else if (!string.IsNullOrEmpty(LocalAuthorityName.GetValue()))
            {
                SiteAddressCounty.SetValue(LocalAuthorityName.GetValue());
            }
            else { SiteAddressCounty.SetValue(null); }

            // An authority with zero earnings sets an error flag and message by hand, with
            // automatic validation disabled. Any other case, including no authority, clears both.
            // CalculateTargetRent always runs last.
            if (la != null && la.Earnings == 0)
            {
                LocalAuthorityName.DisableValidation = true;
                LocalAuthorityName.HasErrors.Value = true;
                LocalAuthorityName.ValidationText.Value = "No earnings data available";
                LocalAuthorityName.SetValidationMessage("No earnings data available");
            }
            else
            {
                LocalAuthorityName.DisableValidation = false;
                LocalAuthorityName.HasErrors.Value = false;
                LocalAuthorityName.SetValidationMessage(null);
                LocalAuthorityName.ValidationText.Value = null;
            }
            CalculateTargetRent();
        }

        /// <summary>
        /// Promoter question - TCI Points
        /// </summary>        
        [DependsOn(11)]
        /// <summary>
        /// Promoter question - MMR
        /// </summary>        
        [ExternalDependency(ExternalDependency.Sources.Promoter, DataLinkEnum.Questions.MMR)]
        /// <summary>
        /// Promoter question - Target Rents
        /// </summary>        
        [ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.TargetRents)]
        /// <summary>
        /// Recalculates the scheme TCI.
        /// </summary>       
        public void CalculateTCI()
        {
            // Each unit runs all thirteen TCI steps in this fixed order before the next unit
            // starts, so a step always sees the results of the steps before it for the same unit.
            foreach (cUnitType Unit in ValidUnits)
            {
                Unit.CalculatePoints();
                Unit.CalculateBasicTCI();
                Unit.CalculateTCIGrantRate();
                Unit.CalculateOnCostAllowance();
                Unit.CalculateIsSelfContained();
                Unit.RecalculateTCI();
                Unit.CalculateAdjustedTCIPerPerson();
                Unit.CalculateTotalTCI();
                Unit.CalculateTCIGrant();
                Unit.CalculateStandardOnCosts();
                Unit.CalculateNotionalSchemeCost();
                Unit.CalculateOnCostSurplus();
                Unit.CalculateActualOnCosts();
            }

          
        }

        [DependsOn(5787)]
        [Affects(6345)]
        [ExternalDependency(ExternalDependency.Sources.Promoter, DataLinkEnum.Questions.SiteAddressCountry)]
        public void CalculateIsScotland()
        {
            // The country must match "Scotland" through IsEquivalentTo with invariant culture.
            // With UsePRA on, the product summary list is also invalidated so it is rebuilt.
            IsScotland.SetValue("Scotland".IsEquivalentTo(SiteAddressCountry.GetValue(), StringComparison.InvariantCulture));
            if (Configuration.UsePRA)
            {
                InvalidateProductSummaryList();
            }
        }
        
        [DependsOn(5325)]
        [Affects(5579)]
        [Affects(5580)]
        [Affects(5581)]
        public void CalculateLocalAuthorityName()
        {
            // The name is written only when the authority has a name that differs from the current
            // one, which avoids a redundant SetValue. County and HC code are copied whenever
            // LocalAuthority is present.
            if (LocalAuthority.Name.GetValue() != null && LocalAuthorityName.GetValue() != LocalAuthority.Name.GetValue())
            {                
                LocalAuthorityName.SetValue(LocalAuthority.Name.GetValue());
            }
            if (LocalAuthority != null)
            {
                LocalAuthorityCounty.SetValue(LocalAuthority.County.GetValue());
                LocalAuthorityHCCode.SetValue(LocalAuthority.HC_Code.GetValue());
            }
        }        
        
        /// <summary>
        /// Funding scenario question - Acquisitions Cost
        /// </summary>
        [DependsOn(6328)]
        /// <summary>
        /// Calculates unit total acquisition (gross) cost.
        /// </summary>        
        [Affects(5312, 6161)]
        public void CalculateUnitAcquisitionCost_GrossTotal()
        {
            // CalculateAllUnits applies the given per-unit calculation. This method and the three
            // that follow differ only in which unit method they pass to it.
            CalculateAllUnits(unit => unit.CalculateUnitAcquisitionCost_GrossTotal());
        }
        /// <summary>
        /// Funding scenario question - Works Costs
        /// </summary>
        [DependsOn(6329)]
        /// <summary>
        /// Calculates unit total works (gross) cost.
        /// </summary>        
        [Affects(5312, 6229)]
        public void CalculateUnitWorksCost_GrossTotal()
        {
            CalculateAllUnits(unit => unit.CalculateUnitWorksCost_GrossTotal());
        }

        /// <summary>
        /// Funding scenario question - Other Costs
        /// </summary>
        [DependsOn(6331)]
        /// <summary>
        /// Calculates unit other (gross) total cost.
        /// </summary>        
        [Affects(5312, 6212)]
        public void CalculateUnitOtherCost_GrossTotal()
        {
            CalculateAllUnits(unit => unit.CalculateUnitOtherCosts_GrossTotal());
        }

        /// <summary>
        /// Funding scenario question - Subsidy
        /// </summary>
        [DependsOn(6332)]
        /// <summary>
        /// Calculates unit grant value.
        /// </summary>        
        [Affects(5312, 5957)]
        public void CalculateUnitAllocatedSubsidy()
        {
            CalculateAllUnits(unit => unit.CalculateAllocatedSubsidy());
        }
        /// <summary>
        /// Funding scenario question - Fees Mechanism
        /// </summary>        
        [DependsOn(5472)]
        /// <summary>
        /// Indicates whether unit-level or assumption-based fees will be used in the appraisal.
        /// </summary>        
        [Affects(5078)]
        public void CalculateUseUnitFees()
        {
            // Unit fees are used when the mechanism is blank, unit-level or combined, compared
            // without regard to case. A blank mechanism therefore means unit fees.
            UseUnitFees.SetValue(String.IsNullOrEmpty(FeesMechanism.GetValue()) ||
               FeesMechanism.GetValue().Equals(UNIT_LEVEL, StringComparison.InvariantCultureIgnoreCase) ||
               FeesMechanism.GetValue().Equals(COMBINED, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Indicates whether unit-level fees will be used in the appraisal.
        /// </summary>        
        [DependsOn(5078)]
        /// <summary>
        /// Funding scenario question - Fees Costs
        /// </summary>
        [DependsOn(6330)]
        /// <summary>
        /// Calculates unit fees (gross) total cost.
        /// </summary>        
        [Affects(5312, 6168)]
        public void CalculateUnitFeesCost_GrossTotal()
        {
            // Delegates to each unit's fees total through CalculateAllUnits.
            CalculateAllUnits(unit => unit.CalculateUnitFeesCost_GrossTotal());
        }

        /// <summary>
        /// Funding scenario question - Fees Mechanism
        /// </summary>        
        [DependsOn(5472)]
        /// <summary>
        /// Indicates whether an assumption-based fee will be used in the appraisal.
        /// </summary>        
        [Affects(5079)]
        public void CalculateUseFeesAssumption()
        {
            // Only the assumption mechanism sets this flag. With the combined mechanism, only
            // UseUnitFees is true, and a null mechanism leaves this flag false.
            UseFeesAssumption.SetValue(string.Equals(FeesMechanism.GetValue(), ASSUMPTION, StringComparison.InvariantCultureIgnoreCase));
        }
     
    }
}
