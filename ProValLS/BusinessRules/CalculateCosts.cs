/*
 * Works out the multipliers used when costing an appraisal. GetAppliedInputTypeFactor reads a
 * cost's input type and picks a basis for it. The basis is either the share of units the cost
 * applies to, or a sum over the appraisal's valid units of each unit's measure or cost weighted by
 * its SafeUnits. For acre and hectare the basis is a unit-weighted area spread over the site size.
 * The private GetFactor overloads do that summing for decimal, int and nullable selectors, and
 * GetAppliesToFactor gives the share of the appraisal's units that a cost's AppliesTo covers.
 * GetInflation separately turns a cost's inflation settings and a cashflow date into a multiplier,
 * falling back to 1 whenever a setting or date is missing.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProValLS.BusinessRules
{
    internal static class CalculateCosts
    {
        /// <summary>
        /// Get the factor from the units - a sum total
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, decimal?> totalFn, Func<cUnitType, decimal?> unitFn)
        {
            // The appraisal total only acts as a gate here: when it is null the factor is 0,
            // otherwise the result is the SafeUnits-weighted sum of the per-unit values. For
            // example, two applicable unit types with SafeUnits 3 and 2 and values 100 and 50 give
            // 3 × 100 + 2 × 50 = 400.
            decimal? total = totalFn(app);
            if (total.HasValue)
            {
                decimal value = 0;
                // ValidUnits is walked rather than AllUnits, so only the appraisal's valid unit
                // types can contribute.
                foreach (var unit in app.ValidUnits)
                {
                    // The selector runs for every valid unit, applicable or not, and a null
                    // per-unit value counts as 0.
                    decimal unitValue = unitFn(unit).GetValueOrDefault();
                    // Only unit types whose Applies accepts the cost's AppliesTo text add to the
                    // sum.
                    if (unit.Applies(appliesTo))
                    {
                        value += (decimal)unit.SafeUnits * unitValue;
                    }
                }
                return value;
            }
            return 0m;
        }

        /// <summary>
        /// Get the factor from the units - a sum total
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, decimal> totalFn, Func<cUnitType, decimal> unitFn)
        {
            // Same SafeUnits-weighted sum as the nullable decimal overload but with no null gate,
            // so it returns the sum directly, and 0 when no unit applies.
            decimal total = totalFn(app);
            decimal value = 0;
            foreach (var unit in app.ValidUnits)
            {
                decimal unitValue = unitFn(unit);
                if (unit.Applies(appliesTo))
                {
                    value += (decimal)unit.SafeUnits * unitValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Get the factor from the units - a weighted average that needs to be multiplied out
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, decimal> totalFn, Func<cUnitType, decimal> unitFn, Func<cBusinessAppraisal, decimal> multiplyFn)
        {
            // Returns multiply × Σ(SafeUnits × unit value) ÷ total. For example, a multiplier of
            // 10, two applicable unit types of 1 unit with 50 of area each, and an appraisal total
            // of 400 give a sum of 100 and a factor of 10 × 100 ÷ 400 = 2.5.
            decimal multiply = multiplyFn(app);
            decimal total = totalFn(app);
            decimal value = 0;
            foreach (var unit in app.ValidUnits)
            {
                decimal unitValue = unitFn(unit);
                if (unit.Applies(appliesTo))
                {
                    value += (decimal)unit.SafeUnits * Converter.ConvertToDecimal(unitValue, 0m);
                }
            }
            // The division goes through Converter.Divide, and a null result from it becomes 0.
            return Converter.Divide(Converter.ConvertToDecimal(multiply * value, 0m), total) ?? 0m;
        }

        /// <summary>
        /// Get the factor from the units - a weighted average that needs to be multiplied out
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, int> totalFn, Func<cUnitType, int> unitFn, Func<cBusinessAppraisal, int> multiplyFn)
        {
            // Integer form of the weighted average above; each per-unit int is converted to
            // decimal before it is weighted by SafeUnits.
            int multiply = multiplyFn(app);
            int total = totalFn(app);
            decimal value = 0;
            foreach (var unit in app.ValidUnits)
            {
                int unitValue = unitFn(unit);
                if (unit.Applies(appliesTo))
                {
                    value += (decimal)unit.SafeUnits * Converter.ConvertToDecimal(unitValue, 0m);
                }
            }
            return Converter.Divide(Converter.ConvertToDecimal(multiply * value, 0m), total) ?? 0m;
        }

        /// <summary>
        /// Get the factor from the units - a weighted average that needs to be multiplied out
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, int?> totalFn, Func<cUnitType, int?> unitFn, Func<cBusinessAppraisal, int?> multiplyFn)
        {
            // Nullable weighted average: when either the multiplier or the total is null the
            // factor is 0 without looking at any unit.
            int? multiply = multiplyFn(app);
            int? total = totalFn(app);
            if (multiply.HasValue && total.HasValue)
            {
                decimal value = 0;
                foreach (var unit in app.ValidUnits)
                {
                    int? unitValue = unitFn(unit);
                    if (unit.Applies(appliesTo))
                    {
                        // A null per-unit value counts as 0 in the sum.
                        value += (decimal)unit.SafeUnits * Converter.ConvertToDecimal(unitValue ?? 0m, 0);
                    }
                }
                // The multiplier is already known to have a value here; the ?? only widens it to
                // decimal for the multiplication.
                return Converter.Divide((multiply ?? 0m) * value, total) ?? 0m;
            }
            return 0m;
        }

        /// <summary>
        /// Get the factor from the units - a sum total
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, int> totalFn, Func<cUnitType, int> unitFn)
        {
            // Integer sum total; each unit's int value is converted to decimal before being
            // weighted by SafeUnits.
            int total = totalFn(app);
            decimal value = 0;
            foreach (var unit in app.ValidUnits)
            {
                int unitValue = unitFn(unit);
                if (unit.Applies(appliesTo))
                {
                    value += (decimal)unit.SafeUnits * Converter.ConvertToDecimal(unitValue, 0m);
                }
            }
            return value;
        }

        /// <summary>
        /// Get the factor from the units - a sum total
        /// </summary>
        private static decimal GetFactor(string appliesTo, cBusinessAppraisal app, Func<cBusinessAppraisal, int?> totalFn, Func<cUnitType, int?> unitFn)
        {
            // Nullable integer sum: a null appraisal total gives 0, and null per-unit values count
            // as 0.
            var total = totalFn(app);
            if (total.HasValue)
            {
                decimal value = 0;
                foreach (var unit in app.ValidUnits)
                {
                    decimal unitValue = unitFn(unit) ?? 0m;
                    if (unit.Applies(appliesTo))
                    {
                        value += (decimal)unit.SafeUnits * Converter.ConvertToDecimal(unitValue, 0);
                    }
                }
                return value;
            }
            return 0m;
        }

        /// <summary>
        /// Get the input type factor when the input type relates to another cost input
        /// </summary>
        public static decimal? GetAppliedInputTypeFactor(cCostBase cost)
        {
            // The raw AppliesTo value, untrimmed and in its original case, is what the GetFactor
            // overloads hand to each unit's Applies check.
            string appliesTo = (string)cost.AppliesTo;
            // With no input type at all, the cost uses the units share instead of a measure.
            if (cost.InputType.GetValue() == null)
            {
                return GetAppliesToFactor(cost);
            }
            // The text is trimmed and lowercased, and every "amp;" is removed so that an escaped
            // "&amp;" compares as "&" in the percentage labels below.
            string inputType = cost.InputType.GetValue().Trim().ToLower();
            if (!string.IsNullOrEmpty(inputType))
            {
                inputType = inputType.Replace("amp;", "");
            }
            // Lump-sum costs ignore the input type and use only the units share.
            if (cost.IsBasedOnLumpSum)
            {
                return GetAppliesToFactor(cost);
            }
            // Labels are tested in order with case-insensitive comparisons and the first match
            // returns. Several spellings are accepted for most bases, and a label matching none of
            // them falls through to the units share at the end.
            if (Converter.IsEquivalentTo(inputType, "per unit", StringComparison.InvariantCultureIgnoreCase))
            {
                // Per unit gives the number of units the cost covers: total units times the share
                // from GetAppliesToFactor. For example, 40 units with 10 covered give a share of
                // 0.25 and a factor of 40 × 0.25 = 10. A null share is passed on as null.
                decimal sumUnits = (decimal)cost.Appraisal.SumUnits.GetValue();
                decimal? result = GetAppliesToFactor(cost);
                if (result == null) return null;
                return sumUnits * (result ?? 0m);
            }
            if (Converter.IsEquivalentTo(inputType, "per person", StringComparison.InvariantCultureIgnoreCase))
            {
                // Per person sums each applicable unit type's persons weighted by SafeUnits.
                return GetFactor(appliesTo, cost.Appraisal, app => (int?)app.TotalPersons.GetValue(), unit => unit.Persons.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "per m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per m?", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per gross m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per gross m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per gross m?", StringComparison.InvariantCultureIgnoreCase))
            {
                // Gross area, residential and commercial floor area, habitable rooms and bedrooms
                // all use the same weighted sum, each with its own per-unit measure.
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrossArea.GetValue(), unit => unit.GrossArea.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "per res. m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per res. m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per res. m?", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per res m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per res m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per res m?", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrossResFloorArea.GetValue(), unit => unit.GrossResFloorArea);
            }
            if (Converter.IsEquivalentTo(inputType, "per com. m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per com. m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per com. m?", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per com m²", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per com m2", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per com m?", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrossComFloorArea.GetValue(), unit => unit.GrossComFloorArea);
            }
            if (Converter.IsEquivalentTo(inputType, "per hab room", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per hab. r'm", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalHabRooms.GetValue(), unit => unit.HabitableRooms.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "per bedroom", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalBedrooms.GetValue(), unit => unit.Bedrooms.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "per acre", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per ac", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per ac.", StringComparison.InvariantCultureIgnoreCase))
            {
                // Acre and hectare use the weighted-average form. The SafeUnits-weighted ground
                // floor area of the applicable units is taken as a fraction of the appraisal's
                // ground floor area, then multiplied by the site size in acres or hectares.
                return GetFactor(appliesTo, cost.Appraisal, app => app.GroundFloorArea, unit => unit.GroundFloorArea, app => app.Header.Acres.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "per hectare", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per ha", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "per ha.", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GroundFloorArea, unit => unit.GroundFloorArea, app => app.Header.Hectares);
            }
            if (Converter.IsEquivalentTo(inputType, "% aq & wks", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acq & wks", StringComparison.InvariantCultureIgnoreCase))
            {
                // The percentage bases from here on return the SafeUnits-weighted sum of each
                // applicable unit type's matching cost or sales-value figure, either gross or
                // excluding tax.
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalAcqAndWorks.GetValue(), unit => (decimal?)unit.TotalAcqWksCost.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "% a&w ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acq & wks ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% a&w ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acq & wks ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% a&w ex tax", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acq & wks ex tax", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalAcqAndWorksExVat.GetValue(), unit => unit.TotalAcqWksExVat);
            }
            if (Converter.IsEquivalentTo(inputType, "% acq. cost", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acquisition", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrandTotalAcquisitionCosts_GrossTotal.GetValue(), unit => (decimal?)unit.TotalAcquisitionCost.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "% acq ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% acq ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% acq ex tax", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acquisition ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acquisition ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of acquisition ex tax", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrandTotalAcquisitionCosts_Total.GetValue(), unit => (decimal?)unit.TotalAcquisitionCostExVat);
            }
            if (Converter.IsEquivalentTo(inputType, "% of works", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% wks cost", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrandTotalWorksCosts_GrossTotal.GetValue(), unit => (decimal?)unit.TotalWorksCost.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "% wks ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of works ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% wks ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of works ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% wks ex tax", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of works ex tax", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrandTotalWorksCosts_Total.GetValue(), unit => (decimal?)unit.TotalWorksCostExVat);
            }
            if (Converter.IsEquivalentTo(inputType, "% of fees", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.GrandTotalFeesCosts_GrossTotal.GetValue(), unit => (decimal?)unit.TotalFeesCost.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "% of fees ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of fees ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of fees ex tax", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => (decimal?)app.GrandTotalFeesCosts_Total, unit => (decimal?)unit.TotalFeesCostExVat);
            }
            if (Converter.IsEquivalentTo(inputType, "% of tsc", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalSchemeCost.GetValue(), unit => unit.TotalSchemeCost.GetValue());
            }
            if (Converter.IsEquivalentTo(inputType, "% of tsc ex vat", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of tsc ex gst", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% of tsc ex tax", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalSchemeCostExVat.GetValue(), unit => unit.TotalSchemeCostExVat);
            }
            if (Converter.IsEquivalentTo(inputType, "% com. msv", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalCommercialMSV, unit => unit.TotalCommercialMSV);
            }
            if (Converter.IsEquivalentTo(inputType, "% res. msv", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalResidentialMSV.GetValue(), unit => unit.TotalResidentialMSV);
            }
            if (Converter.IsEquivalentTo(inputType, "% of msv", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% tot. msv", StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(inputType, "% omv", StringComparison.InvariantCultureIgnoreCase))
            {
                // MarketValue is converted to decimal with 0 as the fallback before it is
                // weighted.
                return GetFactor(appliesTo, cost.Appraisal, app => app.TotalMarketSalesValue.GetValue(), unit => Converter.ConvertToDecimal(unit.MarketValue.GetValue(), 0m));
            }
            // An input type that matches no label falls back to the units share.
            return GetAppliesToFactor(cost);
        }

        /// <summary>
        /// Returns the fraction of the appraisal's units that the cost's AppliesTo covers, where 1
        /// means the whole scheme; none of its branches returns null.
        /// </summary>
        public static decimal? GetAppliesToFactor(cCostBase cost)
        {
            // A missing or zero unit count, or a blank AppliesTo, gives 1 so the cost applies in
            // full; this also keeps a zero divisor away from the divisions below.
            decimal units = Converter.ConvertToDecimal(cost.Appraisal.SumUnits.GetValue()) ?? 0m;
            if (units == 0m || string.IsNullOrEmpty(cost.AppliesTo.GetValue()))
            {
                return 1m;
            }
            string appliesTo = cost.AppliesTo.GetValue().Trim().ToLower();
            // The named groups are matched on the trimmed, lowercased text, while anything else is
            // tested unit by unit.
            if (Converter.IsEquivalentTo(appliesTo, "all units", StringComparison.InvariantCultureIgnoreCase))
            {
                return 1m;
            }
            // Residential and commercial shares use the appraisal's own totals, e.g. 12
            // residential units out of 48 give 0.25.
            if (Converter.IsEquivalentTo(appliesTo, "all residential", StringComparison.InvariantCultureIgnoreCase) || Converter.IsEquivalentTo(appliesTo, "residential", StringComparison.InvariantCultureIgnoreCase))
            {
                return Converter.Divide(Converter.ConvertToDecimal(cost.Appraisal.TotalResidentialUnits.GetValue()), units) ?? 0m;
            }
            if (Converter.IsEquivalentTo(appliesTo, "all commercial", StringComparison.InvariantCultureIgnoreCase) || Converter.IsEquivalentTo(appliesTo, "commercial", StringComparison.InvariantCultureIgnoreCase))
            {
                return Converter.Divide(Converter.ConvertToDecimal(cost.Appraisal.TotalCommercialUnits.GetValue()), units) ?? 0m;
            }
            // Any other value sums the Units of every entry in AllUnits, not only the valid ones,
            // whose Applies accepts the raw AppliesTo text, counting a null as 0. For example,
            // matching counts of 10 and 5 out of 50 units give 15 ÷ 50 = 0.3.
            int factor = 0;
            foreach (var unit in cost.Appraisal.AllUnits)
            {
                if (unit.Applies(cost.AppliesTo.GetValue()))
                {
                    factor += (unit.Units.GetValue() ?? 0);
                }
            }
            return Converter.Divide((decimal)factor, units) ?? 0m;
        }

        /// <summary>
        /// Returns the inflation multiplier for a cost, or 1 when any input needed for inflation is
        /// missing.
        /// </summary>
        public static decimal? GetInflation(cCostBase cost)
        {
            if (string.IsNullOrEmpty(cost.InflateTo.GetValue()))
            {
                return 1m;
            }
            if (cost.InflationBaseYearEnd.GetValue() == null)
            {
                return 1m;
            }
            // The target date is looked up in the development cashflow by the InflateTo label; no
            // cashflow or no matching date means no inflation.
            DateTime? cashDate = null;
            if (cost.Appraisal.DevCashflow != null)
            {
                cashDate = cost.Appraisal.DevCashflow.GetCashflowDate(cost.InflateTo.GetValue());
            }
            if (cashDate == null)
            {
                return 1m;
            }
            if (cost.InflationRate.GetValue() == null)
            {
                return 1m;
            }
            // Years of inflation are counted from the year before the base year end. For example,
            // a base year end of 5 and a cashflow date in funding year 7 give 7 − (5 − 1) = 3, and
            // a date in the base year end itself still gives 1.
            int yearDiff = cBusinessAppraisal.GetFundingYear(cashDate.Value) - (cost.InflationBaseYearEnd.GetValue().Value - 1);
            // A funding year before the base year end gives 0 or less, and so no inflation.
            if (yearDiff < 1)
            {
                return 1m;
            }
            // Inflate starts from 1, so the result is a multiplier rather than an amount; yearDiff
            // is cast to byte for the call.
            return cBusinessAppraisal.Inflate(1m, cost.InflationRate.GetValue().Value, (byte)yearDiff);
        }
    }
}
