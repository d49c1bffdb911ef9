/*
 * Rolls per-unit-type appraisal figures up into scheme totals for loan, interest, subsidy, land
 * discount, rent and allowances, and derives ratios from those totals. Most methods do one of two
 * things: sum a unit-type value over UnitTypes or ValidUnits, weighted by that type's unit count,
 * or divide one stored total by another through Converter.Divide and store the quotient. Every
 * method reads values that other methods store, so a ratio is only current if the total it divides
 * was recalculated first. For example, CalculateTotalLoan lists Affects(5891), while
 * CalculateTotalLoanPerUnit and CalculateTotalLoanPerPersons list DependsOn(5891). TriggerBaseRate
 * runs a fixed chain of recalculations inside one guarded block, and the year-X rent methods read
 * a single year from GetLTCF().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRABETRO.BL.Core;
using System.Xml.Serialization;
using ProValLS.BusinessRules;
using Interfaces;

namespace ProValLS.BusinessRules
{
	public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IProVal, IHaveAppraisal, ICalculator, ProValCashflow.IHasCashflow
	{
        /// <summary>
        /// Runs a fixed sequence of recalculations, from major repairs at year X through to the
        /// long-term cash flow, as one unit of work.
        /// </summary>
        [DependsOn(6428, 6429)]
        [DependsOn(6679, 6680)]
        [DependsOn(6679, 6387)]
        [DependsOn(6679, 6383)]
        [DependsOn(6678)]
        [DependsOn(6811)]
        public void TriggerBaseRate()
        {
            // Because every step sits in one try block, an exception in an early step skips all
            // later steps, leaving those values as they were.
            try
            {
                CalculateMajorRepairsTotalAtYearX();
                CalculateCapitalisedGroundRent();
                CalculateNpvCapitalReceipts();
                RecalculateNPVOfStaircasing();
                CalculateInflatedMarketRent();
                CalculateRentList();
                RecalculateNetRentList();
                // The cash flow calculation runs last, after the rent, staircasing and capital
                // receipt values above have been refreshed.
                TriggerLTCFCalculation();
            }
            catch (Exception e)
            {
                // The exception is logged, and CalculationException.Throw is called without it, so
                // the original exception object is not rethrown from here.
                HelperFuncs.Writeline(e);
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// Delegates to each unit type. It iterates UnitTypes rather than ValidUnits, so every
        /// entry in UnitTypes is recalculated.
        /// </summary>
        [DependsOn(5888)]
        [DependsOn(5842)]
        [DependsOn(5904)]
        [DependsOn(5861)]
        [DependsOn(5562)]
        public void CalculateAllocatedLoanAdjustmentExcludingAcqCost()
        {
            foreach (cUnitType unit in UnitTypes)
            {
                unit.CalculateAllocatedLoanAdjustmentExcludingAcqCost();
            }
        }

        /// <summary>
        /// Total loan is the scheme cost less subsidy, first-month sales, the loan adjustment and
        /// the RSL contribution.
        /// </summary>
        [DependsOn(5888)]
        [DependsOn(5899)]
        [DependsOn(5862)]
        [DependsOn(5562)]
        [DependsOn(5745)]
        [Affects(5891)]
        public void CalculateTotalLoan()
        {
            // Example: a scheme cost of 1,000,000, subsidy of 200,000, month-1 sales of 100,000,
            // an adjustment of 50,000 and a contribution of 25,000 give a loan of 625,000.
            TotalLoan.SetValue(TotalSchemeCost.GetValue() - TotalSubsidy.GetValue() - TotalMonth1Sales.GetValue() - (LoanAdjustmentAmount.GetValue() + RslContribution.GetValue()));
        }

        /// <summary>
        /// Sums each valid unit type's discounted opening loan weighted by SafeUnits.
        /// </summary>
        [DependsOn(5312, 6151)]
        [DependsOn(5312, 6223)]
        [Affects(5892)]
        public void CalculateDiscountedTotalLoan()
        {
            // Example: 10 units at 50,000 and 5 units at 80,000 give 900,000.
            DiscountedTotalLoan.SetValue(ValidUnits.Sum(u => u.SafeUnits * u.DiscountedOpeningLoan.GetValue()));
        }

        /// <summary>
        /// Per-unit and per-person loan figures divide the stored TotalLoan, so CalculateTotalLoan
        /// must have run first.
        /// </summary>
        [DependsOn(5891)]
        [DependsOn(5829)]
        [Affects(5890)]
        public void CalculateTotalLoanPerUnit()
        {
            // GetValueOrDefault turns a null quotient into 0, so this figure is stored as 0 rather
            // than null.
            TotalLoanPerUnit.SetValue(Converter.Divide(TotalLoan.GetValue(), SumUnits.GetValue()).GetValueOrDefault());
        }

        [DependsOn(5891)]
        [DependsOn(5876)]
        [Affects(5889)]
        public void CalculateTotalLoanPerPersons()
        {
            TotalLoanPerPerson.SetValue(Converter.Divide(TotalLoan.GetValue(), TotalPersons.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// TotalInterestCost is the negated scheme interest, so 12,000 of interest is stored as
        /// -12,000. The per-unit interest cost is then recalculated for each unit type.
        /// </summary>
        [DependsOn(5312, 5241)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312)]
        [DependsOn(5865)]
        [Affects(5866)]
        public void CalculateUnitTotalInterestCost()
        {
            TotalInterestCost.SetValue(-TotalInterest.GetValue());
            CalculateAllUnits(unit => unit.CalculateTotalInterestCost());
        }

        /// <summary>
        /// Interest ratios divide TotalInterest by a scheme measure. The per-unit and per-person
        /// versions store 0 in place of a null quotient.
        /// </summary>
        [DependsOn(5865)]
        [DependsOn(5829)]
        [Affects(5870)]
        public void CalculateTotalInterestPerUnit()
        {
            TotalInterestPerUnit.SetValue(Converter.Divide(TotalInterest.GetValue(), SumUnits.GetValue()).GetValueOrDefault());
        }

        [DependsOn(5865)]
        [DependsOn(5876)]
        [Affects(5869)]
        public void CalculateTotalInterestPerPerson()
        {
            TotalInterestPerPerson.SetValue(Converter.Divide(TotalInterest.GetValue(), TotalPersons.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Percentage of market sales value, again with a null quotient coerced to 0.
        /// </summary>
        [DependsOn(5865)]
        [DependsOn(5871)]
        [Affects(5867)]
        public void CalculateTotalInterestPcMSV()
        {
            TotalInterestPcMSV.SetValue(Converter.Divide(TotalInterest.GetValue(), TotalMarketSalesValue.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Unlike the three ratios above, this one and the per-m² and per-habitable-room ratios
        /// store the nullable quotient as it is.
        /// </summary>
        [DependsOn(5865)]
        [DependsOn(5888)]
        [Affects(5868)]
        public void CalculateTotalInterestPcTSC()
        {
            TotalInterestPcTSC.SetValue(Converter.Divide(TotalInterest.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5498)]
        [DependsOn(5865)]
        [Affects(5069)]
        public void CalculateTotalInterestPerM2()
        {
            TotalInterestPcM2.SetValue(Converter.Divide(TotalInterest.GetValue(), GrossArea.GetValue()));
        }

        [DependsOn(5860)]
        [DependsOn(5865)]
        [Affects(5070)]
        public void CalculateTotalInterestPcHabRoom()
        {
            TotalInterestPcHabRoom.SetValue(Converter.Divide(TotalInterest.GetValue(), TotalHabRooms.GetValue()));
        }

        /// <summary>
        /// When the loan rate changes, the rent-based affordable loan is recalculated for each
        /// valid unit type only.
        /// </summary>
        [DependsOn(6320)]
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        public void OnLoanRateChange()
        {
            foreach (cUnitType unit in ValidUnits)
            {
                unit.CalculateAffordableLoanOnRent();
            }
        }

        /// <summary>
        /// Scheme subsidy is taken directly from the unit-subsidy total, so
        /// CalculateTotalUnitSubsidy must run before this.
        /// </summary>
        [DependsOn(5904)]
        [Affects(5899)]
        public virtual void CalculateTotalSubsidy()
        {
            TotalSubsidy.SetValue(TotalUnitSubsidy.GetValue());
        }

        /// <summary>
        /// Subsidy ratios divide TotalSubsidy by units, persons, gross area or scheme cost and keep
        /// a null quotient as null.
        /// </summary>
        [DependsOn(5829)]
        [DependsOn(5899)]
        [Affects(5900)]
        public void CalculateTotalSubsidyPerUnit()
        {
            TotalSubsidyPerUnit.SetValue(Converter.Divide(TotalSubsidy.GetValue(), SumUnits.GetValue()));
        }

        [DependsOn(5876)]
        [DependsOn(5899)]
        [Affects(5901)]
        public void CalculateTotalSubsidyPerPerson()
        {
            TotalSubsidyPerPerson.SetValue(Converter.Divide(TotalSubsidy.GetValue(), TotalPersons.GetValue()));
        }

        [DependsOn(5498)]
        [DependsOn(5899)]
        [Affects(5902)]
        public void CalculateTotalSubsidyPerM2()
        {
            TotalSubsidyPerM2.SetValue(Converter.Divide(TotalSubsidy.GetValue(), GrossArea.GetValue()));
        }

        [DependsOn(5888)]
        [DependsOn(5899)]
        [Affects(5903)]
        public void CalculateTotalSubsidyPerTSC()
        {
            TotalSubsidyPerTSC.SetValue(Converter.Divide(TotalSubsidy.GetValue(), TotalSchemeCost.GetValue()));
        }

        /// <summary>
        /// Sums the grant received per unit times the unit count across valid unit types.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5244)]
        [DependsOn(5312, 6223)]
        [Affects(5904)]
        public void CalculateTotalUnitSubsidy()
        {
            decimal total = 0m;
            foreach (cUnitType unit in ValidUnits)
            {
                int? units = unit.Units.GetValue();
                // A unit type whose Units is null is left out of the sum entirely, and a null
                // grant counts as 0.
                if (units.HasValue)
                {
                    // Example: 4 units with a grant of 30,000 add 120,000, and a type with null
                    // Units adds nothing.
                    total += unit.UnitGrantValRcvd.GetValue().GetValueOrDefault() * units.Value;
                }
            }
            TotalUnitSubsidy.SetValue(total);
        }

        /// <summary>
        /// Recalculates each valid unit type's allowances through the unit's timestamp-clearing
        /// variant.
        /// </summary>
        [DependsOn(5384)]
        public void CalculateUnitAllowances()
        {
            CalculateValidUnits(u => u.CalculateAllowancesClearTimestamp());
        }

        /// <summary>
        /// The land discount is market value less acquisition cost, and it is blank when no market
        /// value is set.
        /// </summary>
        [DependsOn(5842)]
        [DependsOn(5534)]
        [Affects(5536)]
        public void CalculateLandDiscountValue()
        {
            decimal? marketValue = LandDiscountMarketValue.GetValue();
            // A zero market value is treated like a missing one, so the discount is cleared rather
            // than computed as minus the acquisition cost.
            if (!marketValue.HasValue || marketValue.Value == 0m)
            {
                LandDiscountValue.SetValue(null);
                return;
            }
            // Example: a market value of 500,000 and an acquisition cost of 420,000 give 80,000.
            LandDiscountValue.SetValue(marketValue.Value - TotalAcqCost.GetValue());
        }

        /// <summary>
        /// The divisor is LandDiscountMarketValue, so the example above gives 80,000 / 500,000 =
        /// 0.16.
        /// </summary>
        [DependsOn(5536)]
        [DependsOn(5534)]
        [Affects(5537)]
        public void CalculateLandDiscountValuePcAcqCost()
        {
            LandDiscountValuePcAcqCost.SetValue(Converter.Divide(LandDiscountValue.GetValue(), LandDiscountMarketValue.GetValue()));
        }

        /// <summary>
        /// Reads net rent for the chosen year-X from the long-term cash flow, shifted by the year-1
        /// month offset.
        /// </summary>
        [DependsOn(5585, 5109)]
        [Affects(5153)]
        public void CalculateYearXNetRent()
        {
            // Cleared first, so a missing year or a missing cash flow item leaves null instead of
            // a stale figure.
            YearXNetRent.SetValue(null);
            if (YearXRentYieldYear.GetValue().HasValue)
            {
                ILTCFItem item = GetLTCF().GetLongTermYear(YearXRentYieldYear.GetValue().Value, GetYear1MonthsOffset());
                if (item != null)
                {
                    YearXNetRent.SetValue(item.GetNetRent());
                }
            }
        }

        /// <summary>
        /// Year-X and year-1 rent ratios divide a stored rent by market sales value, scheme cost or
        /// acquisition cost, and keep a null quotient as null.
        /// </summary>
        [DependsOn(5153)]
        [DependsOn(5871)]
        [Affects(5253)]
        public void CalculateYearXNetRentPcMSV()
        {
            YearXNetRentPcMSV.SetValue(Converter.Divide(YearXNetRent.GetValue(), TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(5153)]
        [DependsOn(5888)]
        [Affects(6257)]
        public void CalculateYearXNetRentPcTSC()
        {
            YearXNetRentPcTSC.SetValue(Converter.Divide(YearXNetRent.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5153)]
        [DependsOn(5842)]
        [Affects(5252)]
        public void CalculateYearXNetRentPcAcqCost()
        {
            YearXNetRentPcAcqCost.SetValue(Converter.Divide(YearXNetRent.GetValue(), TotalAcqCost.GetValue()));
        }

        /// <summary>
        /// Same lookup as the year-X net rent, but it takes the gross income of that cash flow
        /// year.
        /// </summary>
        [DependsOn(5585, 5267)]
        [Affects(5135)]
        public void CalculateYearXGrossRent()
        {
            // Reset before the early return, so an unset year leaves the value null.
            YearXGrossRent.SetValue(null);
            if (!YearXRentYieldYear.GetValue().HasValue)
            {
                return;
            }
            ILTCFItem item = GetLTCF().GetLongTermYear(YearXRentYieldYear.GetValue().Value, GetYear1MonthsOffset());
            if (item != null)
            {
                YearXGrossRent.SetValue(item.GetGrossIncome());
            }
        }

        [DependsOn(5135)]
        [DependsOn(5871)]
        [Affects(5302)]
        public void CalculateYearXGrossRentPcMSV()
        {
            YearXGrossRentPcMSV.SetValue(Converter.Divide(YearXGrossRent.GetValue(), TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(5135)]
        [DependsOn(5888)]
        [Affects(5303)]
        public void CalculateYearXGrossRentPcTSC()
        {
            YearXGrossRentPcTSC.SetValue(Converter.Divide(YearXGrossRent.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5135)]
        [DependsOn(5842)]
        [Affects(5301)]
        public void CalculateYearXGrossRentPcAcqCost()
        {
            YearXGrossRentPcAcqCost.SetValue(Converter.Divide(YearXGrossRent.GetValue(), TotalAcqCost.GetValue()));
        }

        /// <summary>
        /// Year-1 gross rent ratios read Year1GrossRent, which none of the methods here set.
        /// </summary>
        [DependsOn(5122)]
        [DependsOn(5871)]
        [Affects(5300)]
        public void CalculateYear1GrossRentPcMSV()
        {
            Year1GrossRentPcMSV.SetValue(Converter.Divide(Year1GrossRent.GetValue(), TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(5122)]
        [DependsOn(5888)]
        [Affects(6251)]
        public void CalculateYear1GrossRentPcTSC()
        {
            Year1GrossRentPcTSC.SetValue(Converter.Divide(Year1GrossRent.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(5122)]
        [DependsOn(5842)]
        [Affects(5299)]
        public void CalculateYear1GrossRentPcAcqCost()
        {
            Year1GrossRentPcAcqCost.SetValue(Converter.Divide(Year1GrossRent.GetValue(), TotalAcqCost.GetValue()));
        }

        /// <summary>
        /// Year-1 net rent ratios use the total from CalculateYear1NetRent, so that method must run
        /// first.
        /// </summary>
        [DependsOn(6252)]
        [DependsOn(5871)]
        [Affects(6254)]
        public void CalculateYear1NetRentPcMSV()
        {
            Year1NetRentPcMSV.SetValue(Converter.Divide(Year1NetRent.GetValue(), TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(6252)]
        [DependsOn(5888)]
        [Affects(6255)]
        public void CalculateYear1NetRentPcTSC()
        {
            Year1NetRentPcTSC.SetValue(Converter.Divide(Year1NetRent.GetValue(), TotalSchemeCost.GetValue()));
        }

        [DependsOn(6252)]
        [DependsOn(5842)]
        [Affects(6253)]
        public void CalculateYear1NetRentPcAcqCost()
        {
            Year1NetRentPcAcqCost.SetValue(Converter.Divide(Year1NetRent.GetValue(), TotalAcqCost.GetValue()));
        }

        /// <summary>
        /// Unit-count-weighted sum over valid unit types of each type's year-1 gross rent with
        /// service charges and ground rent included.
        /// </summary>
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6338)]
        [DependsOn(5312, 6358)]
        [Affects(6339)]
        public void CalculateYear1GrossRentPlusServiceChargesAndGroundRent()
        {
            Year1GrossRentPlusServiceChargesAndGroundRent.SetValue(ValidUnits.Sum(u => u.Year1GrossRentPlusServiceChargesAndGroundRent.GetValue() * u.SafeUnits));
        }

        /// <summary>
        /// Sums each valid type's year-1 net rent times its unit count.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5585, 6223)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6241)]
        [Affects(6252)]
        public void CalculateYear1NetRent()
        {
            decimal total = 0m;
            foreach (cUnitType unit in ValidUnits)
            {
                // A null unit count multiplies by 0, so that type adds nothing.
                total += unit.Year1NetRent.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }
            Year1NetRent.SetValue(total);
        }

        /// <summary>
        /// Guards the weeks-per-year setting: a zero or negative value is replaced with 52.18.
        /// </summary>
        [DependsOn(6248)]
        public void CheckResRentPerWeek()
        {
            if (WeeksPerYear.GetValue() <= 0m)
            {
                WeeksPerYear.SetValue(52.18m);
            }
        }

        /// <summary>
        /// For every unit type, point rent is recalculated before the weekly-rent change handler
        /// runs, so the handler sees the new point rent.
        /// </summary>
        [DependsOn(6248)]
        public void CalculateResRentPerWeek()
        {
            foreach (cUnitType unit in UnitTypes)
            {
                unit.CalculatePointRent();
                unit.ResRentPerWeekValueChanged();
            }
        }

        /// <summary>
        /// Each valid unit type recalculates its own figure before it is added, so the total never
        /// uses a stale per-unit value.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5585, 6223)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6100)]
        [DependsOn(6248)]
        [Affects(6101)]
        public void CalculateYear1GrossRent5218()
        {
            decimal total = 0m;
            foreach (cUnitType unit in ValidUnits)
            {
                unit.CalculateYear1GrossRent5218();
                // A null unit figure counts as 0, and the weight is SafeUnits rather than Units.
                total += unit.Year1GrossRent5218.GetValue().GetValueOrDefault() * unit.SafeUnits;
            }
            Year1GrossRent5218.SetValue(total);
        }

        /// <summary>
        /// Each of these single-item methods stores the year-1 amount of one allowance category
        /// from GetAllowanceForYear.
        /// </summary>
        [Affects(5131)]
        public void CalculateYear1ServiceCharges()
        {
            Year1ServiceCharges.SetValue(GetAllowanceForYear(1, Allowances.ServiceCharges));
        }

        [Affects(5132)]
        public void CalculateYear1ServiceCost()
        {
            Year1ServiceCost.SetValue(GetAllowanceForYear(1, Allowances.ServicesCost));
        }

        [Affects(5124)]
        public void CalculateYear1GroundRent()
        {
            Year1GroundRent.SetValue(GetAllowanceForYear(1, Allowances.GroundRent));
        }

        /// <summary>
        /// Capitalised ground rent is recalculated per unit type; the scheme does not store a total
        /// of its own here.
        /// </summary>
        [DependsOn(5124)]
        [DependsOn(5387)]
        [DependsOn(5504)]
        [DependsOn(5444)]
        [Affects(5312, 5994)]
        public void CalculateCapitalisedGroundRent()
        {
            CalculateAllUnits(unit => unit.CalculateCapitalisedGroundRent());
        }

        [Affects(5125)]
        public void CalculateYear1OtherIncome()
        {
            Year1OtherIncome.SetValue(GetAllowanceForYear(1, Allowances.OtherIncome));
        }

        [Affects(5136)]
        public void CalculateYear1ManAgent()
        {
            Year1ManAgent.SetValue(GetAllowanceForYear(1, Allowances.ManagingAgent));
        }

        /// <summary>
        /// Management plus maintenance for year 1, read from stored fields that
        /// CalculateYear1Allowances sets.
        /// </summary>
        [DependsOn(5128)]
        [DependsOn(5126)]
        [Affects(5129)]
        public void CalculateYear1ManAndMaint()
        {
            Year1ManAndMaint.SetValue(Year1Managment.GetValue() + Year1Maintenance.GetValue());
        }

        /// <summary>
        /// Refreshes eleven year-1 allowance fields and then totals eight of them. Other income,
        /// ground rent and service charges are stored but left out of the sum.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 5229)]
        [Affects(5138)]
        public void CalculateYear1Allowances()
        {
            Year1OtherIncome.SetValue(GetAllowanceForYear(1, Allowances.OtherIncome));
            Year1GroundRent.SetValue(GetAllowanceForYear(1, Allowances.GroundRent));
            Year1Maintenance.SetValue(GetAllowanceForYear(1, Allowances.Maintenence));
            Year1MajorRepairs.SetValue(GetAllowanceForYear(1, Allowances.MajorRepairs));
            Year1ManAgent.SetValue(GetAllowanceForYear(1, Allowances.ManagingAgent));
            Year1AnotherAllowance.SetValue(GetAllowanceForYear(1, Allowances.OtherAllowance));
            Year1ReinstatementCost.SetValue(GetAllowanceForYear(1, Allowances.ReinstatementCost));
            Year1Managment.SetValue(GetAllowanceForYear(1, Allowances.RSLManagement));
            Year1ServiceCharges.SetValue(GetAllowanceForYear(1, Allowances.ServiceCharges));
            Year1ServiceCost.SetValue(GetAllowanceForYear(1, Allowances.ServicesCost));
            Year1VoidsAndBadDebts.SetValue(GetAllowanceForYear(1, Allowances.Voids));
            // Service cost is the only term coerced from null to 0 here.
            Year1Allowances.SetValue(Year1Maintenance.GetValue() + Year1MajorRepairs.GetValue() + Year1ManAgent.GetValue() + Year1AnotherAllowance.GetValue() + Year1ReinstatementCost.GetValue() + Year1Managment.GetValue() + Year1ServiceCost.GetValue().GetValueOrDefault() + Year1VoidsAndBadDebts.GetValue());
        }

        /// <summary>
        /// Cost-rent and service-cost totals weight each unit type's figure by SafeUnits and sum
        /// over UnitTypes, not ValidUnits.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6240)]
        [DependsOn(5312, 6223)]
        [Affects(5118)]
        public void CalculateYear1CostRentExServiceCost()
        {
            Year1CostRentExServiceCost.SetValue(UnitTypes.Sum(u => u.Year1CostRentExServiceCost.GetValue().GetValueOrDefault() * u.SafeUnits));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 5999)]
        [DependsOn(5312, 6223)]
        [Affects(5119)]
        public void CalculateCostRentPerWeekExServiceCosts()
        {
            CostRentPerWeekExServiceCosts.SetValue(UnitTypes.Sum(u => u.CostRentPerWeekExServiceCosts.GetValue() * u.SafeUnits));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6128)]
        [DependsOn(5312, 6223)]
        [Affects(5120)]
        public void CalculateServiceCostPW()
        {
            ServiceCostPW.SetValue(UnitTypes.Sum(u => u.ServiceCostPW.GetValue() * u.SafeUnits));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6096)]
        [DependsOn(5312, 6223)]
        [Affects(5121)]
        public void CalculateResidentialCostRentPerMonth()
        {
            ResidentialCostRentPerMonth.SetValue(UnitTypes.Sum(u => u.ResidentialCostRentPerMonth.GetValue() * u.SafeUnits));
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6097)]
        [DependsOn(5312, 6223)]
        [Affects(5115)]
        public void CalculateResidentialCostRentPerWeek2()
        {
            ResidentialCostRentPerWeek.SetValue(UnitTypes.Sum(u => u.ResidentialCostRentPerWeek.GetValue() * u.SafeUnits));
        }

        /// <summary>
        /// Year-1 commercial rent of each unit type, weighted by SafeUnits.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6241)]
        [DependsOn(5312, 6055)]
        [DependsOn(5312, 6223)]
        [Affects(5116)]
        public void CalculateCommercialRentWeekM2PerYear()
        {
            decimal commercialRent = UnitTypes.Sum(u => u.GetCommercialRentForYear(1, false, false) * u.SafeUnits);
            CommercialRentWeekM2PerYear.SetValue(commercialRent);
            CommercialRentWeekFt2PerYear.SetValue(commercialRent);
        }

        /// <summary>
        /// Reads the stored year-1 fields without recalculating them. The sum has eight terms and
        /// uses ServiceCharges where Year1Allowances uses ServiceCost.
        /// </summary>
        [DependsOn(5124)]
        [DependsOn(5125)]
        [DependsOn(5126)]
        [DependsOn(5139)]
        [DependsOn(5136)]
        [DependsOn(5137)]
        [DependsOn(5130)]
        [DependsOn(5128)]
        [DependsOn(5131)]
        [DependsOn(5134)]
        [Affects(5916)]
        public void CalculateTotalYear1Allowances()
        {
            TotalYear1Allowances.SetValue(Year1Maintenance.GetValue() + Year1MajorRepairs.GetValue() + Year1ManAgent.GetValue() + Year1AnotherAllowance.GetValue() + Year1ReinstatementCost.GetValue() + Year1Managment.GetValue() + Year1ServiceCharges.GetValue() + Year1VoidsAndBadDebts.GetValue());
        }

        /// <summary>
        /// Income is subsidy plus initial sales, for example 200,000 + 300,000 = 500,000.
        /// </summary>
        [DependsOn(5861)]
        [DependsOn(5899)]
        [Affects(5913)]
        public void CalculateTotalIncome()
        {
            TotalIncome.SetValue(TotalSubsidy.GetValue() + TotalInitialSales.GetValue());
        }

        /// <summary>
        /// Divides the stored TotalIncome, so CalculateTotalIncome must run first. A null quotient
        /// stays null.
        /// </summary>
        [DependsOn(5913)]
        [DependsOn(5829)]
        [Affects(5914)]
        public void CalculateTotalIncomePerUnit()
        {
            TotalIncomePerUnit.SetValue(Converter.Divide(TotalIncome.GetValue(), SumUnits.GetValue()));
        }
    }
}
