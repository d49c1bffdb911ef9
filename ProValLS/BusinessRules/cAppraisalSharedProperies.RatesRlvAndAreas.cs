/*
 * Scheme-level figures for an appraisal are derived here from its unit types, mostly by walking
 * ValidUnits, weighting a per-unit value by the unit count and writing the total with SetValue.
 * The DependsOn and Affects attributes on each method name the properties whose change should
 * rerun it and the properties it writes; they are the only link between these methods. Besides the
 * totals, the code keeps the financial-year start and end months in step and pushes the cashflow
 * start month into every cashflow. It also builds short percentage summaries of the inflation
 * margin lists, joins the site address into the header and spreads any extra gross floor area over
 * the units.
 */
namespace ProValLS.BusinessRules
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using ConfigurationSettings;
    using Interfaces;
    using ProValCashflow;
    using DRABETRO.BL.Core;
    using static ProValLS.BusinessRules.Functions;


    public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IProVal, IHaveAppraisal, ICalculator, ISerializable, INamed, IHasCashflow
    {
        /// <summary>
        /// Every inflation margin list, a change to any entry's year or value, and BaseRate are
        /// declared as triggers. The work is handed to CalculateAllUnits with a delegate that makes
        /// a unit rebuild its own net rent list, so the per-year rent figures are produced inside
        /// each unit, not here.
        /// </summary>
        [DependsOn(nameof(ServicesInflationMargin))]
        [DependsOn(nameof(ServicesInflationMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ServicesInflationMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(ResMsvMargin))]
        [DependsOn(nameof(ResMsvMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ResMsvMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(ComRentInflationMargin))]
        [DependsOn(nameof(ComRentInflationMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ComRentInflationMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(ManagementMargin))]
        [DependsOn(nameof(ManagementMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ManagementMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(MaintenanceMargin))]
        [DependsOn(nameof(MaintenanceMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(MaintenanceMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(ResRentInflationMargin))]
        [DependsOn(nameof(ResRentInflationMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ResRentInflationMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(OtherAllowanceMargin))]
        [DependsOn(nameof(OtherAllowanceMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(OtherAllowanceMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(MajorRepairsMargin))]
        [DependsOn(nameof(MajorRepairsMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(MajorRepairsMargin), nameof(ToYear.Value))]
        [DependsOn(nameof(BaseRate))]
        public void RecalculateNetRentList()
        {
            CalculateAllUnits(unit => unit.CalculateNetRentList());
        }


        /// <summary>
        /// Just a default handover date
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(FirstHandoverDate))]
        [Affects(nameof(UnitTypes), nameof(cUnitType.HandoverDate))]
        public void CalculateUnitHandoverDate()
        {
            // Only valid units are refreshed. An invalid unit keeps whatever handover date it had
            // until it becomes valid and this runs again.
            foreach (cUnitType unit in ValidUnits)
            {
                unit.CalculateHandoverDate();
            }
        }


        /// <summary>
        /// Adding 13 and taking the result mod 12 gives the month after the end month, always in
        /// the range 0 to 11. An end month of 3 gives (13 + 3) % 12 = 4, and 11 gives 0.
        /// CalculateFinancialYearEndMonth undoes this exactly for inputs 0 to 11, so a round trip
        /// through both returns the starting value.
        /// </summary>
        [DependsOn(nameof(FinancialYearEndMonth))]
        [Affects(nameof(FinancialYearStartMonth))]
        public void CalculateFinancialYearStartMonth()
        {
            FinancialYearStartMonth.SetValue((13 + FinancialYearEndMonth.GetValue()) % 12);
        }


        /// <summary>
        /// This is the inverse of CalculateFinancialYearStartMonth: (11 + start) % 12 is the month
        /// before the start. A start of 4 gives 15 % 12 = 3, and a start of 0 gives 11.
        /// </summary>
        [DependsOn(nameof(FinancialYearStartMonth))]
        [Affects(nameof(FinancialYearEndMonth))]
        public void CalculateFinancialYearEndMonth()
        {
            FinancialYearEndMonth.SetValue((11 + FinancialYearStartMonth.GetValue()) % 12);
        }


        /// <summary>
        /// The method both depends on and affects the cashflow start month, and it does nothing
        /// unless the combined cashflow is shown. The month is parsed once, so the scheme, its
        /// loans and its units all receive the same value before the combined cashflow is
        /// recalculated.
        /// </summary>
        [DependsOn(nameof(FinancialYearStartMonthCashflow))]
        [Affects(nameof(FinancialYearStartMonthCashflow))]
        public void CalculateFinancialYearStartMonthCashflow()
        {
            if (ShowCombinedCashflow)
            {
                // GetFinancialYearStartMonth may write a configured default back into
                // FinancialYearStartMonthCashflow, which is the property this method itself
                // affects.
                int financialYearStartMonth = GetFinancialYearStartMonth();

                Cashflow.FinancialYearStartMonth = financialYearStartMonth;
                // Loans and units that have no cashflow yet are skipped rather than created. They
                // pick up the month only when this runs again after they have one.
                foreach (cLoan loan in LoansWithCashflows)
                {
                    if (loan.Cashflow != null)
                    {
                        loan.Cashflow.FinancialYearStartMonth = financialYearStartMonth;
                    }
                }

                // This loop walks UnitTypes, not ValidUnits, so invalid units with a cashflow are
                // also kept on the same start month.
                foreach (cUnitType unit in UnitTypes)
                {
                    if (unit.Cashflow != null)
                    {
                        unit.Cashflow.FinancialYearStartMonth = financialYearStartMonth;
                    }
                }

                // The combined calculation runs only after every cashflow has the new month, so it
                // never mixes old and new year boundaries.
                TriggerCombinedCashflowCalculation();
            }
        }


        /// <summary>
        /// The stored month name is read first. If it is blank, the configured name is used and
        /// stored back, so later reads and the UI see the same value. The result is a month number
        /// from 1 to 12, and 4 is returned when no name is available or it cannot be parsed.
        /// </summary>
        public int GetFinancialYearStartMonth()
        {
            string value = FinancialYearStartMonthCashflow.GetValue();
            if (string.IsNullOrWhiteSpace(value))
            {
                value = Configuration.FinancialYearStartMonth;
                FinancialYearStartMonthCashflow.SetValue(value);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                return 4;
            }

            try
            {
                // With the "MMMM" pattern only a full month name in the current culture parses:
                // "April" gives 4, while "Apr" or a name from another language throws
                // FormatException and falls back to 4.
                DateTime dt = DateTime.ParseExact(value, "MMMM", CultureInfo.CurrentCulture);
                return dt.Month;
            }
            catch (FormatException)
            {
                return 4;
            }
        }


        /// <summary>
        /// No DependsOn is declared, so only callers or other triggers run this. It passes all the
        /// work to CalculateTotalInterest.
        /// </summary>
        [Affects(nameof(LongTermInterest))]
        public void CalculateLongTermInterest()
        {
            CalculateTotalInterest();
        }


        /// <summary>
        /// A missing asset value or unit count counts as zero. For example, 100,000 × 3 units plus
        /// 150,000 × (no count) gives 300,000.
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.AssetValueAtYear1))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [Affects(nameof(CapitalValueOfScheme))]
        public virtual void CalculateCapitalValueOfScheme()
        {
            decimal val = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                val += unit.AssetValueAtYear1.GetValue().GetValueOrDefault() * unit.Units.GetValue().GetValueOrDefault();
            }

            CapitalValueOfScheme.SetValue(val);
        }


        [Affects(nameof(CapitalGrowthRate))]
        public void CalculateCapitalGrowthRate()
        {
            // The growth rate is copied from the object GetLTCF returns; nothing is computed here.
            CapitalGrowthRate.SetValue(GetLTCF().CapitalGrowthRate);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NPVAssetValueAtFH))]
        [Affects(nameof(DiscountedCapitalValue))]
        public void CalculateDiscountedCapitalValue()
        {
            // The total is each valid unit's NPV asset value at first handover times its unit
            // count, with a missing count taken as zero.
            DiscountedCapitalValue.SetValue(ValidUnits.Sum(unit => unit.NPVAssetValueAtFH.GetValue() * unit.Units.GetValue().GetValueOrDefault()));
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.UnitNPVDiscountRate))]
        [Affects(nameof(DiscountRates))]
        public void CalculateDiscountRates()
        {
            // With no valid units the method returns early, and DiscountRates keeps its previous
            // text.
            if (!ValidUnits.Any())
            {
                return;
            }

            // Max over nullable rates ignores nulls and is null only if every valid unit lacks a
            // rate.
            decimal? maxInflation = ValidUnits.Max(unit => unit.UnitNPVDiscountRate.GetValue());

            // A valid unit without a discount rate is given the highest rate found, so the minimum
            // below is taken over filled-in rates.
            foreach (cUnitType unit in AllUnits)
            {
                if (unit.IsValid.GetValue())
                {
                    if (unit.UnitNPVDiscountRate.GetValue() == null)
                    {
                        unit.UnitNPVDiscountRate.SetValue(maxInflation);
                    }
                }
            }

            // If every rate was null, maxInflation stays null while minInflation becomes 0. The
            // two then differ, so the range branch runs with an empty upper bound.
            decimal minInflation = ValidUnits.Min(unit => unit.UnitNPVDiscountRate.GetValue()).GetValueOrDefault();
            // The "0.0%" format scales by 100. Rates of 0.035 everywhere give "3.5%", while 0.03
            // and 0.045 give "3.0%...4.5%".
            if (minInflation == maxInflation)
            {
                DiscountRates.SetValue(minInflation.ToString("0.0%"));
            }
            else
            {
                DiscountRates.SetValue(string.Format("{0:0.0%}...{1:0.0%}", minInflation, maxInflation));
            }
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TotalServiceCharges))]
        [Affects(nameof(TotalServiceCharges))]
        public void CalculateTotalServiceCharges()
        {
            // A missing charge or unit count counts as zero in the scheme total.
            decimal val = ValidUnits.Sum(unit => unit.TotalServiceCharges.GetValue().GetValueOrDefault() * unit.Units.GetValue().GetValueOrDefault());
            TotalServiceCharges.SetValue(val);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TotalGroundRentPA))]
        [Affects(nameof(TotalGroundRentPA))]
        public void CalculateTotalGoundRentPA()
        {
            // Ground rent per annum is weighted by unit count in the same way, with missing values
            // taken as zero.
            decimal val = ValidUnits.Sum(unit => unit.TotalGroundRentPA.GetValue().GetValueOrDefault() * unit.Units.GetValue().GetValueOrDefault());
            TotalGroundRentPA.SetValue(val);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_ResidualLoan))]
        [Affects(nameof(RLV_TotalResidualLoan))]
        public void CalculateRLV_TotalResidualLoan()
        {
            // This and the RLV totals that follow share one pattern: a per-unit RLV figure for
            // each valid unit, times its unit count (missing count as zero), summed from zero.
            // With no valid units the total written is 0.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_ResidualLoan.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalResidualLoan.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_TotalIncome))]
        [Affects(nameof(RLV_TotalTotalIncome))]
        public void CalculateRLV_TotalTotalIncome()
        {
            // Total income per unit is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_TotalIncome.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalTotalIncome.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_TotalExpenditure))]
        [Affects(nameof(RLV_TotalTotalExpenditure))]
        public void CalculateRLV_TotalTotalExpenditure()
        {
            // Total expenditure per unit is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_TotalExpenditure.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalTotalExpenditure.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_InternalSubsidy))]
        [Affects(nameof(RLV_TotalInternalSubsidy))]
        public void CalculateRLV_TotalInternalSubsidy()
        {
            // Internal subsidy per unit is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_InternalSubsidy.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalInternalSubsidy.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_SalesIncome))]
        [Affects(nameof(RLV_TotalSalesIncome))]
        public void CalculateRLV_TotalSalesIncome()
        {
            // Sales income per unit is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_SalesIncome.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalSalesIncome.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_Grant))]
        [Affects(nameof(RLV_TotalGrant))]
        public void CalculateRLV_TotalGrant()
        {
            // Grant per unit is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_Grant.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalGrant.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_TSC))]
        [Affects(nameof(RLV_TotalTSC))]
        public void CalculateRLV_TotalTSC()
        {
            // The per-unit TSC figure is weighted by the unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_TSC.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalTSC.SetValue(total);
        }


        /// <summary>
        /// Unlike the other RLV totals, this one weights by SafeUnits and is also triggered by the
        /// SecondaryLand setting and by SumUnits.
        /// </summary>
        [DependsOn(nameof(Settings.SecondaryLand))]
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(SumUnits))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_ResidualLandValue))]
        [Affects(nameof(RLV_TotalResidualLandValue))]
        public void CalculateRLV_TotalResidualLandValue()
        {
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_ResidualLandValue.GetValue() * unit.SafeUnits;
            }

            RLV_TotalResidualLandValue.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_FeesInterestTotal))]
        [Affects(nameof(RLV_FeesAndInterests))]
        public void CalculateRLV_FeesAndInterests()
        {
            // Each unit's fees-and-interest total is weighted by its unit count.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_FeesInterestTotal.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_FeesAndInterests.SetValue(total);
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.RLV_RLVPerAcre))]
        [Affects(nameof(RLV_TotalResidualLandValuePerAcre))]
        public void CalculateRLV_TotalResidualLandValuePerAcre()
        {
            // The per-acre figure of each unit is weighted by its unit count and summed, in the
            // same way as the totals above.
            decimal total = 0;
            foreach (cUnitType unit in ValidUnits)
            {
                total += unit.RLV_RLVPerAcre.GetValue() * unit.Units.GetValue().GetValueOrDefault();
            }

            RLV_TotalResidualLandValuePerAcre.SetValue(total);
        }


        [DependsOn(nameof(BaseRate))]
        public void UpdateInflationBaseRateSummary()
        {
            // The "#,0.0%" format scales by 100 and groups thousands, so 0.025 shows "2.5%" and
            // 12.5 shows "1,250.0%".
            InflationBaseRateSummary.SetValue(string.Format("{0:#,0.0%}", BaseRate.GetValue()));
        }


        [DependsOn(nameof(ResRentInflationMargin))]
        [DependsOn(nameof(ResRentInflationMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ResRentInflationMargin), nameof(ToYear.Value))]
        public void UpdateInflationRentRateSummary()
        {
            // These summaries show "(none)" for an empty list, one percentage for a single entry,
            // and otherwise "first...last" by list order rather than by size. For example, entries
            // 2%, 3% and 2.5% show "2.0%...2.5%".
            if (ResRentInflationMargin?.Count == 0)
            {
                InflationRentRateSummary.SetValue("(none)");
            }
            else if (ResRentInflationMargin?.Count == 1)
            {
                InflationRentRateSummary.SetValue(string.Format("{0:#,0.0%}", ResRentInflationMargin.First().Value.GetValue()));
            }
            else
            {
                InflationRentRateSummary?.SetValue(string.Format("{0:#,0.0%}...{1:#,0.0%}", ResRentInflationMargin.First().Value.GetValue(), ResRentInflationMargin.Last().Value.GetValue()));
            }
        }

        [DependsOn(nameof(ResMsvMargin))]
        [DependsOn(nameof(ResMsvMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ResMsvMargin), nameof(ToYear.Value))]
        public void UpdateInflationMSVRateSummary()
        {
            // The market value margin list is summarised with the same empty, single or
            // first-to-last rule.
            if (ResMsvMargin.Count == 0)
            {
                InflationMSVRateSummary.SetValue("(none)");
            }
            else if (ResMsvMargin.Count == 1)
            {
                InflationMSVRateSummary.SetValue(string.Format("{0:#,0.0%}", ResMsvMargin.First().Value.GetValue()));
            }
            else
            {
                InflationMSVRateSummary.SetValue(string.Format("{0:#,0.0%}...{1:#,0.0%}", ResMsvMargin.First().Value.GetValue(), ResMsvMargin.Last().Value.GetValue()));
            }
        }


        [DependsOn(nameof(ManagementMargin))]
        [DependsOn(nameof(ManagementMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(ManagementMargin), nameof(ToYear.Value))]
        public void UpdateInflationManagementRateSummary()
        {
            // The management margin list is summarised with the same rule.
            if (ManagementMargin.Count == 0)
            {
                InflationManagementRateSummary.SetValue("(none)");
            }
            else if (ManagementMargin.Count == 1)
            {
                InflationManagementRateSummary.SetValue(string.Format("{0:#,0.0%}", ManagementMargin.First().Value.GetValue()));
            }
            else
            {
                InflationManagementRateSummary.SetValue(string.Format("{0:#,0.0%}...{1:#,0.0%}", ManagementMargin.First().Value.GetValue(), ManagementMargin.Last().Value.GetValue()));
            }
        }


        [DependsOn(nameof(MaintenanceMargin))]
        [DependsOn(nameof(MaintenanceMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(MaintenanceMargin), nameof(ToYear.Value))]
        public void UpdateInflationMaintenanceRateSummary()
        {
            // The maintenance margin list is summarised with the same rule.
            if (MaintenanceMargin.Count == 0)
            {
                InflationMaintenanceRateSummary.SetValue("(none)");
            }
            else if (MaintenanceMargin.Count == 1)
            {
                InflationMaintenanceRateSummary.SetValue(string.Format("{0:#,0.0%}", MaintenanceMargin.First().Value.GetValue()));
            }
            else
            {
                InflationMaintenanceRateSummary.SetValue(string.Format("{0:#,0.0%}...{1:#,0.0%}", MaintenanceMargin.First().Value.GetValue(), MaintenanceMargin.Last().Value.GetValue()));
            }
        }


        [DependsOn(nameof(MajorRepairsMargin))]
        [DependsOn(nameof(MajorRepairsMargin), nameof(ToYear.Year))]
        [DependsOn(nameof(MajorRepairsMargin), nameof(ToYear.Value))]
        public void UpdateInflationMajorRepairsRateSummary()
        {
            // The major repairs margin list is summarised with the same rule.
            if (MajorRepairsMargin.Count == 0)
            {
                InflationMajorRepairsRateSummary.SetValue("(none)");
            }
            else if (MajorRepairsMargin.Count == 1)
            {
                InflationMajorRepairsRateSummary.SetValue(string.Format("{0:#,0.0%}", MajorRepairsMargin.First().Value.GetValue()));
            }
            else
            {
                InflationMajorRepairsRateSummary.SetValue(string.Format("{0:#,0.0%}...{1:#,0.0%}", MajorRepairsMargin.First().Value.GetValue(), MajorRepairsMargin.Last().Value.GetValue()));
            }
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.LoanAdjustment))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [Affects(nameof(LoanAdjustmentAmount))]
        public void CalculateLoanAdjustmentAmount()
        {
            // Loan adjustment per unit is weighted by SafeUnits, not by the raw unit count.
            LoanAdjustmentAmount.SetValue(ValidUnits.Sum(unit => unit.LoanAdjustment.GetValue() * unit.SafeUnits));
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.AdditionalCapitalContribution))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [Affects(nameof(CapitalContribution))]
        public virtual void CalculateCapitalContribution()
        {
            // Additional capital contribution per unit is weighted by SafeUnits and summed.
            CapitalContribution.SetValue(ValidUnits.Sum(unit => unit.AdditionalCapitalContribution.GetValue() * unit.SafeUnits));
        }


        [DependsOn(nameof(Header), nameof(cHeader.ProjectFileRef))]
        [Affects(nameof(ProjNo))]
        public void CalculateProjNo()
        {
            // Without a header, ProjNo keeps its previous value.
            if (Header != null)
            {
                ProjNo.SetValue(Header.ProjectFileRef.GetValue());
            }
        }


        [DependsOn(nameof(CapitalContribution))]
        [Affects(nameof(RslContribution))]
        public void CalculateRslContribution()
        {
            // A missing capital contribution becomes 0 here, so RslContribution is never left
            // empty by this method.
            RslContribution.SetValue(CapitalContribution.GetValue().GetValueOrDefault());
        }


        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NetFloorAreaM2))]
        [Affects(nameof(NetFloorAreaM2))]
        [Affects(nameof(NetArea))]
        public virtual void CalculateNetFloorAreaM2()
        {
            // NetArea is read from NetFloorAreaM2 after that has been set, so the two always hold
            // the same total after this runs.
            NetFloorAreaM2.SetValue(ValidUnits.Sum(unit => unit.NetFloorAreaM2.GetValue().GetValueOrDefault() * unit.Units.GetValue().GetValueOrDefault()));
            NetArea.SetValue(NetFloorAreaM2.GetValue());
        }


        /// <summary>
        /// This section works out the scheme address for reports.
        /// It concatenates the individual address elements.
        /// </summary>
        [DependsOn(nameof(SiteAddressAddress1))]
        [DependsOn(nameof(SiteAddressAddress2))]
        [DependsOn(nameof(SiteAddressCounty))]
        [DependsOn(nameof(SiteAddressPostCode))]
        [DependsOn(nameof(SiteAddressTown))]
        [Affects(nameof(cHeader.SchemeAddress))]
        public void CalculateSchemeAddress()
        {
            // The non-empty parts are joined in a fixed order, Address1, Address2, Town, County,
            // PostCode, with " - " only between parts. For example, "1 High St", empty, "Leeds",
            // empty, "LS1" gives "1 High St - Leeds - LS1". Whitespace-only parts are kept because
            // only null or empty values are skipped.
            if (Header != null)
            {
                // The builder is a reused field, so it must be cleared first or the previous
                // address would stay at its start.
                StringBuilder sb = threadSafeStringBuilder;
                sb.Clear();

                if (!string.IsNullOrEmpty(SiteAddressAddress1.GetValue()))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" - ");
                    }

                    sb.Append(SiteAddressAddress1.GetValue());
                }

                if (!string.IsNullOrEmpty(SiteAddressAddress2.GetValue()))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" - ");
                    }

                    sb.Append(SiteAddressAddress2.GetValue());
                }

                if (!string.IsNullOrEmpty(SiteAddressTown.GetValue()))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" - ");
                    }

                    sb.Append(SiteAddressTown.GetValue());
                }

                if (!string.IsNullOrEmpty(SiteAddressCounty.GetValue()))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" - ");
                    }

                    sb.Append(SiteAddressCounty.GetValue());
                }

                if (!string.IsNullOrEmpty(SiteAddressPostCode.GetValue()))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" - ");
                    }

                    sb.Append(SiteAddressPostCode.GetValue());
                }

                // With every part empty, the scheme address is set to an empty string.
                Header.SchemeAddress.SetValue(sb.ToString());
            }
        }


        /// <summary>
        /// Total the number of units.
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [Affects(nameof(SumUnits))]
        public virtual void CalculateSumUnits()
        {
            // Units with no count are skipped, so they add nothing to the integer total.
            int total = 0;

            foreach (cUnitType unit in ValidUnits)
            {
                if (unit.Units.GetValue().HasValue)
                {
                    total = total + unit.Units.GetValue().Value;
                }
            }

            SumUnits.SetValue(total);
        }

        /// <summary>
        /// Actual total of net floor area for residential.
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NetFloorAreaFt2))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NetFloorAreaM2))]
        [Affects(nameof(NetResFloorArea))]
        public void CalculateNetResFloorArea()
        {
            // The residential figure comes from GetResidentialFloorArea with false as its
            // argument.
            NetResFloorArea.SetValue(GetResidentialFloorArea(false));
        }


        /// <summary>
        /// Actual total of net floor area for commercial.
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.Units))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NetFloorAreaFt2))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.NetFloorAreaM2))]
        [Affects(nameof(NetComFloorArea))]
        public void CalculateNetComFloorArea()
        {
            NetComFloorArea.SetValue(GetCommercialFloorArea(false));
        }

        /// <summary>
        ///  New Additional Residential Floor Area Calc
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(Appraisal.AdditionalGrossResFloorArea))]
        [Affects(nameof(Appraisal.AdditionalGrossResFloorArea))]
        [Affects(nameof(UnitTypes), nameof(cUnitType.GrossArea))]
        public void CalculateAdditionalResFloorArea()
        {
            // Validity is recalculated for every unit first, so ValidUnits reflects the current
            // data before any areas are summed.
            decimal grossAreaValue = 0m;

            foreach (cUnitType unit in AllUnits)
            {
                unit.CalculateIsValid();
            }

            foreach (cUnitType unit in ValidUnits)
            {
                // Each valid unit's gross residential area times its unit count is summed, to
                // compare with the scheme gross figure.
                grossAreaValue += unit.SafeUnits * unit.GrossResFloorArea;
            }

            // A scheme gross that equals the summed unit gross, or is zero, leaves all units
            // untouched.
            if ((GrossResFloorArea.GetValue() == grossAreaValue) || (GrossResFloorArea.GetValue() == 0m))
            {
                return; // no change
            }

            // The scheme gross is never allowed below the net area. If it is lower, it is raised
            // to the net area, which makes the gap to spread zero.
            if (GrossResFloorArea.GetValue() < NetResFloorArea.GetValue())
            {
                GrossResFloorArea.SetValue(NetResFloorArea.GetValue());
            }

            // Allocations are collected in a first pass and written in a second, so no allocation
            // is computed after another unit's AdditionalArea has changed. Keys are unit IDs, so
            // two units with the same ID would make Add throw.
            Dictionary<Guid, decimal> adjustments = new Dictionary<Guid, decimal>();

            foreach (cUnitType unit in ValidUnits)
            {
                if (!unit.Commercial.GetValue())
                {
                    // Only non-commercial units share the gap between gross and net area, split by
                    // GetAllocation on net floor area among residential units. For example, a
                    // gross of 1,000 against a net of 800 leaves 200 to share.
                    adjustments.Add(unit.ID.GetValue(), unit.GetAllocation(nameof(cUnitType.NetFloorAreaM2), nameof(Functions.KindOfUnits.Residential), GrossResFloorArea.GetValue() - NetResFloorArea.GetValue()));
                }
            }

            foreach (cUnitType unit in ValidUnits)
            {
                if (adjustments.ContainsKey(unit.ID.GetValue()))
                {
                    unit.AdditionalArea.SetValue(adjustments[unit.ID.GetValue()]);
                }
            }
        }


        /// <summary>
        ///  New Additional Commercial Floor Area Calc
        /// </summary>
        [DependsOn(nameof(UnitTypes))]
        [DependsOn(nameof(UnitTypes), nameof(cUnitType.TodayDate))]
        [DependsOn(nameof(Appraisal.AdditionalGrossComFloorArea))]
        [Affects(nameof(Appraisal.AdditionalGrossComFloorArea))]
        [Affects(nameof(UnitTypes), nameof(cUnitType.GrossArea))]
        public void CalculateAdditionalComFloorArea() // Commercial
        {
            // The commercial area is spread only when the isUserGrossComArea flag is set. Unlike
            // the residential version, it neither refreshes validity nor compares against a summed
            // unit gross.
            if (!isUserGrossComArea)
            {
                return;
            }

            if (GrossComFloorArea.GetValue() == 0m)
            {
                return;
            }

            // As in the residential case, the gross is raised to the net area when lower, which
            // leaves nothing to spread.
            if (GrossComFloorArea.GetValue() < NetComFloorArea.GetValue())
            {
                GrossComFloorArea.SetValue(NetComFloorArea.GetValue());
            }

            // Here the unit object is the key, and every allocation is again computed before any
            // AdditionalArea is written.
            Dictionary<cUnitType, decimal> adjustments = new Dictionary<cUnitType, decimal>();

            foreach (cUnitType unit in ValidUnits)
            {
                if (unit.Commercial.GetValue())
                {
                    adjustments.Add(unit, unit.GetAllocation(nameof(cUnitType.NetFloorAreaM2), nameof(Functions.KindOfUnits.Commercial), GrossComFloorArea.GetValue() - NetComFloorArea.GetValue()));
                }
            }

            foreach (var adjustment in adjustments)
            {
                adjustment.Key.AdditionalArea.SetValue(adjustment.Value);
            }
        }
    }
}
