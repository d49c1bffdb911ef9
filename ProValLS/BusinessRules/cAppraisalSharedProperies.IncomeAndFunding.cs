/*
 * Calculates the appraisal's scheme-level income, funding, subsidy and present-value results. Each
 * method reads other calculated properties through GetValue and stores one result through
 * SetValue. The DependsOn and Affects attributes list the numeric ids each method reads and
 * writes. Most totals sum a per-unit-type figure times that type's unit count over ValidUnits.
 * Ratios divide a total by units, persons, total scheme cost or market sales value through
 * Converter.Divide. Results such as NetLoan and TotalRSLFunding feed later ratios, so those ratios
 * are only current once their inputs have been recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using DRABETRO.BL.Core;
using ProValCashflow;
using ConfigurationSettings;
using FinancialCalculations;
using Newtonsoft.Json.Linq;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IProVal, IHaveAppraisal, ICalculator, ICalculatorBase, ISerializable, IDisposable, INamed, IHasCashflow
    {

        #region Calculations

        #region general

        /// <summary>
        /// Divides total income by total persons and stores whatever Converter.Divide returns, with
        /// no fallback to zero as the funding ratios further down have.
        /// </summary>
        [DependsOn(5913)]
        [DependsOn(5876)]
        [Affects(5915)]
        public void CalculateTotalIncomePerPerson()
        {
            this.TotalIncomePerPerson.SetValue(Converter.Divide(TotalIncome.GetValue(), TotalPersons.GetValue()));
        }

        /// <summary>
        /// Each year-1 allowance takes the year-1 entry from GetAllowanceForYear for one allowance
        /// kind; the next three methods repeat this for other kinds.
        /// </summary>
        [Affects(5130)]
        public void CalculateYear1ReinstatementCost()
        {
            this.Year1ReinstatementCost.SetValue(GetAllowanceForYear(1, Allowances.ReinstatementCost));
        }

        [Affects(5137)]
        public void CalculateYear1AnotherAllowance()
        {
            this.Year1AnotherAllowance.SetValue(GetAllowanceForYear(1, Allowances.OtherAllowance));
        }

        [Affects(5139)]
        public void CalculateYear1MajorRepairs()
        {
            this.Year1MajorRepairs.SetValue(GetAllowanceForYear(1, Allowances.MajorRepairs));
        }

        [Affects(5134)]
        public void CalculateYear1VoidsAndBadDebts()
        {
            this.Year1VoidsAndBadDebts.SetValue(GetAllowanceForYear(1, Allowances.Voids));
        }

        [DependsOn(5585, 5194)]
        [DependsOn(5585, 5634)]
        [DependsOn(5003, 5634)]
        [DependsOn(6689, 5634)]
        [Affects(5133)]
        public void CalculateYear1NetIncome()
        {
            // Year 1 is located in the cashflow by a month offset, so the item picked depends on
            // the handover and offset settings read by GetYear1MonthsOffset.
            int monthsOffset = GetYear1MonthsOffset();
            var ltcfItem = GetLTCF().GetYear1(monthsOffset);
            // When GetYear1 finds no item the result is cleared to null, so a value from an
            // earlier run does not remain.
            if (ltcfItem != null)
            {
                this.Year1NetIncome.SetValue(ltcfItem.GetTotalIncome());                
            }
            else
            {
                this.Year1NetIncome.SetValue((decimal?)null);
            }
        }
        /// <summary>
        /// Any value other than true gives 1, so rent is treated as starting one month after the
        /// first handover unless the flag is explicitly set.
        /// </summary>
        internal int RentStartOffset => this.RentStartsAtFirstHandover == true ? 0 : 1;
        internal int InitialSaleOffset => this.InitialSaleAtFirstHandover == true ? 0 : 1;

        /// <summary>
        /// Returns the month at which year 1 begins; it is 0 unless the combined cashflow is shown
        /// and a cashflow exists. For example, OffsetMonths 6, FirstHandoverMonth 10, rent at first
        /// handover (0) and initial sale not (1) give 6 + 10 + min(0, 1) − 1 = 15. The Math.Min
        /// means whichever of rent or initial sale starts earlier decides the month.
        /// </summary>
        public int GetYear1MonthsOffset()
        {
            if (this.ShowCombinedCashflow && Cashflow != null)
            {
                if(this is cConsolidation)
                {
                    cConsolidation consolidation = this as cConsolidation ;

                    // For a consolidation the handover month and the cashflow offset are each the
                    // minimum over its appraisals, taken independently, so they may come from
                    // different appraisals; despite their names both variables hold minimums. Min
                    // on an empty Appraisals collection throws.
                    int maxFirstHo = (this as cConsolidation).Appraisals.Min( a => a.FirstHandoverMonth.GetValue());

                    int maxOffset = consolidation.Appraisals.Min( a => a.Cashflow.OffsetMonths );
                    return maxOffset + maxFirstHo + Math.Min(this.RentStartOffset, this.InitialSaleOffset) - 1;
                }
                else
                    return this.Cashflow.OffsetMonths + FirstHandoverMonth.GetValue() + Math.Min(this.RentStartOffset, this.InitialSaleOffset) - 1;
            }
            // Outside the combined cashflow year 1 starts at month 0.
            return 0;
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6240)]
        [DependsOn(5312, 6055)]
        [Affects(5165)]
        public void CalculateCostRentPerNetFloorAreaExServiceCosts()
        {
            // The result is a ratio of sums, not an average of per-unit ratios, and the per-unit
            // cost rent is not weighted by unit count. For example, cost rents 1,000 and 500 over
            // areas 50 and 50 give 1,500 / 100 = 15. Null values count as 0, and a null from
            // Divide is stored as 0.
            decimal numerator = default;
            decimal denominator = default;
            foreach (cUnitType unit in this.ValidUnits)
            {
                numerator += (unit.Year1CostRentExServiceCost.GetValue() ?? 0);
                denominator += (unit.NetFloorAreaM2.GetValue() ?? 0);
            }
            CostRentPerNetFloorAreaExServiceCosts.SetValue(Converter.Divide(numerator, denominator) ?? 0);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5251)]
        [DependsOn(5312, 6055)]
        [Affects(5452)]
        public void CalculateCostRentPerNetFloorAreaIncServiceCosts()
        {
            decimal numerator = default;
            decimal denominator = default;
            foreach (cUnitType unit in this.ValidUnits)
            {
                // This cost rent is added as it is, without the null fallback used on the
                // ex-service-cost side.
                numerator += unit.Year1CostRentIncServiceCost.GetValue();
                denominator += (unit.NetFloorAreaM2.GetValue() ?? 0);
            }
            CostRentPerNetFloorAreaIncServiceCosts.SetValue(Converter.Divide(numerator, denominator) ?? 0);
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5182)]
        [DependsOn(5312, 6223)]
        [Affects(5732)]
        public void CalculateResidentialCostRent()
        {
            // Weights each unit type's residential cost rent by its unit count; a missing unit
            // count counts as 0.
            this.ResidentialCostRent.SetValue(ValidUnits.Sum(u => u.ResidentialCostRent.GetValue() * (u.Units.GetValue() ?? 0)));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6232)]
        [DependsOn(5312, 6223)]
        [DependsOn(5871)]
        [Affects(5298)]
        public void CalculateUnsoldEquityShare()
        {
            // Weights unsold equity by unit count and divides by total market sales value. For
            // example, 2 × 30,000 + 3 × 20,000 = 120,000 over 600,000 gives 0.2.
            decimal unsoldEquity = 0.0m;
            foreach (cUnitType unit in this.ValidUnits)
            {
                unsoldEquity += unit.UnsoldEquity.GetValue() * (unit.Units.GetValue() ?? 0);
            }
            this.UnsoldEquityShare.SetValue(Converter.Divide(unsoldEquity, TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6072)]
        [Affects(5688)]
        public void CalculateNetPresentValueOfNetRent()
        {
            // Sums each unit type's net present value of net rent at first handover, weighted by
            // unit count.
            this.NetPresentValueOfNetRentAppraisal.SetValue(this.ValidUnits.Sum(unit => unit.NetPresentValueOfNetRentAtFH.GetValue() * (unit.Units.GetValue() ?? 0)));
        }

        [DependsOn(5834)]
        public void CalculateUnitNetPresentValueOfNetRent()
        {
            // Each call hands one per-unit calculation to CalculateAllUnits, so the three run as
            // separate passes in this order.
            this.CalculateAllUnits(u => u.CalculateNetPresentValueOfNetRent());
            this.CalculateAllUnits(u => u.CalculateNetPresentValueOfNetRentAtFH());
            this.CalculateAllUnits(u => u.CalculateAffordabilityAffordableEquityShareOnEarnings());
        }

        [DependsOn(5312, 6017)]
        [DependsOn(5524)]
        [DependsOn(5523)]
        [DependsOn(6261)]
        [DependsOn(3)]
        [ExternalDependency(ExternalDependency.Sources.Settings, DataLinkEnum.Questions.Allow_ScheduledInterest)]
        public void CalculateIsPhased()
        {
            //set phased flag, = true if any unit timings are > 1
            if (ValidUnits.Count() > 0)
                this.IsPhased.SetValue(this.ValidUnits.Max(u => u.HandOverOffset.GetValue()) > 0);

            //cashflow fixes interest rate to negative rate, if
            //  1) we are in conscensed cashflow mode OR
            //  2) Our host doesn't explicitly allow positive interest rate and we are phased 
            if (ShowCombinedCashflow || (false == Configuration.AllowPositiveInterest && IsPhased.GetValue()))
            {
                // With synchronisation on, the positive-balance rate is copied from the
                // negative-balance rate before the field is locked, so both rates match.
                if(SychronizeDevInterestRates.GetValue())
                {
                    InterestOnPositiveBalances.SetValue(InterestOnNegativeBalances);
                }

                // Locking sets the forced flag, the read-only flag and the DISABLED format
                // together. The else branch reverses all three, so the field's editability follows
                // whichever branch the latest recalculation took.
                InterestOnPositiveBalances.ForceReadOnly = true;
                InterestOnPositiveBalances.IsReadOnly.Value = true;
                InterestOnPositiveBalances.Format.Value = "DISABLED";

                // True only while locked with unequal rates, for example synchronisation off with
                // 3% positive and 5% negative.
                IsPhasedAndDifferentRates.SetValue(InterestOnPositiveBalances.GetValue() != InterestOnNegativeBalances.GetValue());
            }
            else
            {
                // Restores editing and a two-decimal percentage format, and clears
                // IsPhasedAndDifferentRates because the rates are no longer forced.
                InterestOnPositiveBalances.ForceReadOnly = false;
                InterestOnPositiveBalances.IsReadOnly.Value = false;
                InterestOnPositiveBalances.Format.Value = "#0.00%";

                IsPhasedAndDifferentRates.SetValue(false);
            }
        }

        [DependsOn(5677)]
        [Affects(6256)]
        public void CalculateYear1OpeningLoan()
        {
            // The opening loan is floored at zero, so a TotalLoan of −50,000 gives 0.
            Year1OpeningLoan.SetValue(Math.Max(0, TotalLoan.GetValue()));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6064)]
        [Affects(5112)]
        public void CalculateNetPresentValueOfNetRentMinusLoan()
        {
            // The ?? binds looser than *, so a unit type with a null NPV or unit count adds 0
            // rather than nulling the sum.
            this.NetPresentValueOfNetRentMinusLoan.SetValue(this.ValidUnits.Sum(
                unit => unit.NetPresentValueOfNetRentMinusLoan.GetValue() * unit.Units.GetValue() ?? 0));
        }

        [DependsOn(6264)]
        [Affects(5113)]
        public void CalculateNetPresentValueOfNetRentPlusCapValMinusLoan()
        {
            // Takes the NPV at first handover unchanged as this result.
            this.NetPresentValueOfNetRentPlusCapValMinusLoan.SetValue(NPVatFirstHandover.GetValue());
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6057)]
        [DependsOn(5312, 6223)]
        [Affects(5872)]
        public void CalculateTotalNetPresentValue()
        {
            // As above, a null product for any unit type adds 0 to the total.
            this.TotalNetPresentValue.SetValue(this.ValidUnits.Sum(
                unit => unit.NetPresentValue.GetValue() * unit.Units.GetValue() ?? 0));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5287)]
        [Affects(5164)]
        public void CalculateResidualLandValueFromRentAndGrant()
        {
            // A unit type with a null residual value or unit count adds 0.
            this.ResidualLandValueFromRentAndGrant.SetValue(this.ValidUnits.Sum(
                unit => unit.ResidualLandValueFromRentAndGrant.GetValue() * unit.Units.GetValue() ?? 0));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6182)]
        [DependsOn(5312, 6223)]
        [Affects(5812)]
        public void CalculateSubsidyTotal()
        {
            // A missing unit count becomes 0 through GetValueOrDefault before being multiplied by
            // the type's grant total.
            this.SubsidyTotal.SetValue(ValidUnits.Sum(ut => ((decimal)ut.Units.GetValue().GetValueOrDefault()) * ut.UnitGrantTotal.GetValue()));
        }

        [DependsOn(5812)]
        [DependsOn(5312)]
        [DependsOn(5737, 6223)]
        [DependsOn(5312, 6223)]
        [DependsOn(5737)]
        [DependsOn(5312, 5997)]
        [Affects(5811)]
        public void CalculateSubsidyPerResidentialUnit()
        {
            if (this.ResidentialUnits is null)
                this.CalculateResidentialUnits();
            // Divides the subsidy total by the residential unit count; for example, 300,000 over
            // 12 units gives 25,000.
            this.SubsidyPerResidentialUnit.SetValue(Converter.Divide(SubsidyTotal.GetValue(), ResidentialUnits.Sum(unit => unit.Units.GetValue().GetValueOrDefault())));
        }

        [DependsOn(5312, 5997)]
        [Affects(5737)]
        public void CalculateResidentialUnits()
        {
        }

        [DependsOn(5812)]
        [DependsOn(5737, 6223)]
        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5737, 6086)]
        [DependsOn(5312, 6086)]
        [DependsOn(5312, 5997)]
        [Affects(5810)]
        public void CalculateSubsidyPerResidentialPerson()
        {
            if (this.ResidentialUnits is null)
                this.CalculateResidentialUnits();
            // The divisor is persons per unit times unit count, summed over residential unit
            // types.
            this.SubsidyPerResidentialPerson.SetValue(Converter.Divide(SubsidyTotal.GetValue(), ResidentialUnits.Sum(unit => unit.Persons.GetValue() * (unit.Units.GetValue() ?? 0))));
        }

        [DependsOn(5812)]
        [DependsOn(5736)]
        [Affects(5809)]
        public void CalculateSubsidyPercentOfResidentialTotalSchemeCost()
        {
            // Subsidy as a share of residential total scheme cost, with no fallback when Divide
            // returns null.
            this.SubsidyPercentOfResidentialTotalSchemeCost.SetValue(Converter.Divide(SubsidyTotal.GetValue(), ResidentialTotalSchemeCost.GetValue()));
        }

        [DependsOn(5737, 6223)]
        [DependsOn(5312, 6223)]
        [DependsOn(5888)]
        [DependsOn(5312, 5997)]
        [Affects(5736)]
        //Residential total scheme cost
        public void CalculateResidentialTotalSchemeCost()
        {
            // Sums over ResidentialUnits rather than ValidUnits, weighting each type's scheme cost
            // by unit count.
            ResidentialTotalSchemeCost.SetValue(ResidentialUnits.Sum(unit => unit.TotalSchemeCost.GetValue() * (unit.Units.GetValue() ?? 0)));
        }

        [DependsOn(5861)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6086)]
        [Affects(5725)]
        //Receipts from initial sales per person
        public void CalculateReceiptsFromInitialSalesPerPerson()
        {
            // TotalSalesPersons is passed directly, without GetValue; a null result is stored as
            // 0.
            this.ReceiptsFromInitialSalesPerPerson.SetValue(Converter.Divide(TotalInitialSales.GetValue(), TotalSalesPersons).GetValueOrDefault());
        }

        [DependsOn(5861)]
        [DependsOn(5888)]
        [Affects(5724)]
        //Receipts from initial sales % of TSC
        public void CalculateReceiptsFromInitialSalesPercentOfTSC()
        {
            this.ReceiptsFromInitialSalesPercentOfTSC.SetValue(Converter.Divide(TotalInitialSales.GetValue(), TotalSchemeCost.GetValue()).GetValueOrDefault());
        }

        [DependsOn(5562)]
        [DependsOn(5829)]
        [Affects(5566)]
        public void CalculateLoanAdjustmentPerUnit()
        {
            // Unlike the RSL contribution ratios below, a null from Divide is stored as null here
            // and in the next two methods.
            LoanAdjustmentPerUnit.SetValue(Converter.Divide(LoanAdjustmentAmount.GetValue(), SumUnits.GetValue()));
        }

        [DependsOn(5562)]
        [DependsOn(5876)]
        [Affects(5565)]
        public void CalculateLoanAdjustmentPerPerson()
        {
            this.LoanAdjustmentPerPerson.SetValue(Converter.Divide(LoanAdjustmentAmount.GetValue(), TotalPersons.GetValue()));
        }

        [DependsOn(5562)]
        [DependsOn(5888)]
        [Affects(5564)]
        //% of TSC
        public void CalculateLoanAdjustmentPercentOfTSC()
        {
            LoanAdjustmentPercentOfTSC.SetValue(Converter.Divide(LoanAdjustmentAmount.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5745)]
        [DependsOn(5829)]
        [Affects(5744)]
        public void CalculateRSLCapitalContributionPerUnit()
        {
            // A null from Divide is stored as 0 in this method and the two that follow.
            RSLCapitalContributionPerUnit.SetValue(Converter.Divide(RslContribution.GetValue(), SumUnits.GetValue()) ?? 0);
        }

        [DependsOn(5745)]
        [DependsOn(5876)]
        [Affects(5743)]
        //per person
        public void CalculateRSLCapitalContributionPerPerson()
        {
            RSLCapitalContributionPerPerson.SetValue(Converter.Divide(RslContribution.GetValue(), TotalPersons.GetValue()) ?? 0);
        }

        [DependsOn(5745)]
        [DependsOn(5888)]
        [Affects(5742)]
        //% of TSC
        public void CalculateRSLCapitalContributionPercentOfTSC()
        {
            RSLCapitalContributionPercentOfTSC.SetValue(Converter.Divide(RslContribution.GetValue(), TotalSchemeCost.GetValue()) ?? 0);
        }

        [DependsOn(5888)]
        [DependsOn(5899)]
        [DependsOn(5861)]
        [DependsOn(5562)]
        [DependsOn(5745)]
        [Affects(5677)]
        public virtual void CalculateNetLoan()
        {
            // Net loan is total scheme cost minus all other funding. For example, 1,000,000 −
            // (300,000 + 200,000 + 50,000 + 100,000) = 350,000. The method is virtual, so a
            // derived appraisal may replace this formula.
            NetLoan.SetValue(TotalSchemeCost.GetValue() - (TotalSubsidy.GetValue() + TotalInitialSales.GetValue() + LoanAdjustmentAmount.GetValue() + RslContribution.GetValue()));
        }

        [DependsOn(5677)]
        [DependsOn(5829)]
        [Affects(5683)]
        //per unit
        public void CalculateNetLoanPerUnit()
        {
            this.NetLoanPerUnit.SetValue(Converter.Divide(NetLoan.GetValue(), SumUnits.GetValue()) ?? 0);
        }

        [DependsOn(5677)]
        [DependsOn(5876)]
        [Affects(5682)]
        //per person
        public void CalculateNetLoanPerPerson()
        {
            this.NetLoanPerPerson.SetValue(Converter.Divide(NetLoan.GetValue(), TotalPersons.GetValue()) ?? 0);
        }

        [DependsOn(5677)]
        [DependsOn(5888)]
        [Affects(5681)]
        //% of TSC
        public void CalculateNetLoanPercentOfTSC()
        {
            NetLoanPercentOfTSC.SetValue(Converter.Divide(NetLoan.GetValue(), TotalSchemeCost.GetValue()) ?? 0);
        }

        [DependsOn(5677)]
        [DependsOn(5723)]
        [DependsOn(5562)]
        [DependsOn(5745)]
        [Affects(5884)]
        public void CalculateTotalRSLFunding()
        {
            // Adds the loan adjustment and RSL contribution back onto the net loan. With the base
            // NetLoan formula this equals total scheme cost minus subsidy and initial sales, e.g.
            // 350,000 + 50,000 + 100,000 = 500,000.
            this.TotalRSLFunding.SetValue(NetLoan.GetValue() + LoanAdjustmentAmount.GetValue() + RslContribution.GetValue());
        }

        [DependsOn(5884)]
        [DependsOn(5829)]
        [Affects(5887)]
        //per unit
        public void CalculateTotalRSLFundingPerUnit()
        {
            TotalRSLFundingPerUnit.SetValue(Converter.Divide(TotalRSLFunding.GetValue(), SumUnits.GetValue()) ?? 0);
        }

        [DependsOn(5884)]
        [DependsOn(5876)]
        [Affects(5886)]
        //per person
        public void CalculateTotalRSLFundingPerPerson()
        {
            this.TotalRSLFundingPerPerson.SetValue(Converter.Divide(TotalRSLFunding.GetValue(), TotalPersons.GetValue()) ?? 0);
        }

        [DependsOn(5884)]
        [DependsOn(5888)]
        [Affects(5885)]
        //% of TSC
        public void CalculateTotalRSLFundingPercentOfTSC()
        {
            TotalRSLFundingPercentOfTSC.SetValue(Converter.Divide(TotalRSLFunding.GetValue(), TotalSchemeCost.GetValue()) ?? 0);
        }

        [Affects(5141)]
        public void CalculateTotalSpendInTSCAvailable()
        {
            // Always set to zero; the per-unit figure below divides this value.
            TotalSpendInTSCAvailable.SetValue(0m);
        }

        [DependsOn(5141)]
        [DependsOn(5829)]
        [Affects(5142)]
        //per unit
        public void CalculateTotalSpendInTSCAvailablePerUnit()
        {
            // Divides the fixed-zero total by the unit count, storing 0 when Divide returns null.
            TotalSpendInTSCAvailablePerUnit.SetValue(Converter.Divide(TotalSpendInTSCAvailable.GetValue(), SumUnits.GetValue()) ?? 0);
        }

        [DependsOn(5899)]
        [DependsOn(5888)]
        [Affects(5461)]
        //Total subsidy % of TSC
        public void CalculateDevelopmentSubsidyPercentOfTSC()
        {
            // Subsidy as a share of total scheme cost; a null from Divide is stored as 0.
            DevelopmentSubsidyPercentOfTSC.SetValue(Converter.Divide(TotalSubsidy.GetValue(), TotalSchemeCost.GetValue()) ?? 0);
        }

        [DependsOn(5899)]
        [DependsOn(5871)]
        [Affects(5460)]
        //Total subsidy % of MSV
        public void CalculateDevelopmentSubsidyPercentOfMSV()
        {
            // Same division against total market sales value.
            DevelopmentSubsidyPercentOfMSV.SetValue(Converter.Divide(TotalSubsidy.GetValue(), TotalMarketSalesValue.GetValue()) ?? 0);
        }

        [DependsOn(5745)]
        [DependsOn(5888)]
        [Affects(5264)]
        public void CalculateRSLCapitalContributionAtYear1PercentOfTSC()
        {
            // Performs the same division as CalculateRSLCapitalContributionPercentOfTSC, storing
            // it in a separate year-1 property.
            RSLCapitalContributionAtYear1PercentOfTSC.SetValue(Converter.Divide(RslContribution.GetValue(), TotalSchemeCost.GetValue()) ?? 0);
        }

        [DependsOn(5745)]
        [DependsOn(5871)]
        [Affects(5263)]
        public void CalculateRSLCapitalContributionAtYear1PercentOfMSV()
        {
            // Uses the same contribution against market sales value.
            RSLCapitalContributionAtYear1PercentOfMSV.SetValue(Converter.Divide(RslContribution.GetValue(), TotalMarketSalesValue.GetValue()) ?? 0);
        }

        [DependsOn(5677)]
        [DependsOn(5861)]
        [Affects(5678)]
        public void CalculateNetLoanBeforeSales()
        {
            // Adds initial sales receipts back onto the net loan, e.g. 350,000 + 200,000 =
            // 550,000, giving the loan before sales income.
            NetLoanBeforeSales.SetValue(NetLoan.GetValue() + TotalInitialSales.GetValue());
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6271)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6023)]
        [DependsOn(5312, 6272)]
        [Affects(6274)]
        public void CalculateDeferredSales()
        {
            // Uses SafeUnits rather than Units.GetValue() ?? 0 as the weight for each type's
            // future sales.
            decimal deferredSales = default;
            foreach (cUnitType unit in this.ValidUnits)
                deferredSales += unit.FutureSales * unit.SafeUnits;
            this.DeferredSales.SetValue(deferredSales);
        }

        [DependsOn(5678)]
        [DependsOn(5888)]
        [Affects(5680)]
        public void CalculateNetLoanBeforeSalesPercentOfTsc()
        {
            // Neither this ratio nor the market-value one below falls back to 0 when Divide
            // returns null.
            NetLoanBeforeSalesPercentOfTsc.SetValue(Converter.Divide(NetLoanBeforeSales.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5678)]
        [DependsOn(5871)]
        [Affects(5679)]
        public void CalculateNetLoanBeforeSalesPercentOfMsv()
        {
            NetLoanBeforeSalesPercentOfMsv.SetValue(Converter.Divide(NetLoanBeforeSales.GetValue(), TotalMarketSalesValue.GetValue()));
        }


        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6072)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6017)]
        [DependsOn(5312, 6003)]
        [DependsOn(5312, 6210)]
        [Affects(5696)]
        public void CalculateNPVOfNetRentOnly()
        {
            // Sums the same per-unit figure as CalculateNetPresentValueOfNetRent, but weights it
            // by SafeUnits and stores it in NPVOfNetRentOnly.
            NPVOfNetRentOnly.SetValue(ValidUnits.Sum(u => u.NetPresentValueOfNetRentAtFH.GetValue() * u.SafeUnits));
        }

        #endregion general

        #endregion Calculations
    }
}
