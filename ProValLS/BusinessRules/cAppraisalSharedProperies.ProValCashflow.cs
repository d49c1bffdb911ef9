/*
 * Writes an appraisal's fees and other-cost figures into its combined cashflow, into the cashflows
 * of its visible loans and into each unit type's cashflow, and lists the objects whose cashflows
 * make up the combined view. Both update methods first set the unit total rows for each cashflow,
 * then add or update allocated rows for each cost in each of them. The fees method also adds
 * assumed-fees rows to the main cashflow. Nothing is written, and no instances are listed, while
 * the combined cashflow is not shown.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Interfaces;
using ProValCashflow;
using DRABETRO.BL.Core;

#endregion

namespace ProValLS.BusinessRules
{
    partial class cAppraisalSharedProperies : IHasCashflow
    {
        /// <summary>
        /// Update the OtherCost totals in the combined cashflow. 
        /// This has to be done in a separate method to when the values are updated as otherwise there will be infinite recursion because in
        /// UpdateOrAdd we'll update the value of the Cost which will recalculate the value in the combined cashflow.
        /// </summary>
        [DependsOn(5333, 5396)]
        public void UpdateCashflowOtherCostTotals()
        {
            if (!ShowCombinedCashflow)
                return;

            var unitTotalOtherCosts = UnitTotalOtherCosts_GrossTotal.GetValue() ?? 0;
            // The main cashflow gets the appraisal-wide unit total. Each loan gets the sum, over
            // units whose loan source has the loan's name, of unit count times the unit's gross
            // other costs, with a missing gross value counting as 0. Each unit gets its per-unit
            // amount, not multiplied by its count.
            UpdateCashflowUnitOtherTotals(Cashflow, unitTotalOtherCosts);

            foreach (cLoan loan in this.LoansWithCashflows)
            {
                decimal unitTotalLoanOtherCosts = UnitTypes.Where(unit => unit.LongTermLoanSource.Name == loan.Name).Sum(unit => unit.SafeUnits * unit.UnitOtherCosts_GrossTotal.GetValue() ?? 0);
                UpdateCashflowUnitOtherTotals(loan.Cashflow, unitTotalLoanOtherCosts);
            }

            foreach (cUnitType unit in UnitTypes)
            {
                decimal unitAmount = unit.UnitOtherCosts_GrossTotal.GetValue() ?? 0;
                UpdateCashflowUnitOtherTotals(unit.Cashflow, unitAmount);
            }

            // Every other cost is allocated into the main cashflow, each loan cashflow and each
            // unit cashflow, with the matching owner passed alongside each cashflow.
            foreach (cCostBase cost in GetAllOtherCosts())
            {
                UpdateOrAddAllocatedOtherCashflowRowsForCost(cost, Cashflow, this);

                foreach (cLoan loan in this.LoansWithCashflows)
                {
                    UpdateOrAddAllocatedOtherCashflowRowsForCost(cost, loan.Cashflow, loan);
                }

                foreach (cUnitType unit in UnitTypes)
                {
                    UpdateOrAddAllocatedOtherCashflowRowsForCost(cost, unit.Cashflow, unit);
                }
            }
        }

        [DependsOn(5331, 5396)]
        public void UpdateCashflowFeesTotals()
        {
            if (!this.ShowCombinedCashflow)
            {
                return;
            }

            // Unit totals follow the same pattern as the other-cost method: the whole appraisal
            // first, then each loan's units matched by loan name with counts applied, then each
            // unit's per-unit amount.
            decimal unitTotalFees = this.UnitTotalFeesCosts_GrossTotal.GetValue() ?? 0;
            this.UpdateCashflowUnitFeesTotals(Cashflow, unitTotalFees);

            foreach (cLoan loan in this.LoansWithCashflows)
            {
                decimal unitTotalLoanFees = UnitTypes.Where(unit => unit.LongTermLoanSource.Name == loan.Name).Sum(unit => unit.SafeUnits * unit.UnitFeesCost_GrossTotal.GetValue() ?? 0);
                this.UpdateCashflowUnitFeesTotals(loan.Cashflow, unitTotalLoanFees);
            }

            foreach (cUnitType unit in this.UnitTypes)
            {
                decimal unitAmount = unit.UnitFeesCost_GrossTotal.GetValue() ?? 0;
                this.UpdateCashflowUnitFeesTotals(unit.Cashflow, unitAmount);
            }

            foreach (cCostBase cost in this.GetAllFees())
            {
                this.UpdateOrAddAllocatedFeesCashflowRowsForCost(cost, Cashflow, this);

                foreach (cLoan loan in this.LoansWithCashflows)
                {
                    this.UpdateOrAddAllocatedFeesCashflowRowsForCost(cost, loan.Cashflow, loan);
                }

                foreach (cUnitType unit in this.UnitTypes)
                {
                    this.UpdateOrAddAllocatedFeesCashflowRowsForCost(cost, unit.Cashflow, unit);
                }
            }

            // Assumed fees appear only in the main cashflow, not in loan or unit cashflows. They
            // are written as a name row, a zero balance-to-forecast row and a total row, all under
            // the same assumption-fees id; whether they may be spread by hand comes from
            // GetCanSpreadFeesManually.
            if (this.UseFeesAssumption.GetValue())
            {
                var assumptionFees = this.TotalAssumedFees.GetValue() ?? 0;
                bool canSpreadManually = this.GetCanSpreadFeesManually();
                CombinedCashflowInjector.UpdateOrAdd<string>(Cashflow.FeesItems, Cashflow, null, cDevCashflow._GuidAssumptionFees, cDevCashflow._AssumptionFeesName, canSpreadManually);
                CombinedCashflowInjector.UpdateOrAdd<decimal>(Cashflow.BalanceToForecastFeesItems, Cashflow, null, cDevCashflow._GuidAssumptionFees, 0m, canSpreadManually);
                CombinedCashflowInjector.UpdateOrAdd<decimal>(Cashflow.TotalsFeesItems, Cashflow, null, cDevCashflow._GuidAssumptionFees, assumptionFees, canSpreadManually);
            }
        }

        /// <summary>
        /// Evaluated afresh on each enumeration, so it reflects the current loans, their visibility
        /// and whether each has a cashflow; it is excluded from XML and JSON serialization.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        protected internal IEnumerable<cLoan> LoansWithCashflows => this.Loans.Where(loan => loan.IsVisible && loan.Cashflow != null);

        /// <summary>The date of a milestone of the appraisal's development cashflow; a consolidation has none of its own.</summary>
        public System.DateTime? GetCashflowDate(string cashflowEvent) => (this as cBusinessAppraisal)?.DevCashflow?.GetCashflowDate(cashflowEvent);

        /// <summary>
        /// Get all cashflow instances for the appraisal with visible units and loans.
        /// </summary>
        public virtual IEnumerable<IHasCashflow> GetAllCashflowInstances()
        {
            // The order is the appraisal, then each visible loan with a cashflow followed by its
            // valid units. Units are matched to a loan by reference here, not by name as in the
            // totals, and units whose loan source is not among those loans are not returned.
            if (ShowCombinedCashflow)
            {
                yield return this;
                foreach (cLoan loan in LoansWithCashflows)
                {
                    yield return loan;
                    foreach (cUnitType unit in ValidUnits.Where(unit => unit.LongTermLoanSource == loan))
                    {
                        yield return unit;
                    }
                }
            }
        }
    }
}
