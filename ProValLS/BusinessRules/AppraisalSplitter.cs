/*
 * Splits one business appraisal into a separate appraisal for each product type found among its
 * unit types. Each product copy is cloned from the source. It then has its cost, capital receipt
 * and site area figures pro-rated from the source to that product's units, loses the units of
 * other products, refreshes its subsidy data and cashflow section, and is recalculated. Before
 * pro-rating, spreading that refers to milestones is pinned to the month numbers the source's
 * milestones give. The source is only read, apart from its cost items having their totals
 * recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public static class AppraisalSplitter
    {
        /// <summary>
        /// Returns an empty dictionary when the source has no unit types. Keys are the distinct
        /// product type values, and each value is a fully calculated clone that ends up holding
        /// only that product's units.
        /// </summary>
        public static Dictionary<string, cBusinessAppraisal> SplitByProduct(cBusinessAppraisal source)
        {
            var results = new Dictionary<string, cBusinessAppraisal>();

            foreach (var productName in source.UnitTypes.Select(unit => unit.DrabetroProductType.GetValue()).Distinct())
            {
                var productAppraisal = ExtractProductAppraisal(source, productName);
                productAppraisal.RunAllCalculations();
                results[productName] = productAppraisal;
            }

            return results;
        }

        private static cBusinessAppraisal ExtractProductAppraisal(cBusinessAppraisal source, string productName)
        {
            // The clone starts with every unit, cost and receipt of the source, so positions in
            // its cost and receipt lists match the source's; the pro-rating relies on this when it
            // pairs items.
            var productAppraisal =  (source.Clone(null, null) as cBusinessAppraisal);

            // Allocations are computed before other products' units are removed. The cost
            // pro-rating filters units by product itself, and the site area share is read from the
            // source's units.
            UpdateAppraisalAllocations(source, productAppraisal, productName);
            RemoveUnitsNotInProduct(productName, productAppraisal);
            productAppraisal.Subsidy_CollectionChanged();
            productAppraisal.DevCashflow.UpdateSection(productAppraisal.BusinessSubsidyPerUnitTotals);
            return productAppraisal;
        }

        private static void UpdateAppraisalAllocations(cBusinessAppraisal source, cBusinessAppraisal productAppraisal, string productName)
        {
            ProRataCostsToProductAppraisal(source, productAppraisal, productName);
            ProRataCapitalReceiptsToProductAppraisal(source, productAppraisal, productName);
            ProRataSiteAreaToProductAppraisal(source, productAppraisal, productName);
        }

        /// <summary>
        /// Replaces milestone-based start and end points with the month each milestone has in the
        /// given milestones, so the cost's timing no longer depends on looking the milestones up. A
        /// name with no matching milestone is left as it is, and a milestone with no month value
        /// becomes month 1.
        /// </summary>
        private static void LockSpreadingToMonthNumbers(SpreadableBase cost, cMilestones milestones)
        {
            if (!string.IsNullOrEmpty(cost.SpreadingFromMilestoneName))
            {
                var milestone = milestones[cost.SpreadingFromMilestoneName];
                if (milestone != null)
                {
                    cost.SpreadingFromOption.SetValue(SpreadingDateOptions.Month);
                    cost.SpreadingFromMonth.SetValue(milestone.Months.GetValue() ?? 1);
                }
            }

            if (!string.IsNullOrEmpty(cost.SpreadingToMilestoneName))
            {
                var milestone = milestones[cost.SpreadingToMilestoneName];
                if (milestone != null)
                {
                    cost.SpreadingToOption.SetValue(SpreadingDateOptions.Month);
                    cost.SpreadingToMonth.SetValue(milestone.Months.GetValue() ?? 1);
                }
            }

            // Percentage rows are rewritten only for by-percent spreading, and only their start
            // month is set.
            if (cost.SpreadMethod.GetValue() == SpreadMethods.ByPercent)
            {
                foreach (var percentage in cost.Percentages)
                {
                    var milestoneName = percentage.FromMilestone.GetValue();
                    if (!string.IsNullOrEmpty(milestoneName))
                    {
                        var milestone = milestones[milestoneName];
                        if (milestone != null)
                        {
                            var monthsFrom = milestone.Months.GetValue() ?? 1;
                            percentage.FromMonth.SetValue(monthsFrom);
                        }
                    }
                }
            }
        }

        private static void ProRataCostsToProductAppraisal(cBusinessAppraisal source, cBusinessAppraisal productAppraisal, string productName)
        {
            LockSpreadingToMonthNumbers(productAppraisal.AcquisitionSpreading, source.DevCashflow.Milestones);
            LockSpreadingToMonthNumbers(productAppraisal.WorksSpreading, source.DevCashflow.Milestones);
            LockSpreadingToMonthNumbers(productAppraisal.FeesSpreading, source.DevCashflow.Milestones);
            LockSpreadingToMonthNumbers(productAppraisal.OtherCostSpreading, source.DevCashflow.Milestones);
            // Besides the four section-level spreadings, every item in the clone's cost list is
            // pinned to month numbers; capital receipts are not.
            foreach (var otherCost in productAppraisal.AllCosts)
            {
                LockSpreadingToMonthNumbers(otherCost, source.DevCashflow.Milestones);
            }

            ProRataCostBaseItemsToProductAppraisal(productAppraisal, productName, source.AllCosts, productAppraisal.AllCosts);
        }

        private static void ProRataCapitalReceiptsToProductAppraisal(cBusinessAppraisal source, cBusinessAppraisal productAppraisal, string productName)
        {
            ProRataCostBaseItemsToProductAppraisal(productAppraisal, productName, source.CapitalReceiptList, productAppraisal.CapitalReceiptList);
        }

        private static void ProRataCostBaseItemsToProductAppraisal(cBusinessAppraisal productAppraisal, string productName, IEnumerable<cCostBase> sourceList, IEnumerable<cCostBase> productList)
        {
            // Items are paired by position, so the clone's list must be in the same order as the
            // source's, and Zip stops at the shorter list. Items with a zero user input keep their
            // cloned values.
            foreach (var costsPair in sourceList.Zip(productList, (sourceItem, productItem) => new { sourceItem, productItem }))
            {
                if (costsPair.sourceItem.UserInput != 0)
                {
                    decimal proRatedUserInput = 0;
                    
                    // Sums, over the clone's units of this product, unit count times each unit's
                    // allocation of the source item's total. For example, unit types of 10 and 5
                    // units with allocations of 500 and 800 give 10×500 + 5×800 = 9000. With no
                    // matching units the sum stays 0.
                    foreach (cUnitType unit in productAppraisal.UnitTypes.Where(unit => unit.DrabetroProductType.GetValue().IsEquivalentTo(productName, StringComparison.InvariantCulture)))
                    {
                        costsPair.sourceItem.CalculateTotal();
                        proRatedUserInput += unit.SafeUnits * unit.GetAllocation(costsPair.sourceItem.Allocation, costsPair.sourceItem.AppliesTo, costsPair.sourceItem.Total.GetValue().GetValueOrDefault());
                    }
                    
                    // The item becomes a lump sum equal to the product's share, so the pro-rated
                    // amount is used as a fixed figure rather than through the item's original
                    // input type.
                    costsPair.productItem.InputType.SetValue("Lump Sum");
                    costsPair.productItem.UserInput = proRatedUserInput;
                }
            }
        }

        private static void ProRataSiteAreaToProductAppraisal(cBusinessAppraisal source, cBusinessAppraisal productAppraisal, string productName)
        {
            // When either area is zero or negative, the clone keeps the source's full site area.
            if (source.SiteAreaValue <= 0 || source.GrossArea.GetValue() <= 0)
            {
                return; // Avoid divide by zero errors
            }

            decimal totalGSA = source.GrossArea.GetValue();

            var productGSA = source.UnitTypes
                .Where(unit => unit.DrabetroProductType.GetValue().IsEquivalentTo(productName, StringComparison.InvariantCulture))
                .Sum(unit => unit.SafeUnits * unit.GrossArea.GetValue());

            // Share of gross area. For example, 4 units of 150 give 600 out of a total of 1000, so
            // the share is 0.6 and a site area of 2.5 becomes 1.5.
            var proRata = productGSA / totalGSA;
            productAppraisal.Header.SiteAreaValue.SetValue(source.SiteAreaValue * proRata);
        }

        private static void RemoveUnitsNotInProduct(string productName, cBusinessAppraisal appraisal)
        {
            // Units are collected first and removed afterwards, because removing them while
            // enumerating the same collection would change it mid-loop.
            var unitsNotInProduct = new List<cUnitType>();
            foreach (var unit in appraisal.UnitTypes)
            {
                if (!unit.DrabetroProductType.GetValue().IsEquivalentTo(productName, StringComparison.InvariantCulture))
                {
                    unitsNotInProduct.Add(unit);
                }
            }

            foreach (var unit in unitsNotInProduct)
            {
                appraisal.UnitTypes.Remove(unit);
            }
        }
    }
}
