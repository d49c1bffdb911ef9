/*
 * Works out fee, acquisition-cost and works-cost figures for a business appraisal from four
 * sources: line-item cost collections, per-unit costs held on unit types, scheme-level deltas and
 * optional overrides. Each method reads its inputs, builds the result in a local value and stores
 * it with a single SetValue call. The DependsOn and Affects attributes list the ids of the inputs
 * read and the output written. For acquisition and works, a subtotal over the business cost items
 * and a units-times-per-unit-cost total are added into a grand total, in four columns: gross,
 * total, inflated and VAT. TotalAcqCost and TotalWksCost are divided by units, persons, sales
 * value, scheme cost, area and habitable rooms. Fee sums also depend on the AnalyseFees flag,
 * which is derived from FeesMechanism, and one fee method writes FeesMechanism back.
 */
using DRABETRO.BL.Core;
using FinancialCalculations;
using System;
using System.Linq;
using System.Collections.Generic;
using Interfaces;
using Newtonsoft.Json;
using LandscapeHelper;
using ProValCashflow;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies
    {
        #region Fees
        
        [DependsOn(5472)]
        [Affects(5084/*AnalyseFees*/)]
        // Analyse Fees
        public void CalculateAnalyseFees()
        {
            // The flag is true when FeesMechanism is null or empty, or equals SCHEME_LEVEL or
            // COMBINED ignoring case. For example, a lower-case spelling of COMBINED still gives
            // true, while ASSUMPTION gives false unless it matches one of those two constants. The
            // fee subtotal methods below test this flag before adding any fee line items.
            this.AnalyseFees.SetValue(string.IsNullOrEmpty(FeesMechanism.GetValue()) || FeesMechanism.GetValue().Equals(SCHEME_LEVEL, StringComparison.InvariantCultureIgnoreCase) || FeesMechanism.GetValue().Equals(COMBINED, StringComparison.InvariantCultureIgnoreCase));
        }

        [DependsOn(5331/*BusinessFeeCosts*/)]
        [DependsOn(5084/*AnalyseFees*/)]
        public void AnalyseFeesChanged()
        {
            // Asks each fee cost to run its own CalculateTotal whenever the flag or the collection
            // changes. A null collection is skipped, and so is an empty one, since the loop never
            // runs.
            if (this.BusinessFeeCosts != null)
                foreach (var feeCost in this.BusinessFeeCosts)
                    feeCost.CalculateTotal();
        }

        [DependsOn(5084/*AnalyseFees*/)]
        [DependsOn(5331/*BusinessFeeCosts*/)]
        public void RecalculateFeesTotals()
        {
            // Has the same triggers as AnalyseFeesChanged but calls ForceRecalculate on each fee
            // cost. The two methods share inputs, so any order between them is left to whatever
            // runs the attributes.
            if (this.BusinessFeeCosts != null)
                foreach (var feeCost in this.BusinessFeeCosts)
                    feeCost.ForceRecalculate();
        }

        [Affects(5387)]//_BaseRate
        public void CalculateBaseRate()
        {
            // Takes BaseRate through an explicit decimal conversion and passes it to SetBaseRate.
            SetBaseRate((decimal)BaseRate);
        }

        #endregion

        #region Acquisition Costs
        [DependsOn(5330/*BusinessAcquisitionCosts*/)]
        [DependsOn(5330/*BusinessAcquisitionCosts*/, 5396/*GrossTotal*/)]
        [DependsOn(6333)]
        [DependsOn(6328)]
        [Affects(5813/*SubTotalAcquisitionCosts_GrossTotal*/)]
        public void CalculateSubTotalAcquisitionCosts_GrossTotal()
        {
            // The accumulator starts at zero, so with no override, no items and a zero delta the
            // stored subtotal is 0.
            decimal lSubTotalAcquisitionCosts_GrossTotal = 0;
            // A non-null override replaces the whole calculation, line items and delta included.
            // An override of 0 therefore stores 0 even when there are items.
            if (this.AcqCostsOverride.GetValue() != null)
            {
                // Uses .Value directly, which is safe here because the null check just above
                // guards it.
                lSubTotalAcquisitionCosts_GrossTotal = this.AcqCostsOverride.GetValue().Value;
            }
            else
            {
                // Items whose GrossTotal is null count as 0 through GetValueOrDefault. For
                // example, items of 100, null and 50 sum to 150.
                if (BusinessAcquisitionCosts != null)
                    lSubTotalAcquisitionCosts_GrossTotal = BusinessAcquisitionCosts.Sum(a => a.GrossTotal.GetValue().GetValueOrDefault());
                // The scheme delta is added after the items whether or not the collection exists.
                // Items of 150 plus a delta of 10 store 160.
                lSubTotalAcquisitionCosts_GrossTotal += this.SchemeAcqCostsDelta.GetValue();
            }

            this.SubTotalAcquisitionCosts_GrossTotal.SetValue(lSubTotalAcquisitionCosts_GrossTotal);
        }

        [DependsOn(5330/*BusinessAcquisitionCosts*/)]
        [DependsOn(6333)]
        [DependsOn(6328)]
        [DependsOn(5330/*BusinessAcquisitionCosts*/, 5409/*Total*/)]
        [Affects(5815/*_SubTotalAcquisitionCosts_Total*/)]
        public void CalculateSubTotalAcquisitionCosts_Total()
        {
            // Follows the same override, items and delta rule as the gross subtotal, but reads
            // each item's Total instead of GrossTotal.
            decimal lSubTotalAcquisitionCosts_Total = 0;
            if (AcqCostsOverride.GetValue() != null)
            {
                // With an override set, the delta and items are ignored. An override of 5,000
                // stores 5,000 however many items exist.
                lSubTotalAcquisitionCosts_Total = (decimal)AcqCostsOverride.GetValue();
            }
            else
            {
                // The delta is taken through an explicit decimal conversion and seeds the sum, so
                // it counts even when BusinessAcquisitionCosts is null.
                lSubTotalAcquisitionCosts_Total = (decimal)SchemeAcqCostsDelta;
                // Items with a null Total are skipped. Totals of 200 and null on top of a delta of
                // 20 give 220.
                if (BusinessAcquisitionCosts != null)
                    foreach (cAcquisitionCost lCost1 in BusinessAcquisitionCosts)
                        if (lCost1.Total.GetValue() != null)
                            lSubTotalAcquisitionCosts_Total = lSubTotalAcquisitionCosts_Total + (decimal)lCost1.Total.GetValue();
            }
            this.SubTotalAcquisitionCosts_Total.SetValue(lSubTotalAcquisitionCosts_Total);
        }

        [DependsOn(5330/*BusinessAcquisitionCosts*/)]
        [DependsOn(5330/*BusinessAcquisitionCosts*/, 5402/*InflatedAppliedTotal*/)]
        [Affects(5814/*SubTotalAcquisitionCosts_Inflated*/)]
        public void CalculateSubTotalAcquisitionCosts_Inflated()
        {
            // Sums only the items' InflatedAppliedTotal; neither the override nor the delta is
            // used. With an override in force this subtotal can therefore differ from the gross
            // and total subtotals.
            decimal lSubTotalAcquisitionCosts_Inflated = 0;
            // Null collections and null item values leave the sum at 0 or simply skip that item.
            if (BusinessAcquisitionCosts != null)
                foreach (cAcquisitionCost lCost4 in BusinessAcquisitionCosts)
                    if (lCost4.InflatedAppliedTotal.GetValue() != null)
                        lSubTotalAcquisitionCosts_Inflated = lSubTotalAcquisitionCosts_Inflated + (decimal)lCost4.InflatedAppliedTotal.GetValue();
            this.SubTotalAcquisitionCosts_Inflated.SetValue(lSubTotalAcquisitionCosts_Inflated);
        }

        [DependsOn(5330/*BusinessAcquisitionCosts*/)]
        [DependsOn(5330/*BusinessAcquisitionCosts*/, 5410/*VATAmount*/)]
        [Affects(5816/*SubTotalAcquisitionCosts_VatAmount*/)]
        public void CalculateSubTotalAcquisitionCosts_VatAmount()
        {
            // Like the inflated subtotal, sums only item VAT amounts, with no override or delta.
            // VAT of 15 and 30 gives 45.
            decimal lSubTotalAcquisitionCosts_VatAmount = 0;
            if (BusinessAcquisitionCosts != null)
                foreach (cAcquisitionCost lCost1 in BusinessAcquisitionCosts)
                    if (lCost1.VatAmount.GetValue() != null)
                        lSubTotalAcquisitionCosts_VatAmount = lSubTotalAcquisitionCosts_VatAmount + (decimal)lCost1.VatAmount.GetValue();
            this.SubTotalAcquisitionCosts_VatAmount.SetValue(lSubTotalAcquisitionCosts_VatAmount);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6161)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [Affects(5933/*UnitTotalAcquisitionCosts_GrossTotal*/)]
        public void CalculateUnitTotalAcquisitionCosts_GrossTotal()
        {
            // Multiplies each unit type's count by its per-unit gross acquisition cost and adds
            // the products.
            decimal lUnitTotalAcquisitionCosts_GrossTotal = 0;
            // The null check is on UnitTypes but the loop walks ValidUnits, so the iteration
            // follows whatever ValidUnits returns once UnitTypes is set.
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitAcquisitionCost_GrossTotal.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalAcquisitionCosts_GrossTotal = lUnitTotalAcquisitionCosts_GrossTotal + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitAcquisitionCost_GrossTotal.GetValue();

            this.UnitTotalAcquisitionCosts_GrossTotal.SetValue(lUnitTotalAcquisitionCosts_GrossTotal);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [DependsOn(5312/*UnitTypes*/, 6163)]
        [Affects(5935/*UnitTotalAcquisitionCosts_Total*/)]
        public void CalculateUnitTotalAcquisitionCosts_Total()
        {
            // Follows the same count-times-cost pattern as the gross unit total, using
            // UnitAcquisitionCost_Total. For example, 4 units at 150 plus 1 unit at 100 gives 700.
            decimal lUnitTotalAcquisitionCosts_Total = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitAcquisitionCost_Total.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalAcquisitionCosts_Total = lUnitTotalAcquisitionCosts_Total + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitAcquisitionCost_Total.GetValue();

            this.UnitTotalAcquisitionCosts_Total.SetValue(lUnitTotalAcquisitionCosts_Total);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [DependsOn(5312/*UnitTypes*/, 6162)]
        [Affects(5934/*UnitTotalAcquisitionCosts_Inflated*/)]
        public void CalculateUnitTotalAcquisitionCosts_Inflated()
        {
            // Follows the same pattern with UnitAcquisitionCost_Inflated; the per-unit value is
            // already inflated, so it is multiplied by the count only.
            decimal lUnitTotalAcquisitionCosts_Inflated = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitAcquisitionCost_Inflated.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalAcquisitionCosts_Inflated = lUnitTotalAcquisitionCosts_Inflated + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitAcquisitionCost_Inflated.GetValue();

            this.UnitTotalAcquisitionCosts_Inflated.SetValue(lUnitTotalAcquisitionCosts_Inflated);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [DependsOn(5312/*UnitTypes*/, 6164)]
        [Affects(5937/*UnitTotalAcquisitionCosts_VatAmount*/)]
        public void CalculateUnitTotalAcquisitionCosts_VatAmount()
        {
            // Follows the same pattern with UnitAcquisitionCost_VatAmount, giving VAT across all
            // counted units. For example, 10 units at 40 give 400.
            decimal lUnitTotalAcquisitionCosts_VatAmount = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitAcquisitionCost_VatAmount.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalAcquisitionCosts_VatAmount = lUnitTotalAcquisitionCosts_VatAmount + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitAcquisitionCost_VatAmount.GetValue();

            this.UnitTotalAcquisitionCosts_VatAmount.SetValue(lUnitTotalAcquisitionCosts_VatAmount);
        }

        [DependsOn(5933/*UnitTotalAcquisitionCosts_GrossTotal*/)]
        [DependsOn(5813/*SubTotalAcquisitionCosts_GrossTotal*/)]
        [Affects(5475/*GrandTotalAcquisitionCosts_GrossTotal*/)]
        public void CalculateGrandTotalAcquisitionCosts_GrossTotal()
        {
            // Both parts go through GetValueOrDefault, so a missing unit total or subtotal counts
            // as 0. For example, a unit total of 600 and a subtotal of 160 give 760.
            this.GrandTotalAcquisitionCosts_GrossTotal.SetValue(UnitTotalAcquisitionCosts_GrossTotal.GetValue().GetValueOrDefault() + SubTotalAcquisitionCosts_GrossTotal.GetValue().GetValueOrDefault());
        }

        [DependsOn(5935/*UnitTotalAcquisitionCosts_Total*/)]
        [DependsOn(5815/*SubTotalAcquisitionCosts_Total*/)]
        [Affects(5477/*GrandTotalAcquisitionCosts_Total*/)]
        public void CalculateGrandTotalAcquisitionCosts_Total()
        {
            // Only the unit part is defaulted here. The subtotal is added as read, which is
            // non-null once CalculateSubTotalAcquisitionCosts_Total has stored its decimal result.
            this.GrandTotalAcquisitionCosts_Total.SetValue(UnitTotalAcquisitionCosts_Total.GetValue().GetValueOrDefault() + SubTotalAcquisitionCosts_Total.GetValue());
        }

        [DependsOn(5934/*UnitTotalAcquisitionCosts_Inflated*/)]
        [DependsOn(5814/*SubTotalAcquisitionCosts_Inflated*/)]
        [Affects(5476/*GrandTotalAcquisitionCosts_Inflated*/)]
        public void CalculateGrandTotalAcquisitionCosts_Inflated()
        {
            // Adds the unit and subtotal inflated figures, with either one counting as 0 when
            // missing.
            this.GrandTotalAcquisitionCosts_Inflated.SetValue(UnitTotalAcquisitionCosts_Inflated.GetValue().GetValueOrDefault() + SubTotalAcquisitionCosts_Inflated.GetValue().GetValueOrDefault());
        }

        [DependsOn(5937/*UnitTotalAcquisitionCosts_VatAmount*/)]
        [DependsOn(5816/*SubTotalAcquisitionCosts_VatAmount*/)]
        [Affects(5478/*GrandTotalAcquisitionCosts_VatAmount*/)]
        public void CalculateGrandTotalAcquisitionCosts_VatAmount()
        {
            // Adds the unit and subtotal VAT figures, with either one counting as 0 when missing.
            this.GrandTotalAcquisitionCosts_VatAmount.SetValue(UnitTotalAcquisitionCosts_VatAmount.GetValue().GetValueOrDefault() + SubTotalAcquisitionCosts_VatAmount.GetValue().GetValueOrDefault());
        }

        [DependsOn(5842/*TotalAcqCost*/)]
        [DependsOn(5829/*SumUnits*/)]
        [Affects(5846/*TotalAcqCostPerUnit*/)]
        public void CalculateTotalAcqCostPerUnit()
        {
            // The ratio and its handling of a zero or missing divisor come from Converter.Divide.
            // The five methods that follow have the same shape and use other divisors.
            this.TotalAcqCostPerUnit.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.SumUnits.GetValue()));
        }

        [DependsOn(5842/*TotalAcqCost*/)]
        [DependsOn(5876/*TotalPersons*/)]
        [Affects(5845/*TotalAcqCostPerPerson*/)]
        public void CalculateTotalAcqCostPerPerson()
        {
            // Divides TotalAcqCost by TotalPersons.
            this.TotalAcqCostPerPerson.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.TotalPersons.GetValue()));
        }

        [DependsOn(5842/*TotalAcqCost*/)]
        [DependsOn(5871/*TotalMSV*/)]
        [Affects(5843/*TotalAcqCostPcMSV*/)]
        public void CalculateTotalAcqCostPcMSV()
        {
            // Reads TotalMarketSalesValue as the divisor, the property behind the TotalMSV id in
            // the attributes.
            this.TotalAcqCostPcMSV.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.TotalMarketSalesValue.GetValue()));
        }

        [DependsOn(5842/*TotalAcqCost*/)]
        [DependsOn(5888/*TotalSchemeCost*/)]
        [Affects(5844/*TotalAcqCostPcTSC*/)]
        public void CalculateTotalAcqCostPcTSC()
        {
            // Divides TotalAcqCost by TotalSchemeCost.
            this.TotalAcqCostPcTSC.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.TotalSchemeCost.GetValue()));
        }

        [DependsOn(5498/*GrossArea*/)]
        [DependsOn(5842/*TotalAcqCost*/)]
        [Affects(5061/*TotalAcqCostPerM2*/)]
        public void CalculateTotalAcqCostPerM2()
        {
            // Divides TotalAcqCost by GrossArea.
            this.TotalAcqCostPerM2.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.GrossArea.GetValue()));
        }

        [DependsOn(5860/*TotalHabRooms*/)]
        [DependsOn(5842/*TotalAcqCost*/)]
        [Affects(5062/*TotalAcqCostPerHabRoom*/)]
        public void CalculateTotalAcqCostPerHabRoom()
        {
            // Divides TotalAcqCost by TotalHabRooms.
            this.TotalAcqCostPerHabRoom.SetValue(Converter.Divide(this.TotalAcqCost.GetValue(), this.TotalHabRooms.GetValue()));
        }
        #endregion

        #region Works Costs

        [DependsOn(5332/*BusinessWorksCosts*/)]
        [DependsOn(5312/*UnitTypes*/, 6049/*WorksCosts*/)]
        [DependsOn(5332/*BusinessWorksCosts*/, 5396)]
        [DependsOn(6334)]
        [DependsOn(6329)]
        [Affects(5824/*SubTotalWorksCosts_GrossTotal*/)]
        public void CalculateSubTotalWorksCosts_GrossTotal()
        {
            // Follows the override, then delta plus items, rule of the acquisition total subtotal,
            // applied to works GrossTotal values.
            decimal lSubTotalWorksCosts_GrossTotal = 0;

            // A non-null WorksCostsOverride replaces the items and the delta entirely.
            if (this.WorksCostsOverride.GetValue() != null)
            {
                lSubTotalWorksCosts_GrossTotal = (decimal)this.WorksCostsOverride.GetValue();
            }
            else
            {
                // The delta seeds the sum before the items, so a null BusinessWorksCosts still
                // leaves the delta in place. A delta of 50 with items of 1,000 and null gives
                // 1,050.
                lSubTotalWorksCosts_GrossTotal = (decimal)SchemeWorksCostsDelta;
                if (this.BusinessWorksCosts != null)
                    foreach (cWorkCost lCost4 in BusinessWorksCosts)
                        if (lCost4.GrossTotal.GetValue() != null)
                            lSubTotalWorksCosts_GrossTotal = lSubTotalWorksCosts_GrossTotal + (decimal)lCost4.GrossTotal.GetValue();
            }
            this.SubTotalWorksCosts_GrossTotal.SetValue(lSubTotalWorksCosts_GrossTotal);
        }

        [DependsOn(5332/*BusinessWorksCosts*/)]
        [DependsOn(5312/*UnitTypes*/, 6049/*WorksCosts*/)]
        [DependsOn(6334)]
        [DependsOn(5332/*BusinessWorksCosts*/, 5409/*Total*/)]
        [Affects(5826/*SubTotalWorksCosts_Total*/)]
        public void CalculateSubTotalWorksCosts_Total()
        {
            // Reads each works item's Total under the same override and delta rule as the gross
            // works subtotal.
            decimal lSubTotalWorksCosts_Total = 0;

            if (this.WorksCostsOverride.GetValue() != null)
            {
                lSubTotalWorksCosts_Total = (decimal)this.WorksCostsOverride.GetValue();
            }
            else
            {
                // The delta counts even when there are no works items.
                lSubTotalWorksCosts_Total = (decimal)SchemeWorksCostsDelta;
                if (BusinessWorksCosts != null)
                    foreach (cWorkCost lCost1 in BusinessWorksCosts)
                        if (lCost1.Total.GetValue() != null)
                            lSubTotalWorksCosts_Total = lSubTotalWorksCosts_Total + (decimal)lCost1.Total.GetValue();
            }
            this.SubTotalWorksCosts_Total.SetValue(lSubTotalWorksCosts_Total);
        }

        [DependsOn(5332/*BusinessWorksCosts*/)]
        [DependsOn(5312/*UnitTypes*/, 6049/*WorksCosts*/)]
        [DependsOn(5332/*BusinessWorksCosts*/, 5402/*InflatedAppliedTotal*/)]
        [Affects(5825/*SubTotalWorksCosts_Inflated*/)]
        public void CalculateSubTotalWorksCosts_Inflated()
        {
            // Sums only the works items' InflatedAppliedTotal; the override and delta play no
            // part.
            decimal lSubTotalWorksCosts_Inflated = 0;
            if (BusinessWorksCosts != null)
                foreach (cWorkCost lCost4 in BusinessWorksCosts)
                    if (lCost4.InflatedAppliedTotal.GetValue() != null)
                        lSubTotalWorksCosts_Inflated = lSubTotalWorksCosts_Inflated + (decimal)lCost4.InflatedAppliedTotal.GetValue();
            this.SubTotalWorksCosts_Inflated.SetValue(lSubTotalWorksCosts_Inflated);
        }

        [DependsOn(5332/*BusinessWorksCosts*/)]
        [DependsOn(5312/*UnitTypes*/, 6049)]
        [DependsOn(5332/*BusinessWorksCosts*/, 5410/*VATAmount*/)]
        [Affects(5214/*SubTotalWorksCosts_VatAmount*/)]
        public void CalculateSubTotalWorksCosts_VatAmount()
        {
            // Sums only the works items' VAT amounts; the override and delta play no part.
            decimal lSubTotalWorksCosts_VatAmount = 0;
            if (BusinessWorksCosts != null)
                foreach (cWorkCost lCost1 in BusinessWorksCosts)
                    if (lCost1.VatAmount.GetValue() != null)
                        lSubTotalWorksCosts_VatAmount = lSubTotalWorksCosts_VatAmount + (decimal)lCost1.VatAmount.GetValue();
            this.SubTotalWorksCosts_VatAmount.SetValue(lSubTotalWorksCosts_VatAmount);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6229)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [Affects(5223/*UnitTotalWorksCosts_GrossTotal*/)]
        public void CalculateUnitTotalWorksCosts_GrossTotal()
        {
            // Adds each valid unit type's count times its per-unit works gross cost, skipping
            // types where either value is null.
            decimal lUnitTotalWorksCosts_GrossTotal = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitWorksCost_GrossTotal.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalWorksCosts_GrossTotal = lUnitTotalWorksCosts_GrossTotal + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitWorksCost_GrossTotal.GetValue();

            this.UnitTotalWorksCosts_GrossTotal.SetValue(lUnitTotalWorksCosts_GrossTotal);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [DependsOn(5312/*UnitTypes*/, 5247/*UnitWorksCost_Total*/)]
        [Affects(5225/*UnitTotalWorksCosts_Total*/)]
        public void CalculateUnitTotalWorksCosts_Total()
        {
            // Follows the same count-times-cost pattern with UnitWorksCost_Total. For example, 2
            // units at 300 and 5 units at 100 give 1,100.
            decimal lUnitTotalWorksCosts_Total = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitWorksCost_Total.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalWorksCosts_Total = lUnitTotalWorksCosts_Total + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitWorksCost_Total.GetValue();

            this.UnitTotalWorksCosts_Total.SetValue(lUnitTotalWorksCosts_Total);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 5246/*UnitWorksCost_Inflated*/)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [Affects(5224/*UnitTotalWorksCosts_Inflated*/)]
        public void CalculateUnitTotalWorksCosts_Inflated()
        {
            // Follows the same count-times-cost pattern with UnitWorksCost_Inflated.
            decimal lUnitTotalWorksCosts_Inflated = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitWorksCost_Inflated.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalWorksCosts_Inflated = lUnitTotalWorksCosts_Inflated + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitWorksCost_Inflated.GetValue();

            this.UnitTotalWorksCosts_Inflated.SetValue(lUnitTotalWorksCosts_Inflated);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 5248/*UnitWorksCost_VatAmount*/)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [Affects(5227/*UnitTotalWorksCosts_VatAmount*/)]
        public void CalculateUnitTotalWorksCosts_VatAmount()
        {
            // Follows the same count-times-cost pattern with UnitWorksCost_VatAmount.
            decimal lUnitTotalWorksCosts_VatAmount = 0;
            if (UnitTypes != null)
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitWorksCost_VatAmount.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalWorksCosts_VatAmount = lUnitTotalWorksCosts_VatAmount + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitWorksCost_VatAmount.GetValue();

            this.UnitTotalWorksCosts_VatAmount.SetValue(lUnitTotalWorksCosts_VatAmount);
        }

        [DependsOn(5223/*UnitTotalWorksCosts_GrossTotal*/)]
        [DependsOn(5824/*SubTotalWorksCosts_GrossTotal*/)]
        [Affects(5490/*GrandTotalWorksCosts_GrossTotal*/)]
        public void CalculateGrandTotalWorksCosts_GrossTotal()
        {
            // Unlike the acquisition grand totals, neither side is defaulted here, so a null on
            // either side makes the nullable sum null rather than treating it as 0.
            this.GrandTotalWorksCosts_GrossTotal.SetValue(UnitTotalWorksCosts_GrossTotal.GetValue() + SubTotalWorksCosts_GrossTotal.GetValue());
        }

        [DependsOn(5225/*UnitTotalWorksCosts_Total*/)]
        [DependsOn(5826/*SubTotalWorksCosts_Total*/)]
        [Affects(5492/*GrandTotalWorksCosts_Total*/)]
        public void CalculateGrandTotalWorksCosts_Total()
        {
            // Adds the unit and subtotal works totals without defaulting, so a null on either side
            // gives a null result.
            this.GrandTotalWorksCosts_Total.SetValue(UnitTotalWorksCosts_Total.GetValue() + SubTotalWorksCosts_Total.GetValue());
        }

        [DependsOn(5224/*UnitTotalWorksCosts_Inflated*/)]
        [DependsOn(5825/*SubTotalWorksCosts_Inflated*/)]
        [Affects(5491/*GrandTotalWorksCosts_Inflated*/)]
        public void CalculateGrandTotalWorksCosts_Inflated()
        {
            // Adds the inflated unit and subtotal works figures, with the same null behaviour as
            // the works grand totals above.
            this.GrandTotalWorksCosts_Inflated.SetValue(UnitTotalWorksCosts_Inflated.GetValue() + SubTotalWorksCosts_Inflated.GetValue());
        }

        [DependsOn(5227/*UnitTotalWorksCosts_VatAmount*/)]
        [DependsOn(5214/*SubTotalWorksCosts_VatAmount*/)]
        [Affects(5171/*GrandTotalWorksCosts_VatAmount*/)]
        public void CalculateGrandTotalWorksCosts_VatAmount()
        {
            // Adds the works VAT unit and subtotal figures, with the same null behaviour as the
            // works grand totals above.
            this.GrandTotalWorksCosts_VatAmount.SetValue(UnitTotalWorksCosts_VatAmount.GetValue() + SubTotalWorksCosts_VatAmount.GetValue());
        }

        [DependsOn(5905/*TotalWksCost*/)]
        [DependsOn(5829/*SumUnits*/)]
        [Affects(5911)/*TotalWksCostPerUnit*/]
        public void CalculateTotalWksCostPerUnit()
        {
            // Divides TotalWksCost by SumUnits through Converter.Divide, mirroring the acquisition
            // per-unit ratio. The following works ratios differ only in their divisor.
            this.TotalWksCostPerUnit.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.SumUnits.GetValue()));
        }

        [DependsOn(5905/*TotalWksCost*/)]
        [DependsOn(5876/*TotalPersons*/)]
        [Affects(5910)/*TotalWksCostPerPerson*/]
        public void CalculateTotalWksCostPerPerson()
        {
            // Divides TotalWksCost by TotalPersons.
            this.TotalWksCostPerPerson.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.TotalPersons.GetValue()));
        }

        [DependsOn(5312/*UnitTypes*/, 6049/*WorksCosts*/)]
        [DependsOn(5905/*TotalWksCost*/)]
        [DependsOn(5871/*TotalMSV*/)]
        [Affects(5906/*TotalWksCostPcMSV*/)]
        public void CalculateTotalWksCostPcMSV()
        {
            // Divides TotalWksCost by TotalMarketSalesValue.
            this.TotalWksCostPcMSV.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.TotalMarketSalesValue.GetValue()));
        }
        [DependsOn(5905/*TotalWksCost*/)]
        [DependsOn(5888/*TotalSchemeCost*/)]
        [Affects(5909/*TotalWksCostPcTSC*/)]
        public void CalculateTotalWksCostPcTSC()
        {
            // Divides TotalWksCost by TotalSchemeCost.
            this.TotalWksCostPcTSC.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.TotalSchemeCost.GetValue()));
        }

       
        [DependsOn(5498/*GrossArea*/)]
        [DependsOn(5905/*TotalWksCost*/)]
        [Affects(5063/*TotalWksCostPerM2*/)]
        public void CalculateTotalWksCostPerM2()
        {
            // Divides TotalWksCost by GrossArea.
            this.TotalWksCostPerM2.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.GrossArea.GetValue()));
        }

        [DependsOn(5860/*TotalHabRooms*/)]
        [DependsOn(5905/*TotalWksCost*/)]
        [Affects(5064/*TotalWksCostPerHabRoom*/)]
        public void CalculateTotalWksCostPerHabRoom()
        {
            // Divides TotalWksCost by TotalHabRooms.
            this.TotalWksCostPerHabRoom.SetValue(Converter.Divide(this.TotalWksCost.GetValue(), this.TotalHabRooms.GetValue()));
        }

        #endregion

        #region Fees Costs

        [DependsOn(6335)]
        [DependsOn(5084/*AnalyseFees*/)]
        [DependsOn(5331/*BusinessFeeCosts*/)]
        [DependsOn(5331/*BusinessFeeCosts*/, 5396/*GrossTotal*/)]
        [DependsOn(6330)]
        [Affects(5817/*SubTotalFeesCosts_GrossTotal*/)]
        public void CalculateSubTotalFeesCosts_GrossTotal()
        {
            // Starts at zero and is replaced by the override or seeded by the fees delta.
            decimal lSubTotalFeesCosts_GrossTotal = 0;
            if (this.FeesOverride.GetValue() != null)
            {
                // A non-null FeesOverride wins regardless of AnalyseFees.
                lSubTotalFeesCosts_GrossTotal = (decimal)this.FeesOverride.GetValue();
            }
            else
            {
                // The delta is kept even when fees are not analysed. With AnalyseFees false and a
                // delta of 500 the subtotal is 500 and the fee items are ignored.
                lSubTotalFeesCosts_GrossTotal = (decimal)SchemeFeesDelta;
                // Fee items are added only when AnalyseFees is true and the collection exists.
                if ((bool)this.AnalyseFees && this.BusinessFeeCosts != null)
                    foreach (cFeeCost lCost4 in BusinessFeeCosts)
                        if (lCost4.GrossTotal.GetValue() != null)
                            lSubTotalFeesCosts_GrossTotal = lSubTotalFeesCosts_GrossTotal + (decimal)lCost4.GrossTotal.GetValue();
            }

            this.SubTotalFeesCosts_GrossTotal.SetValue(lSubTotalFeesCosts_GrossTotal);
        }

        [DependsOn(5084/*AnalyseFees*/)]
        [DependsOn(5331/*BusinessFeeCosts*/)]
        [DependsOn(6335)]
        [DependsOn(5331/*BusinessFeeCosts*/, 5409/*Total*/)]
        [DependsOn(6330/*SchemeFeesDelta*/)]
        [Affects(5819/*SubTotalFeesCosts_Total*/)]
        public void CalculateSubTotalFeesCosts_Total()
        {
            // Kept nullable so that the case with no override and no analysis stores null, rather
            // than the delta that the gross fee subtotal keeps.
            decimal? lSubTotalAcquisitionCosts_Total = null;
            if (this.FeesOverride.GetValue() != null)
            {
                // The override wins here too, before AnalyseFees is looked at.
                lSubTotalAcquisitionCosts_Total = FeesOverride.GetValue();
            }
            else if ((bool)this.AnalyseFees)
            {
                // Has the side effect of rewriting FeesMechanism from ASSUMPTION to COMBINED. The
                // == comparison is ordinal and case-sensitive, unlike the case-insensitive match
                // in CalculateAnalyseFees, which then evaluates COMBINED as true.
                if (this.FeesMechanism.GetValue() == ASSUMPTION) FeesMechanism.SetValue(COMBINED);

                // Seeds the sum with the fees delta.
                lSubTotalAcquisitionCosts_Total = (decimal)SchemeFeesDelta;
                if (BusinessFeeCosts != null)
                    foreach (cFeeCost lCost1 in BusinessFeeCosts)
                    {
                        // Adds item totals through nullable arithmetic, skipping nulls. A delta of
                        // 100 with totals of 40 and null gives 140.
                        if (lCost1.Total.GetValue() != null)
                            lSubTotalAcquisitionCosts_Total = lSubTotalAcquisitionCosts_Total + lCost1.Total.GetValue();
                    }
            }

            // Stores null only when there is no override and AnalyseFees is false.
            this.SubTotalFeesCosts_Total.SetValue(lSubTotalAcquisitionCosts_Total);
        }

        [DependsOn(5084/*AnalyseFees*/)]
        [DependsOn(5331/*BusinessFeeCosts*/)]
        [DependsOn(5331/*BusinessFeeCosts*/, 5402/*InflatedAppliedTotal*/)]
        [Affects(5818/*SubTotalFeesCosts_Inflated*/)]
        public void CalculateSubTotalFeesCosts_Inflated()
        {
            // Sums inflated fee values only while AnalyseFees is true. Otherwise the result stays
            // 0; no override or delta applies.
            decimal lSubTotalFeesCosts_Inflated = 0;
            if ((bool)this.AnalyseFees != false && BusinessFeeCosts != null)
                foreach (cFeeCost lCost4 in BusinessFeeCosts)
                    if (lCost4.InflatedAppliedTotal.GetValue() != null)
                        lSubTotalFeesCosts_Inflated = lSubTotalFeesCosts_Inflated + (decimal)lCost4.InflatedAppliedTotal.GetValue();

            this.SubTotalFeesCosts_Inflated.SetValue(lSubTotalFeesCosts_Inflated);
        }

        [DependsOn(5084/*AnalyseFees*/)]
        [DependsOn(5331/*BusinessFeeCosts*/)]
        [DependsOn(5331/*BusinessFeeCosts*/, 5410/*VATAmount*/)]
        [Affects(5820/*SubTotalFeesCosts_VatAmount*/)]
        public void CalculateSubTotalFeesCosts_VatAmount()
        {
            // Sums fee VAT amounts only while AnalyseFees is true. Otherwise the result stays 0.
            decimal lSubTotalFeesCosts_VatAmount = 0;
            if ((bool)this.AnalyseFees != false && BusinessFeeCosts != null)
                foreach (cFeeCost lCost1 in BusinessFeeCosts)
                    if (lCost1.VatAmount.GetValue() != null)
                        lSubTotalFeesCosts_VatAmount = lSubTotalFeesCosts_VatAmount + (decimal)lCost1.VatAmount.GetValue();

            this.SubTotalFeesCosts_VatAmount.SetValue(lSubTotalFeesCosts_VatAmount);
        }

        [DependsOn(5312/*UnitTypes*/)]
        [DependsOn(5312/*UnitTypes*/, 6358)]
        [DependsOn(5312/*UnitTypes*/, 6168/*UnitFeesCost_GrossTotal*/)]
        [DependsOn(5312/*UnitTypes*/, 6223)]
        [DependsOn(5078)]
        [Affects(5938/*UnitTotalFeesCosts_GrossTotal*/)]
        public void CalculateUnitTotalFeesCosts_GrossTotal()
        {
            // Stays 0 unless UnitTypes is set and UseUnitFees is true.
            decimal lUnitTotalFeesCosts_GrossTotal = 0;
            // When enabled, each valid unit type adds its count times its per-unit gross fee,
            // skipping null values. For example, 3 units at 50 give 150.
            if (UnitTypes != null && UseUnitFees.GetValue())
                foreach (cUnitType lUnitType in this.ValidUnits)
                    if (lUnitType.UnitFeesCost_GrossTotal.GetValue() != null)
                        if (lUnitType.Units.GetValue() != null)
                            lUnitTotalFeesCosts_GrossTotal = lUnitTotalFeesCosts_GrossTotal + (decimal)lUnitType.Units.GetValue() * (decimal)lUnitType.UnitFeesCost_GrossTotal.GetValue();

            this.UnitTotalFeesCosts_GrossTotal.SetValue(lUnitTotalFeesCosts_GrossTotal);
        }
        #endregion
    }
}
