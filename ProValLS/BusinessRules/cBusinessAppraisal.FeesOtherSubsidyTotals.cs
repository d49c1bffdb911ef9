/*
 * Derives an appraisal's fee, other-cost, subsidy and ex-VAT cost totals from its valid units and
 * its scheme-level cost items. Each method reads nullable values through GetValue, combines them
 * and writes one result through SetValue, so a result is only as current as the inputs it read
 * when it ran. Unit totals multiply a per-unit figure by the unit count and sum over ValidUnits.
 * Subtotals sum the BusinessOtherCosts items, grand totals add unit totals to subtotals, and ratio
 * methods divide a total by a measure through Converter.Divide. A number in one method's Affects
 * reappears in another's DependsOn, as 5940 does on CalculateGrandTotalFeesCosts_Total, so
 * producers must run before the methods that read their results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Media.Media3D;
using DRABETRO;
using DRABETRO.BL.Core;
using System.Windows.Automation.Peers;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal
    {
        #region [CalculateMethods]

        /// <summary>
        /// Sums each valid unit's total fee cost times its unit count. For example, units with fee
        /// 1,000 and count 3, and fee 500 with a null count, give 3,000, because the second unit is
        /// skipped.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6223)]
        [DependsOn(5312, 6170)]
        [DependsOn(5078)]
        [Affects(5940)]
        public void CalculateUnitTotalFeesCosts_Total()
        {
            // Starts at zero, so the result is 0 rather than null when there are no unit types,
            // unit fees are off or every unit is skipped.
            decimal total = 0.00m;
            // The comparison with true means the loop runs only when UseUnitFees is set, and only
            // when UnitTypes is not null.
            if (this.UnitTypes != null && this.UseUnitFees == true)
            {
                foreach (var x in this.ValidUnits)
                {
                    // A unit whose fee figure or unit count is null adds nothing. Both checks are
                    // needed before reading Value.
                    if (x.UnitFeesCost_Total.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitFeesCost_Total.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalFeesCosts_Total.SetValue(total);
        }

        /// <summary>
        /// Computes the same per-unit sum as CalculateUnitTotalFeesCosts_Total, but from each
        /// unit's inflated fee cost. It has the same guards and also writes zero when they fail.
        /// </summary>
        [DependsOn(5312, 6169)]
        [DependsOn(5312, 6223)]
        [DependsOn(5078)]
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [Affects(5939)]
        public void CalculateUnitTotalFeesCosts_Inflated()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null && this.UseUnitFees == true)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitFeesCost_Inflated.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitFeesCost_Inflated.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalFeesCosts_Inflated.SetValue(total);
        }


        /// <summary>
        /// Computes the same per-unit sum from each unit's fee VAT amount, so
        /// CalculateGrandTotalFeesCosts_VatAmount can add it to the subtotal VAT.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6171)]
        [DependsOn(5312, 6223)]
        [DependsOn(5078)]
        [Affects(5942)]
        public void CalculateUnitTotalFeesCosts_VatAmount()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null && this.UseUnitFees == true)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitFeesCost_VatAmount.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitFeesCost_VatAmount.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalFeesCosts_VatAmount.SetValue(total);
        }



        /// <summary>
        /// Adds the unit gross fee total, the fee subtotal and the assumed fees. GetValueOrDefault
        /// counts any null part as zero, so the result is never null; for example, 3,000 + null +
        /// 200 gives 3,200.
        /// </summary>
        [DependsOn(5938)]
        [DependsOn(5817)]
        [DependsOn(5828)]
        [Affects(5479)]
        public void CalculateGrandTotalFeesCosts_GrossTotal()
        {
            this.GrandTotalFeesCosts_GrossTotal.SetValue(this.UnitTotalFeesCosts_GrossTotal.GetValue().GetValueOrDefault() + this.SubTotalFeesCosts_GrossTotal.GetValue().GetValueOrDefault() + this.TotalAssumedFees.GetValue().GetValueOrDefault());
        }



        /// <summary>
        /// Sets TotalAssumedFees only when the fee assumption is in use and no fee override is
        /// entered; otherwise it clears the value to null.
        /// </summary>
        [DependsOn(5079)]
        [DependsOn(5827)]
        [DependsOn(5841)]
        [DependsOn(6330)]
        [Affects(5828)]
        public void CalculateTotalAssumedFees()
        {
            if (this.UseFeesAssumption == true && this.FeesOverride.GetValue() == null)
            {
                // Forces the fee mechanism to ASSUMPTION while the assumption applies. It writes
                // only when the value differs, so an unchanged mechanism is not set again.
                if (this.FeesMechanism.GetValue() != ASSUMPTION)
                {
                    this.FeesMechanism.SetValue(ASSUMPTION);
                }
                // Nullable multiplication, so a null rate or a null acquisition-and-works total
                // gives null. For example, a rate of 0.1 on 2,000,000 gives 200,000.
                this.TotalAssumedFees.SetValue(this.FeesAssumption.GetValue() * this.TotalAcqAndWorks.GetValue());
            }
            else
            {
                // A null here adds nothing to the grand totals, because they read it through
                // GetValueOrDefault.
                this.TotalAssumedFees.SetValue(null);
            }
        }

        /// <summary>
        /// Adds the unit fee total, the fee subtotal and the assumed fees, treating nulls as zero,
        /// like the gross grand total.
        /// </summary>
        [DependsOn(5819)]
        [DependsOn(5940)]
        [DependsOn(5828)]
        [Affects(5481)]
        public void CalculateGrandTotalFeesCosts_Total()
        {
            this.GrandTotalFeesCosts_Total.SetValue(this.UnitTotalFeesCosts_Total.GetValue().GetValueOrDefault() + this.SubTotalFeesCosts_Total.GetValue().GetValueOrDefault() + this.TotalAssumedFees.GetValue().GetValueOrDefault());
        }

        /// <summary>
        /// Inflated counterpart of the grand fee total. The assumed fees are added uninflated, as
        /// the same TotalAssumedFees value.
        /// </summary>
        [DependsOn(5939)]
        [DependsOn(5818)]
        [DependsOn(5828)]
        [Affects(5480)]
        public void CalculateGrandTotalFeesCosts_Inflated()
        {
            this.GrandTotalFeesCosts_Inflated.SetValue(this.UnitTotalFeesCosts_Inflated.GetValue().GetValueOrDefault() + this.SubTotalFeesCosts_Inflated.GetValue().GetValueOrDefault() + this.TotalAssumedFees.GetValue().GetValueOrDefault());
        }

        /// <summary>
        /// Adds only the unit and subtotal VAT amounts. Unlike the other three fee grand totals, it
        /// does not add the assumed fees.
        /// </summary>
        [DependsOn(5820)]
        [DependsOn(5942)]
        [Affects(5482)]
        public void CalculateGrandTotalFeesCosts_VatAmount()
        {
            this.GrandTotalFeesCosts_VatAmount.SetValue(this.UnitTotalFeesCosts_VatAmount.GetValue().GetValueOrDefault() + this.SubTotalFeesCosts_VatAmount.GetValue().GetValueOrDefault());
        }

        /// <summary>
        /// Divides the overall fee cost by the summed unit count through Converter.Divide, which
        /// receives both nullable values exactly as read.
        /// </summary>
        [DependsOn(5146)]
        [DependsOn(5829)]
        [Affects(5859)]
        public void CalculateTotalFeesCostPerUnit()
        {
            this.TotalFeesCostPerUnit.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.SumUnits.GetValue()));
        }
        /// <summary>
        /// Fee cost per person: TotalFeesCost divided by TotalPersons through Converter.Divide.
        /// </summary>
        [DependsOn(5146)]
        [DependsOn(5876)]
        [Affects(5858)]
        public void CalculateTotalFeesCostPerPerson()
        {
            this.TotalFeesCostPerPerson.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.TotalPersons.GetValue()));
        }
        /// <summary>
        /// Fee cost divided by TotalMarketSalesValue, passing both nullable values to
        /// Converter.Divide.
        /// </summary>
        [DependsOn(5146)]
        [DependsOn(5871)]
        [Affects(5854)]
        public void CalculateTotalFeesCostPcMSV()
        {
            this.TotalFeesCostPcMSV.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.TotalMarketSalesValue.GetValue()));
        }
        /// <summary>
        /// Fee cost divided by TotalSchemeCost through Converter.Divide.
        /// </summary>
        [DependsOn(5146)]
        [DependsOn(5888)]
        [Affects(5855)]

        public void CalculateTotalFeesCostPcTSC()
        {
            this.TotalFeesCostPcTSC.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.TotalSchemeCost.GetValue()));

        }

        /// <summary>
        /// Fee cost divided by GrossArea through Converter.Divide.
        /// </summary>
        [DependsOn(5498)]
        [DependsOn(5146)]
        [Affects(5856)]
        public void CalculateTotalFeesCostPerM2()
        {
            this.TotalFeesCostPerM2.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.GrossArea.GetValue()));
        }

        /// <summary>
        /// Fee cost divided by TotalHabRooms through Converter.Divide.
        /// </summary>
        [DependsOn(5860)]
        [DependsOn(5146)]
        [Affects(5857)]
        public void CalculateTotalFeesCostPerHabRoom()
        {
            this.TotalFeesCostPerHabRoom.SetValue(Converter.Divide(this.TotalFeesCost.GetValue(), this.TotalHabRooms.GetValue()));
        }




        /// <summary>
        /// Computes the scheme-level gross other-cost subtotal. An entered override replaces the
        /// whole calculation; otherwise the result is the delta plus the items' gross totals.
        /// </summary>
        [DependsOn(5333)]
        [DependsOn(5333, 5396)]
        [DependsOn(6336)]
        [DependsOn(6331)]
        [Affects(5821)]
        public void CalculateSubTotalOtherCosts_GrossTotal()
        {
            decimal overallBuilderCost = 0.00m;
            // With an override of 2,000 the result is 2,000, whatever the items hold, and the
            // delta is not added.
            if (this.OtherCostsOverride.GetValue() != null)
            {
                overallBuilderCost = this.OtherCostsOverride.GetValue().Value;
            }
            else
            {
                // Without an override the sum starts from SchemeOtherCostsDelta. For example, a
                // delta of 500 with items of 1,000 and null gives 1,500; null items are skipped.
                overallBuilderCost = (decimal)this.SchemeOtherCostsDelta;
                if (this.BusinessOtherCosts != null)
                {
                    foreach (var x in this.BusinessOtherCosts)
                    {
                        if (x.GrossTotal.GetValue() != null)
                        {
                            overallBuilderCost += x.GrossTotal.GetValue().Value;
                        }
                    }
                }
            }
            this.SubTotalOtherCosts_GrossTotal.SetValue(overallBuilderCost);

        }

        /// <summary>
        /// Same override-or-delta-plus-items rule as the gross subtotal, summing each item's Total
        /// instead of its GrossTotal.
        /// </summary>
        [DependsOn(5333)]
        [DependsOn(6336)]
        [DependsOn(5333, 5409)]
        [Affects(5823)]
        public void CalculateSubTotalOtherCosts_Total()
        {
            decimal overallBuilderCost = 0.00m;
            if (this.OtherCostsOverride.GetValue() != null)
            {
                overallBuilderCost = this.OtherCostsOverride.GetValue().Value;
            }
            else
            {
                overallBuilderCost = (decimal)this.SchemeOtherCostsDelta;
                if (this.BusinessOtherCosts != null)
                {
                    foreach (var x in this.BusinessOtherCosts)
                    {
                        if (x.Total.GetValue() != null)
                        {
                            overallBuilderCost += x.Total.GetValue().Value;
                        }
                    }
                }
            }
            this.SubTotalOtherCosts_Total.SetValue(overallBuilderCost);

        }
        /// <summary>
        /// Sums each item's InflatedAppliedTotal, skipping nulls. Neither the override nor the
        /// delta applies here, and an absent list gives zero.
        /// </summary>
        [DependsOn(5333)]
        [DependsOn(5333, 5402)]
        [Affects(5822)]
        public void CalculateSubTotalOtherCosts_Inflated()
        {
            decimal total = 0.00m;
            if (this.BusinessOtherCosts != null)
            {
                foreach (var x in this.BusinessOtherCosts)
                {
                    if (x.InflatedAppliedTotal.GetValue() != null)
                    {
                        total += x.InflatedAppliedTotal.GetValue().Value;
                    }
                }

            }

            this.SubTotalOtherCosts_Inflated.SetValue(total);
        }

        /// <summary>
        /// Sums each item's VAT amount, skipping nulls. It gives zero when BusinessOtherCosts is
        /// null, and the override and delta play no part.
        /// </summary>
        [DependsOn(5333)]
        [DependsOn(5333, 5410)]
        [Affects(5213)]
        public void CalculateSubTotalOtherCosts_VatAmount()
        {
            decimal total = 0.00m;
            if (this.BusinessOtherCosts != null)
            {
                foreach (var x in this.BusinessOtherCosts)
                {
                    if (x.VatAmount.GetValue() != null)
                    {
                        total += x.VatAmount.GetValue().Value;
                    }
                }
            }

            this.SubTotalOtherCosts_VatAmount.SetValue(total);
        }



        /// <summary>
        /// Sums each valid unit's gross other cost times its unit count. Unlike the unit fee
        /// totals, it has no on/off flag; only a null UnitTypes skips the loop and gives zero.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6212)]
        [DependsOn(5312, 6223)]
        [Affects(5943)]
        public void CalculateUnitTotalOtherCosts_GrossTotal()
        {

            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    // A null cost or a null unit count drops that unit from the sum.
                    if (x.UnitOtherCosts_GrossTotal.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitOtherCosts_GrossTotal.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalOtherCosts_GrossTotal.SetValue(total);
        }

        /// <summary>
        /// Same per-unit sum over each unit's total other cost, with the same null skipping and
        /// zero default.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6214)]
        [DependsOn(5312, 6223)]
        [Affects(5945)]
        public void CalculateUnitTotalOtherCosts_Total()
        {

            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitOtherCosts_Total.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitOtherCosts_Total.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalOtherCosts_Total.SetValue(total);
        }

        /// <summary>
        /// Same per-unit sum over each unit's inflated other cost.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6213)]
        [DependsOn(5312, 6223)]
        [Affects(5944)]
        public void CalculateUnitTotalOtherCosts_Inflated()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitOtherCosts_Inflated.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitOtherCosts_Inflated.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalOtherCosts_Inflated.SetValue(total);
        }


        /// <summary>
        /// Same per-unit sum over each unit's other-cost VAT amount.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 6215)]
        [DependsOn(5312, 6223)]
        [Affects(5947)]
        public void CalculateUnitTotalOtherCosts_VatAmount()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitOtherCosts_VatAmount.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitOtherCosts_VatAmount.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalOtherCosts_VatAmount.SetValue(total);
        }



        /// <summary>
        /// Unit gross other costs plus the subtotal gross, with nulls counted as zero. No assumed
        /// amount exists for other costs, so only the two parts are added.
        /// </summary>
        [DependsOn(5943)]
        [DependsOn(5821)]
        [Affects(5483)]
        public void CalculateGrandTotalOtherCosts_GrossTotal()
        {
            this.GrandTotalOtherCosts_GrossTotal.SetValue(this.UnitTotalOtherCosts_GrossTotal.GetValue().GetValueOrDefault() + this.SubTotalOtherCosts_GrossTotal.GetValue().GetValueOrDefault());
        }
        /// <summary>
        /// Unit other-cost total plus the other-cost subtotal, with nulls counted as zero.
        /// </summary>
        [DependsOn(5945)]
        [DependsOn(5823)]
        [Affects(5485)]
        public void CalculateGrandTotalOtherCosts_Total()
        {
            this.GrandTotalOtherCosts_Total.SetValue(this.UnitTotalOtherCosts_Total.GetValue().GetValueOrDefault() + this.SubTotalOtherCosts_Total.GetValue().GetValueOrDefault());
        }
        /// <summary>
        /// Inflated unit and subtotal other costs added, with nulls counted as zero.
        /// </summary>
        [DependsOn(5944)]
        [DependsOn(5822)]
        [Affects(5484)]
        public void CalculateGrandTotalOtherCosts_Inflated()
        {
            this.GrandTotalOtherCosts_Inflated.SetValue(this.UnitTotalOtherCosts_Inflated.GetValue().GetValueOrDefault() + this.SubTotalOtherCosts_Inflated.GetValue().GetValueOrDefault());
        }

        /// <summary>
        /// Unit and subtotal other-cost VAT added, with nulls counted as zero.
        /// </summary>
        [DependsOn(5947)]
        [DependsOn(5213)]
        [Affects(5486)]
        public void CalculateGrandTotalOtherCosts_VatAmount()
        {
            this.GrandTotalOtherCosts_VatAmount.SetValue(this.UnitTotalOtherCosts_VatAmount.GetValue().GetValueOrDefault() + this.SubTotalOtherCosts_VatAmount.GetValue().GetValueOrDefault());
        }




        /// <summary>
        /// Divides the overall other cost by the summed unit count through Converter.Divide.
        /// </summary>
        [DependsOn(5149)]
        [DependsOn(5829)]
        [Affects(5875)]
        public void CalculateTotalOtherCostPerUnit()
        {
            this.TotalOtherCostPerUnit.SetValue(Converter.Divide(this.TotalOtherCost.GetValue(), this.SumUnits.GetValue()));
        }
        /// <summary>
        /// Other cost divided by TotalPersons through Converter.Divide.
        /// </summary>
        [DependsOn(5149)]
        [DependsOn(5876)]
        [Affects(5874)]
        public void CalculateTotalOtherCostPerPerson()
        {
            this.TotalOtherCostPerPerson.SetValue(
            Converter.Divide(this.TotalOtherCost.GetValue(), this.TotalPersons.GetValue()));
        }
        /// <summary>
        /// Other cost divided by TotalMarketSalesValue through Converter.Divide.
        /// </summary>
        [DependsOn(5149)]
        [DependsOn(5871)]
        [Affects(5873)]
        public void CalculateTotalOtherCostPcMSV()
        {
            this.TotalOtherCostPcMSV.SetValue(Converter.Divide(this.TotalOtherCost.GetValue(), this.TotalMarketSalesValue.GetValue()));
        }
        /// <summary>
        /// Other cost divided by TotalSchemeCost through Converter.Divide.
        /// </summary>
        [DependsOn(5149)]
        [DependsOn(5888)]
        [Affects(5216)]

        public void CalculateTotalOtherCostPcTSC()
        {
            this.TotalOtherCostPcTSC.SetValue(Converter.Divide(this.TotalOtherCost.GetValue(), this.TotalSchemeCost.GetValue()));
        }

        /// <summary>
        /// Other cost divided by GrossArea through Converter.Divide.
        /// </summary>
        [DependsOn(5498)]
        [DependsOn(5149)]
        [Affects(5217)]
        public void CalculateTotalOtherCostPerM2()
        {
            this.TotalOtherCostPerM2.SetValue(Converter.Divide(this.TotalOtherCost.GetValue(), this.GrossArea.GetValue()));
        }

        /// <summary>
        /// Other cost divided by TotalHabRooms through Converter.Divide.
        /// </summary>
        [DependsOn(5860)]
        [DependsOn(5149)]
        [Affects(5218)]
        public void CalculateTotalOtherCostPerHabRoom()
        {
            this.TotalOtherCostPerHabRoom.SetValue(Converter.Divide(this.TotalOtherCost.GetValue(), this.TotalHabRooms.GetValue()));
        }





        /// <summary>
        /// Sums each valid unit's grant received times its unit count. For example, 10,000 on 4
        /// units gives 40,000.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5244)]
        [DependsOn(5312, 6223)]
        [Affects(5948)]
        public void CalculateUnitTotalSubsidy_GrossTotal()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitGrantValRcvd.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitGrantValRcvd.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalSubsidy_GrossTotal.SetValue(total);
        }

        /// <summary>
        /// Computes the same grant-received sum as the gross subsidy total, so both properties hold
        /// equal values after both methods run.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5244)]
        [DependsOn(5312, 6223)]
        [Affects(5950)]
        public void CalculateUnitTotalSubsidy_Total()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitGrantValRcvd.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitGrantValRcvd.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalSubsidy_Total.SetValue(total);
        }
        /// <summary>
        /// Computes the same grant-received sum again and stores it as the inflated subsidy total;
        /// no inflation figure is read.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5312, 5244)]
        [DependsOn(5312, 6223)]
        [Affects(5949)]
        public void CalculateUnitTotalSubsidy_Inflated()
        {
            decimal total = 0.00m;
            if (this.UnitTypes != null)
            {
                foreach (var x in this.ValidUnits)
                {
                    if (x.UnitGrantValRcvd.GetValue() != null)
                    {
                        if (x.Units.GetValue() != null)
                        {
                            total += x.UnitGrantValRcvd.GetValue().Value * (Decimal)x.Units.GetValue().Value;
                        }
                    }
                }
            }
            this.UnitTotalSubsidy_Inflated.SetValue(total);
        }



        /// <summary>
        /// Copies SubsidyTotal unchanged, null included. The unit subsidy totals above are not
        /// added in.
        /// </summary>
        [DependsOn(5812)]
        [Affects(5487)]
        public void CalculateGrandTotalSubsidy_GrossTotal()
        {
            this.GrandTotalSubsidy_GrossTotal.SetValue(this.SubsidyTotal.GetValue());
        }



        /// <summary>
        /// Nullable addition, so a null acquisition or works total makes the result null. For
        /// example, 1,200,000 + 800,000 gives 2,000,000.
        /// </summary>
        [DependsOn(5145)]
        [DependsOn(5143)]
        [Affects(5144)]
        public void CalculateTotalAcqAndWorksExVat()
        {
            TotalAcqAndWorksExVat.SetValue
            (
            this.TotalAcqCostExVat.GetValue() +
            this.TotalWksCostExVat.GetValue()
            );
        }

        /// <summary>
        /// Per-unit acquisition cost times count, summed over ValidUnits with no UnitTypes guard,
        /// plus the acquisition subtotal.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5815)]
        [DependsOn(5312, 6163)]
        [DependsOn(5312, 6223)]
        [Affects(5145)]
        public void CalculateTotalAcqCostExVat()
        {
            decimal temp = 0m;
            foreach (var unit in this.ValidUnits)
            {
                // Each factor defaults to zero on its own, so a unit with a null cost or count
                // adds nothing.
                temp +=
                unit.UnitAcquisitionCost_Total.GetValue().GetValueOrDefault()
                * (Decimal)unit.Units.GetValue().GetValueOrDefault();
            }
            // The subtotal is added without a default, so a null subtotal makes the whole result
            // null even when units contribute.
            this.TotalAcqCostExVat.SetValue
            (
            temp +
            this.SubTotalAcquisitionCosts_Total.GetValue()
            );
        }
        /// <summary>
        /// Per-unit works cost times count, plus the works subtotal.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5826)]
        [DependsOn(5312, 5247)]
        [DependsOn(5312, 6223)]
        [Affects(5143)]
        public void CalculateTotalWksCostExVat()
        {
            decimal temp = 0m;
            foreach (var unit in this.ValidUnits)
            {
                // Lifted multiplication gives null when either factor is null, and
                // GetValueOrDefault then turns that unit's product into zero.
                temp +=
                (unit.UnitWorksCost_Total.GetValue()
                * unit.Units.GetValue()).GetValueOrDefault();
            }
            // As with acquisition, a null works subtotal leaves the result null.
            this.TotalWksCostExVat.SetValue
            (
            temp +
            this.SubTotalWorksCosts_Total.GetValue()
            );
        }
        /// <summary>
        /// Per-unit fee cost times count, plus the fee subtotal. Unlike
        /// CalculateGrandTotalFeesCosts_Total, it adds no assumed fees and does not check
        /// UseUnitFees.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5819)]
        [DependsOn(5312, 6170)]
        [DependsOn(5312, 6223)]
        [Affects(5147)]
        public void CalculateTotalFeesCostExVat()
        {
            decimal temp = 0m;
            foreach (var unit in this.ValidUnits)
            {
                temp +=
                (unit.UnitFeesCost_Total.GetValue()
                * unit.Units.GetValue()).GetValueOrDefault();
            }
            // The subtotal defaults to zero, so this result is never null.
            this.TotalFeesCostExVat.SetValue
            (
            temp +
            this.SubTotalFeesCosts_Total.GetValue().GetValueOrDefault()
            );
        }
        /// <summary>
        /// Per-unit other cost times count, plus the other-cost subtotal. Units are read from
        /// ValidUnits without the UnitTypes check used by the unit other-cost totals.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6358)]
        [DependsOn(5823)]
        [DependsOn(5312, 6214)]
        [DependsOn(5312, 6223)]
        [Affects(5152)]
        public void CalculateTotalOtherCostExVat()
        {
            decimal temp = 0m;
            foreach (var unit in this.ValidUnits)
            {
                temp +=
                (unit.UnitOtherCosts_Total.GetValue()
                * unit.Units.GetValue()).GetValueOrDefault();
            }
            // Defaulting the subtotal to zero keeps this result non-null.
            this.TotalOtherCostExVat.SetValue
            (
            temp +
            this.SubTotalOtherCosts_Total.GetValue().GetValueOrDefault()
            );
        }

        /// <summary>
        /// Adds the three ex-VAT parts with nullable addition, so a null in any one of them makes
        /// the scheme total null.
        /// </summary>
        [DependsOn(5144)]
        [DependsOn(5147)]
        [DependsOn(5152)]
        [Affects(5150)]
        public void CalculateTotalSchemeCostExVat()
        {
            TotalSchemeCostExVat.SetValue
            (
            TotalAcqAndWorksExVat.GetValue() +
            TotalFeesCostExVat.GetValue() +
            TotalOtherCostExVat.GetValue()
            );
        }



        /// <summary>
        /// Acquisition-and-works total divided by TotalMarketSalesValue through Converter.Divide.
        /// </summary>
        [DependsOn(5841)]
        [DependsOn(5871)]
        [Affects(5837)]
        public void CalculateTotalAcqAndWksCostPcMSV()
        {
            TotalAcqAndWksCostPcMSV.SetValue(Converter.Divide(this.TotalAcqAndWorks.GetValue(), this.TotalMarketSalesValue.GetValue()));
        }

        /// <summary>
        /// Acquisition-and-works total divided by TotalPersons through Converter.Divide.
        /// </summary>
        [DependsOn(5841)]
        [DependsOn(5876)]
        [Affects(5838)]
        public void CalculateTotalAcqAndWksCostPcPerson()
        {
            TotalAcqAndWksCostPcPerson.SetValue(Converter.Divide(this.TotalAcqAndWorks.GetValue(), this.TotalPersons.GetValue()));
        }

        #endregion
    }
}
