/*
 * Derives a unit type's subsidy, initial-sale and per-unit cost answers from other answers on the
 * same object, reading inputs with GetValue and storing results with SetValue. Each calculation
 * method carries DependsOn and Affects answer IDs, and several read answers that others here
 * write, so they must run in dependency order. SalesPercentAtOutset is clamped before the equity
 * and InitialSales figures use it, and InitialSales feeds InitialCommercialSales and the year-one
 * sales. Each cost block flows from total ex VAT to inflated value, then to VAT amount and gross
 * total. GetInitialSalesAtYearX builds a dated schedule of sale receipts from handover and sums
 * the entries falling in the requested year.
 */
using LandscapeHelper;
using ProValCashflow;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType
    {

        #region CalculateTotalGrantAtYear1

        /// <summary>
        /// Sets UnitGrantTotal and TotalSubsidy to one overall subsidy figure, then builds per-row
        /// breakdowns keyed by each input row's ID and derives per-person and per-m2 totals from
        /// TotalSubsidy.
        /// </summary>
        [DependsOn(AnswerIDs.AllocatedSubsidy)]
        [DependsOn(AnswerIDs.UnitGrantInput)]
        [DependsOn(AnswerIDs.TotalSchemeCost, Reasons.None | Reasons.Added | Reasons.Removed)]
        [DependsOn(AnswerIDs.Units)]
        [Affects(AnswerIDs.TotalSubsidy)]
        [Affects(AnswerIDs.TotalSubsidyPerNFA)]
        [Affects(AnswerIDs.TotalSubsidyPerTSC)]
        [Affects(AnswerIDs.TotalSubsidyPerPerson)]
        [Affects(AnswerIDs.TotalSubsidyPerM2)]
        [Affects(AnswerIDs.TotalSubsidyPerMQ)]
        public void CalculateUnitGrantTotal()
        {
            var totalSubsidy = default(decimal);

            // A non-null AllocatedSubsidy takes precedence, and the input rows are then ignored
            // for the overall total.
            if (this.AllocatedSubsidy.GetValue() != null)
            {
                totalSubsidy = (decimal)this.AllocatedSubsidy.GetValue();
            }
            else
            {
                foreach (var subsidyRow in this.UnitGrantInput)
                {
                    // This match is an exact, case-sensitive string comparison, unlike the
                    // trimmed, ignore-case type checks further down.
                    if ((string)subsidyRow.Type == "% of TSC")
                    {
                        /// do mul with decimal
                        totalSubsidy += (decimal)subsidyRow.Amount * (decimal)this.TotalSchemeCost;
                        // A percentage row is scaled by TotalSchemeCost: an Amount of 0.1 with a
                        // TotalSchemeCost of 2,000,000 adds 200,000. The continue stops the same
                        // row from also being added as a flat amount.
                        continue;
                    }

                    totalSubsidy += (decimal)subsidyRow.Amount;
                }
            }
            this.UnitGrantTotal.SetValue(totalSubsidy);
            this.TotalSubsidy.SetValue(totalSubsidy);

            // Each dictionary is keyed by the subsidy row ID, so rows sharing an ID accumulate
            // into one entry rather than replacing each other.
            var totalSubsidiesByUnit = new Dictionary<Guid, decimal>();
            var totalSubsidyAmountsByType = new Dictionary<Guid, decimal>();
            var totalSubsidyInputValuesByType = new Dictionary<Guid, decimal>();
            var totalSubsidyPerPersonsByType = new Dictionary<Guid, decimal>();
            var totalSubsidyPerM2sByType = new Dictionary<Guid, decimal>();

            foreach (var colSubsidyInput in this.UnitGrantInput)
            {
                AnswerLight<Guid> subsidyId = colSubsidyInput.ID;
                // Keys are added before the empty-Guid check below, so even a blank row appears in
                // every dictionary with a zero value.
                if (!totalSubsidiesByUnit.ContainsKey((Guid)subsidyId))
                {
                    totalSubsidiesByUnit.Add((Guid)subsidyId, decimal.Zero);
                }

                if (!totalSubsidyAmountsByType.ContainsKey((Guid)subsidyId))
                {
                    totalSubsidyAmountsByType.Add((Guid)subsidyId, decimal.Zero);
                }

                if (!totalSubsidyInputValuesByType.ContainsKey((Guid)subsidyId))
                {
                    totalSubsidyInputValuesByType.Add((Guid)subsidyId, decimal.Zero);
                }

                if (!totalSubsidyPerPersonsByType.ContainsKey((Guid)subsidyId))
                {
                    totalSubsidyPerPersonsByType.Add((Guid)subsidyId, decimal.Zero);
                }

                if (!totalSubsidyPerM2sByType.ContainsKey((Guid)subsidyId))
                {
                    totalSubsidyPerM2sByType.Add((Guid)subsidyId, decimal.Zero);
                }

                // Once the empty-ID row has its zero keys, it is skipped so that none of its
                // values are accumulated.
                if ((Guid)subsidyId == Guid.Empty)
                {
                    // When the developer adds a new custom subsidy 
                    // with + button, it creates an empty row with an empty Guid.
                    continue;
                }

                // A blank type is written back into the row as PER_UNIT, so this calculation
                // changes the input row as well as reading it.
                if (string.IsNullOrEmpty(colSubsidyInput.Type.GetValue()))
                {
                    colSubsidyInput.Type.SetValue(cProValBase.PER_UNIT);
                }

                // The type is trimmed and lower-cased before the comparisons. A type that matches
                // none of the three branches leaves the row's entries at zero.
                var subsidyType = colSubsidyInput.Type.GetValue().Trim().ToLower();

                if (Converter.IsEquivalentTo(subsidyType, cProValBase.PER_UNIT, StringComparison.InvariantCultureIgnoreCase))
                {
                    // In every branch the by-unit figure is Amount times Units, for example 5,000
                    // × 20 units = 100,000. If either value is null the product is null and adds
                    // 0.
                    totalSubsidiesByUnit[(Guid)subsidyId] += (colSubsidyInput.Amount.GetValue() * (decimal?)this.Units.GetValue()).GetValueOrDefault();

                    // This is the raw row amount, added unchanged.
                    totalSubsidyAmountsByType[(Guid)subsidyId] += colSubsidyInput.Amount.GetValue();

                    // Converter.Divide results are taken through GetValueOrDefault, so any null
                    // quotient adds 0 instead of leaving the entry null.
                    totalSubsidyInputValuesByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), this.Persons.GetValue()).GetValueOrDefault();

                    totalSubsidyPerPersonsByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), (this.NetFloorAreaM2.GetValue())).GetValueOrDefault();

                    totalSubsidyPerM2sByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), new decimal?(this.TotalSchemeCost.GetValue())).GetValueOrDefault();
                }
                else if (Converter.IsEquivalentTo(subsidyType, cProValBase.PER_PERSON, StringComparison.InvariantCultureIgnoreCase))
                {
                    totalSubsidiesByUnit[(Guid)subsidyId] += (colSubsidyInput.Amount.GetValue() * (decimal?)this.Units.GetValue()).GetValueOrDefault();

                    totalSubsidyAmountsByType[(Guid)subsidyId] += colSubsidyInput.Amount.GetValue();

                    // For per-person rows this entry takes the row's Value directly instead of a
                    // quotient.
                    totalSubsidyInputValuesByType[(Guid)subsidyId] += colSubsidyInput.Value.GetValue();

                    totalSubsidyPerPersonsByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), this.NetFloorAreaM2.GetValue()).GetValueOrDefault();

                    totalSubsidyPerM2sByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), new decimal?(this.TotalSchemeCost.GetValue())).GetValueOrDefault();
                }
                else if (Converter.IsEquivalentTo(subsidyType, cProValBase.PER_M2, StringComparison.InvariantCultureIgnoreCase)
                    || Converter.IsEquivalentTo(subsidyType, cProValBase.PER_MQ, StringComparison.InvariantCultureIgnoreCase))
                {
                    totalSubsidiesByUnit[(Guid)subsidyId] += (colSubsidyInput.Amount.GetValue() * (decimal?)this.Units.GetValue()).GetValueOrDefault();

                    totalSubsidyAmountsByType[(Guid)subsidyId] += colSubsidyInput.Amount.GetValue();

                    totalSubsidyInputValuesByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), this.Persons.GetValue()).GetValueOrDefault();

                    // For per-m2 rows the row's Value goes into this dictionary directly.
                    totalSubsidyPerPersonsByType[(Guid)subsidyId] += colSubsidyInput.Value.GetValue();

                    totalSubsidyPerM2sByType[(Guid)subsidyId] += Converter.Divide(colSubsidyInput.Amount.GetValue(), new decimal?(this.TotalSchemeCost.GetValue())).GetValueOrDefault();
                }

            }

            // TotalSubsidyBy is replaced with the newly built dictionary on each run, so entries
            // from earlier runs do not persist.
            this.TotalSubsidyBy = totalSubsidiesByUnit;
            var totalSubsidyAmount = this.TotalSubsidy.GetValue();
            // Both ratios divide the TotalSubsidy value stored above, not the per-row sums. A null
            // quotient is stored as 0.
            this.TotalSubsidyPerPerson.SetValue(Converter.Divide(totalSubsidyAmount, (this.Persons.GetValue())).GetValueOrDefault());
            this.TotalSubsidyPerM2.SetValue(Converter.Divide(totalSubsidyAmount, this.NetFloorAreaM2.GetValue()).GetValueOrDefault());
        }

        #endregion

        #region CalculateResidentialInitialSales_0

        /// <summary>
        /// Clamps the stored SalesPercentAtOutset in place. Values already between 0 and 1 for a
        /// compatible product type are left untouched.
        /// </summary>
        [DependsOn(AnswerIDs.ShareOfProceedsAtOutset)]
        [DependsOn(AnswerIDs.DrabetroProductTypeObject)]
        [Affects(AnswerIDs.SalesPercentAtOutset)]
        public void CalculateSalesPercentAtOutset()
        {
            var sales = this.SalesPercentAtOutset.GetValue();
            // A null product type makes all three flags true, so only the numeric range check can
            // then change the value.
            var salesBit = this.DrabetroProductTypeObject.GetValue() == null || this.DrabetroProductTypeObject.GetValue().ptSale;
            var rentedBit = this.DrabetroProductTypeObject.GetValue() == null || this.DrabetroProductTypeObject.GetValue().ptRented;
            var soBit = this.DrabetroProductTypeObject.GetValue() == null || this.DrabetroProductTypeObject.GetValue().ptSharedOwnership;

            // The value is forced to 0 when it is negative or when the product is neither for sale
            // nor shared ownership. For example, a rented-only product with 0.5 stored becomes 0.
            if (sales < 0 || (!salesBit && !soBit))
            {
                this.SalesPercentAtOutset.SetValue(decimal.Zero);
            }
            else if (sales > 1 || (!rentedBit && !soBit))
            {
                this.SalesPercentAtOutset.SetValue(decimal.One);
            }
        }

        #endregion

        #region CalculatePercentageOfInitialSalesThatAreHome/NotHomeOwners_1

        /// <summary>
        /// Splits market value into the sold share at outset. For example, 0.4 × 200,000 gives
        /// 80,000, and a null market value counts as 0. Commercial units always get 0.
        /// </summary>
        [DependsOn(AnswerIDs.SalesPercentAtOutset)]
        [DependsOn(AnswerIDs.MarketValue)]
        [DependsOn(AnswerIDs.Commercial)]
        [Affects(AnswerIDs.ResidentialSoldEquity)]
        public void CalculateResidentialSoldEquity()
        {
            this.ResidentialSoldEquity.SetValue(this.Commercial.GetValue() ? decimal.Zero : (this.SalesPercentAtOutset.GetValue() * (this.MarketValue.GetValue()).GetValueOrDefault()));
        }

        /// <summary>
        /// Gives the complement of the sold share: with 0.4 and 200,000 this stores 120,000, so
        /// sold and unsold together equal the market value for residential units.
        /// </summary>
        [DependsOn(AnswerIDs.SalesPercentAtOutset)]
        [DependsOn(AnswerIDs.MarketValue)]
        [DependsOn(AnswerIDs.Commercial)]
        [Affects(AnswerIDs.ResidentialUnsoldEquity)]
        public void CalculateResidentialUnsoldEquity()
        {
            this.ResidentialUnsoldEquity.SetValue(this.Commercial.GetValue() ? decimal.Zero : ((decimal.One - this.SalesPercentAtOutset.GetValue()) * (this.MarketValue.GetValue()).GetValueOrDefault()));
        }

        #endregion

        #region CalculateInitialCommercialSales_2

        /// <summary>
        /// Copies InitialSales for commercial units and stores 0 otherwise, so
        /// CalculateInitialSales must run first.
        /// </summary>
        [DependsOn(AnswerIDs.SalesPercentAtOutset)]
        [DependsOn(AnswerIDs.MarketValue)]
        [DependsOn(AnswerIDs.Commercial)]
        [DependsOn(AnswerIDs.InitialSales)]
        [Affects(AnswerIDs.InitialCommercialSales)]
        public void CalculateInitialCommercialSales()
        {
            this.InitialCommercialSales.SetValue(this.Commercial.GetValue() ? this.InitialSales.GetValue() : decimal.Zero);
        }

        #endregion

        #region CalculateInitialSales_0

        /// <summary>
        /// A deferral of any non-zero years zeroes InitialSales. In that case
        /// GetInitialSalesAtYearX prices the sale through GetSales for the first sale year instead.
        /// </summary>
        [DependsOn(AnswerIDs.SalesPercentAtOutset)]
        [DependsOn(AnswerIDs.DeferInitialSaleYears)]
        [DependsOn(AnswerIDs.MarketValue)]
        [Affects(AnswerIDs.InitialSales)]
        internal void CalculateInitialSales()
        {
            if (this.DeferInitialSaleYears.GetValue() == 0)
            {
                this.InitialSales.SetValue(this.SalesPercentAtOutset.GetValue() * (this.MarketValue.GetValue()).GetValueOrDefault());
            }
            else
            {
                this.InitialSales.SetValue(decimal.Zero);
            }
        }

        #endregion

        #region CalculateInitialSalesAtYear1_3

        [DependsOn(AnswerIDs.SalesPerMonth)]
        [DependsOn(AnswerIDs.Month1Sales)]
        [DependsOn(AnswerIDs.InitialSales)]
        [DependsOn(AnswerIDs.DeferInitialSaleYears)]
        [DependsOn(AnswerIDs.SafeUnits)]
        [DependsOn(AnswerIDs.HandoverDate)]
        [DependsOn(AnswerIDs.DiscountPeriod)]
        [DependsOn(AnswerIDs.ReinvestmentInflationRate)]
        [DependsOn(AnswerIDs.OccupancyOffset)]
        [DependsOn(AnswerIDs.InitialSalesYearTolerance)]
        [DependsOn(AnswerIDs.SalesPercentAtOutset)]
        [DependsOn(AnswerIDs.StaircasingSellAtEndOfYear)]
        [DependsOn(AnswerIDs.YearOfFirstSale)]
        internal void CalculateInitialSalesAtYear1()
        {
            // Year 1 is the twelve months starting at the handover date.
            this.InitialSalesAtYear1.SetValue(this.GetInitialSalesAtYearX(1));
        }

        /// <summary>
        /// Returns the sum of scheduled initial-sale receipts dated in [handover + (year - 1)
        /// years, handover + year years). The schedule is built from scratch on every call.
        /// </summary>
        public decimal GetInitialSalesAtYearX( int year)

        {
            var handoverDate = this.HandoverDate.GetValue();

            var salesPerMonth = this.SalesPerMonth.GetValue();

            var unitTotal = this.SafeUnits;

            var numberOfYearsToDefer = this.DeferInitialSaleYears.GetValue();

            var occupancyOffset = this.OccupancyOffset.GetValue();

            /// Set OccupancyOffset to zero if beyond Helper.MAX_LTCF_YEARS
            if (occupancyOffset > 12 * Helper.MAX_LTCF_YEARS)
            {
                occupancyOffset = 0;
            }

            var initialSales = this.InitialSales.GetValue();

            var yearOfFirstSale = this.YearOfFirstSale;

            int maxDiscountYear = Math.Min(this.DiscountPeriod.GetValue(), Helper.MAX_LTCF_YEARS - 1);

            var inflateSetAside = this.Appraisal.InflateSetAside.GetValue();

            var percentOfLoanToSetAside = this.PercentOfLoanToSetAside.GetValue();

            var salesPercentAtOutset = this.SalesPercentAtOutset.GetValue();

            var totalSubsidy = this.TotalSubsidy.GetValue();

            var marketValue = this.MarketValue.GetValue();

            var timedSalesValueList = new SortedListOfTimedDecimals();

            // With a monthly sales rate, units are released cumulatively as floor(rate × month)
            // capped at the unit total. For example, rate 2.5 with 10 units gives 2, 3, 2 and 3
            // units in months 1 to 4. A rate below 1 produces zero-unit months that still add a
            // zero entry.
            if (salesPerMonth > 0)
            {
                int completedUnitsToDate = 0;
                int monthsSinceHandover = 1;

                // While not all units delivered.
                while (completedUnitsToDate < unitTotal)
                {
                    int incrementalSaleVolume = (int)Math.Min(unitTotal, Math.Floor(salesPerMonth * monthsSinceHandover)) - completedUnitsToDate;
                    completedUnitsToDate += incrementalSaleVolume;

                    // InitialSaleOffset is added here and subtracted again when the date is
                    // formed. It affects only the skip test below, not the month the entry is
                    // dated.
                    int monthTotalOffsetSinceMonth0 = ((numberOfYearsToDefer * 12) + occupancyOffset) + (monthsSinceHandover - 1) + this.Appraisal.InitialSaleOffset;
                    // The test is true only when the deferral, occupancy and month terms sum below
                    // zero. The units counted above stay in completedUnitsToDate, so no entry is
                    // ever recorded for them.
                    if (monthTotalOffsetSinceMonth0 < this.Appraisal.InitialSaleOffset)
                    {
                        monthsSinceHandover++;
                        continue;
                    }

                    // Each month's receipt is the total sale value scaled by that month's share of
                    // units. For example, 1,000,000 × 3 / 10 = 300,000. Deferred sales use
                    // GetSales for the first sale year because InitialSales is zero then.
                    decimal sales = (numberOfYearsToDefer > 0 ? this.GetSales(yearOfFirstSale, true) : initialSales) * (decimal)incrementalSaleVolume / (decimal)unitTotal;

                    timedSalesValueList.Add(handoverDate.AddMonths(monthTotalOffsetSinceMonth0 - this.Appraisal.InitialSaleOffset), sales);

                    monthsSinceHandover++;
                }
            }
            else if (numberOfYearsToDefer > 0 || occupancyOffset > 0)
            {
                // With no monthly rate, a deferral or occupancy offset produces one lump-sum
                // receipt, provided the combined month offset is positive.
                var monthTotalOffset = ((int)numberOfYearsToDefer * 12) + occupancyOffset + this.Appraisal.InitialSaleOffset;

                if (monthTotalOffset > 0)
                {
                    // The receipt is skipped when StaircasingSellAtEndOfYear is set to a non-zero
                    // year no later than the deferral years plus whole years of offset. For
                    // example, 2 years plus 18 months gives 3, so a setting of 3 skips it and 4
                    // keeps it.
                    if (!StaircasingSellAtEndOfYear.GetValue().HasValue || StaircasingSellAtEndOfYear.GetValue() == 0 || StaircasingSellAtEndOfYear.GetValue() > (numberOfYearsToDefer + occupancyOffset / 12))
                    {
                        decimal sales = this.GetSales(yearOfFirstSale, true);
                        // The date is handover plus the deferral years plus the occupancy months.
                        // InitialSaleOffset is not applied in this branch.
                        timedSalesValueList.Add(handoverDate.AddYears((int)numberOfYearsToDefer).AddMonths(occupancyOffset), sales);
                    }
                }
            }
            else
            {
                /// inflate sales to Initial Sale Date
                var index = this.Commercial.GetValue() ? InflatableItems.CommercialMarketSalesValues : InflatableItems.ResidentialMarketSalesValues;
                // With no rate, deferral or offset, Month1Sales is passed through Inflate with the
                // commercial or residential sales index and an argument of 1.
                decimal sales = this.Inflate(this.Month1Sales.GetValue(), index, 1);

                // This branch dates the single receipt at handover plus InitialSaleOffset months.
                timedSalesValueList.Add(handoverDate.AddMonths(this.Appraisal.InitialSaleOffset), sales);
            }

            DateTime start = handoverDate.AddYears(year - 1);
            DateTime end = start.AddYears(1);
            decimal? sum = new decimal?(default(decimal));
            foreach (KeyValuePair<DateTime, decimal> pair in timedSalesValueList)
            {
                // The window includes its start and excludes its end, so a receipt dated exactly
                // one year after handover counts in year 2, not year 1.
                if ((pair.Key.Ticks < end.Ticks) && (pair.Key.Ticks >= start.Ticks))
                {
                    sum += pair.Value;
                }
            }
            // The sum starts at zero and only adds non-null decimals, so the null fallback does
            // not change the result.
            return (sum??0);
        }

        #endregion

        #region UnitAcq

        [DependsOn(AnswerIDs.UnitAcqCostBaseYear)]
        [Affects(AnswerIDs.UnitAcqCostBaseYearEnd)]
        public void CalculateUnitAcqCostBaseYearEnd()
        {
            // A null or empty base year clears the year end instead of converting it.
            if (String.IsNullOrEmpty(this.UnitAcqCostBaseYear.GetValue()))
            {
                this.UnitAcqCostBaseYearEnd.SetValue(null);
                return;
            }

            // The funding year end derived from the base year text is converted to a nullable
            // short before storing.
            this.UnitAcqCostBaseYearEnd.SetValue((short?)Converter.Convert(Helper.GetFundingYearEnd(this.UnitAcqCostBaseYear.GetValue()), typeof(short?)));
        }

        [DependsOn(AnswerIDs.UnitAcqInput)]
        [DependsOn(AnswerIDs.UnitAcqInputType)]
        [DependsOn(AnswerIDs.UnitAcqVAT)]
        [Affects(AnswerIDs.UnitAcquisitionCost_Total)]
        public void CalculateUnitAcquisitionCost_Total()
        {
            // Stores the unit acquisition input converted by GetUnitCostExVat according to its
            // input type. The inflation and VAT steps below start from this value.
            this.UnitAcquisitionCost_Total.SetValue(this.GetUnitCostExVat(this.UnitAcqInput.GetValue(), this.UnitAcqInputType.GetValue()));
        }

        [DependsOn(AnswerIDs.UnitAcquisitionCost_Total)]
        [DependsOn(AnswerIDs.UnitAcqCostBaseYearEnd)]
        [DependsOn(AnswerIDs.UnitAcqInflationYears)]
        [DependsOn(AnswerIDs.UnitAcqInflationRate)]
        [Affects(AnswerIDs.UnitAcquisitionCost_Inflated)]
        public void CalculateUnitAcquisitionCost_Inflated()
        {
            decimal? unitAcquisitionCostTotal = this.UnitAcquisitionCost_Total.GetValue();
            // A null total propagates as a null inflated cost, which
            // CalculateUnitAcquisitionCost_GrossTotal then treats as "no unit cost".
            if (unitAcquisitionCostTotal != null)
            {
                // The amount and rate go to the library as doubles and the result comes back as
                // decimal, so the inflated value carries double precision only.
                decimal unitAcqCostInflated = (decimal)LandscapeHelper.Inflation.Inflate(
                    (double)unitAcquisitionCostTotal.Value, (double)this.UnitAcqInflationRate.GetValue(), (int)this.UnitAcqInflationYears);
                this.UnitAcquisitionCost_Inflated.SetValue(unitAcqCostInflated);
            }
            else
            {
                this.UnitAcquisitionCost_Inflated.SetValue(null);
            }
        }

        [DependsOn(AnswerIDs.UnitAcquisitionCost_Inflated)]
        [DependsOn(AnswerIDs.UnitAcqVAT)]
        [Affects(AnswerIDs.UnitAcquisitionCost_VatAmount)]
        public void CalculateUnitAcquisitionCost_VatAmount()
        {
            // Nullable arithmetic makes the VAT amount null whenever the inflated cost or the VAT
            // rate is null.
            this.UnitAcquisitionCost_VatAmount.SetValue(
                this.UnitAcquisitionCost_Inflated.GetValue() * this.UnitAcqVAT.GetValue());
        }

        [DependsOn(AnswerIDs.AcqCostsOverride)]
        [DependsOn(AnswerIDs.UnitAcquisitionCost_Inflated)]
        [DependsOn(AnswerIDs.UnitAcqVAT)]
        [Affects(AnswerIDs.UnitAcquisitionCost_GrossTotal)]
        public void CalculateUnitAcquisitionCost_GrossTotal()
        {
            // An appraisal-level acquisition override nulls the unit gross total.
            // TotalAcquisitionCost then takes only the allocated cost.
            if (this.Appraisal.AcqCostsOverride.GetValue().HasValue)
            {
                this.UnitAcquisitionCost_GrossTotal.SetValue(null);
                return;
            }
            var unitAcquisitionCostInflated = this.UnitAcquisitionCost_Inflated.GetValue();
            
            var delta = this.UnitAcqCostsDelta.GetValue();
            if (unitAcquisitionCostInflated != null)
            {
                // The gross is the inflated cost plus VAT, rounded to a whole number, plus the
                // delta. For example, 100,000.40 × 1.2 = 120,000.48 rounds to 120,000, and a delta
                // of 500 gives 120,500.
                this.UnitAcquisitionCost_GrossTotal.SetValue(delta + Math.Round(unitAcquisitionCostInflated.Value * (decimal.One + this.UnitAcqVAT.GetValue())));
            }
            else
            {
                // Without an inflated cost, a non-zero delta still stands on its own. A zero delta
                // leaves the gross total null.
                this.UnitAcquisitionCost_GrossTotal.SetValue(delta != 0 ? new decimal?(delta) : null);
            }
        }

        [DependsOn(AnswerIDs.AllocatedAcquisitionCost)]
        [DependsOn(AnswerIDs.UnitAcquisitionCost_GrossTotal)]
        [Affects(AnswerIDs.TotalAcquisitionCost)]
        public void CalculateTotalAcquisitionCost()
        {
            // Null parts count as 0, and the sum is rounded to 2 decimal places.
            this.TotalAcquisitionCost.SetValue(Math.Round(this.AllocatedAcquisitionCost.GetValue().GetValueOrDefault() + this.UnitAcquisitionCost_GrossTotal.GetValue().GetValueOrDefault(), 2));
        }

        [DependsOn(AnswerIDs.TotalAcquisitionCost)]
        [DependsOn(AnswerIDs.Persons)]
        [Affects(AnswerIDs.TotalAcquisitionCostPerPerson)]
        public void CalculateTotalAcquisitionCostPerPerson()
        {
            // The quotient is stored as Converter.Divide returns it, without defaulting a null to
            // 0 as the subsidy ratios do.
            this.TotalAcquisitionCostPerPerson.SetValue(Converter.Divide(this.TotalAcquisitionCost.GetValue(), this.Persons.GetValue()));
        }

        #endregion

        #region UnitWks


        [DependsOn(AnswerIDs.UnitWksCostBaseYear)]
        [Affects(AnswerIDs.UnitWksCostBaseYearEnd)]
        public void CalculateUnitWksCostBaseYearEnd()
        {
            // The answer object is cast to string here instead of read with GetValue, but the same
            // null or empty rule clears the year end.
            if (String.IsNullOrEmpty((string)UnitWksCostBaseYear))
            {
                this.UnitWksCostBaseYearEnd.SetValue(null);
                return;
            }

            this.UnitWksCostBaseYearEnd.SetValue((short?)Converter.Convert(Helper.GetFundingYearEnd((string)UnitWksCostBaseYear), typeof(short?)));
        }

        [DependsOn(AnswerIDs.UnitWksInput)]
        [DependsOn(AnswerIDs.UnitWksInputType)]
        [Affects(AnswerIDs.UnitWorksCost_Total)]
        public void CalculateUnitWorksCost_Total()
        {

            // Mirrors the acquisition block, converting the works input by its input type into an
            // ex-VAT total.
            this.UnitWorksCost_Total.SetValue(this.GetUnitCostExVat(this.UnitWksInput.GetValue(), this.UnitWksInputType.GetValue()));
        }

        [DependsOn(AnswerIDs.UnitWorksCost_Total)]
        [DependsOn(AnswerIDs.UnitWksCostBaseYearEnd)]
        [DependsOn(AnswerIDs.UnitWorksInflationYears)]
        [DependsOn(AnswerIDs.UnitWorksInflationRate)]
        [Affects(AnswerIDs.UnitWorksCost_Inflated)]
        public void CalculateUnitWorksCost_Inflated()
        {
            decimal? UnitWorksCostTotal = this.UnitWorksCost_Total.GetValue();
            if (UnitWorksCostTotal != null)
            {
                // The local is named for fees but holds the inflated works cost, converted through
                // double as in the acquisition block.
                decimal UnitFeesCost_Inflated = (decimal)LandscapeHelper.Inflation.Inflate(
                    (double)UnitWorksCostTotal.Value, (double)this.UnitWorksInflationRate.GetValue(), (int)this.UnitWorksInflationYears);
                this.UnitWorksCost_Inflated.SetValue(UnitFeesCost_Inflated);
            }
            else
            {
                this.UnitWorksCost_Inflated.SetValue(null);
            }
        }

        [DependsOn(AnswerIDs.UnitWorksCost_Inflated)]
        [DependsOn(AnswerIDs.UnitWksVAT)]
        [Affects(AnswerIDs.UnitWorksCost_VatAmount)]
        public void CalculateUnitWorksCost_VatAmount()
        {
            // A null inflated works cost or VAT rate makes the VAT amount null.
            this.UnitWorksCost_VatAmount.SetValue(
                this.UnitWorksCost_Inflated.GetValue() * this.UnitWksVAT.GetValue());
        }

        [DependsOn(AnswerIDs.WorksCostsOverride)]
        [DependsOn(AnswerIDs.UnitWorksCost_Inflated)]
        [DependsOn(AnswerIDs.UnitWksVAT)]
        [Affects(AnswerIDs.UnitWorksCost_GrossTotal)]
        public void CalculateUnitWorksCost_GrossTotal()
        {
            // A works override at appraisal level nulls the unit gross total, leaving
            // TotalWorksCost as the allocated works cost alone.
            if (this.Appraisal.WorksCostsOverride.GetValue().HasValue)
            {
                this.UnitWorksCost_GrossTotal.SetValue(null);
                return;
            }
            var unitWorksCostInflated = this.UnitWorksCost_Inflated.GetValue();

            var delta = this.UnitWorksCostsDelta.GetValue();
            if (unitWorksCostInflated != null)
            {
                // Rounding and delta handling match the acquisition gross total: inflated cost ×
                // (1 + VAT) is rounded to a whole number and then the delta is added.
                this.UnitWorksCost_GrossTotal.SetValue(delta + Math.Round(unitWorksCostInflated.Value * (decimal.One + this.UnitWksVAT.GetValue())));
            }
            else
            {
                this.UnitWorksCost_GrossTotal.SetValue(delta != 0 ? new decimal?(delta) : null);
            }
        }

        [DependsOn(AnswerIDs.AllocatedWorksCost)]
        [DependsOn(AnswerIDs.UnitWorksCost_GrossTotal)]
        [Affects(AnswerIDs.TotalWorksCost)]
        public void CalculateTotalWorksCost()
        {
            // Nulls count as 0, but this total is stored without the 2-decimal rounding applied to
            // TotalAcquisitionCost.
            this.TotalWorksCost.SetValue(this.AllocatedWorksCost.GetValue().GetValueOrDefault() +this.UnitWorksCost_GrossTotal.GetValue().GetValueOrDefault());
        }

        [DependsOn(AnswerIDs.TotalWorksCost)]
        [DependsOn(AnswerIDs.NetFloorAreaM2)]
        [Affects(AnswerIDs.WorksCostPerNetFloorArea)]
        public void CalculateWorksCostPerNetFloorArea()
        {
            // A null quotient from Converter.Divide is stored as null here.
            this.WorksCostPerNetFloorArea.SetValue(Converter.Divide(this.TotalWorksCost.GetValue(), this.NetFloorAreaM2.GetValue()));
        }

        [DependsOn(AnswerIDs.TotalWorksCost)]
        [DependsOn(AnswerIDs.GrossArea)]
        [Affects(AnswerIDs.WorksCostPerGrossFloorArea)]
        public void CalculateWorksCostPerGrossFloorArea()
        {
            // Unlike the net-area ratio, a null quotient against gross area is stored as 0.
            this.WorksCostPerGrossFloorArea.SetValue((decimal?)(Converter.Divide(this.TotalWorksCost.GetValue(), (decimal?)this.GrossArea.GetValue()) ?? 0));
        }

        #endregion

        #region UnitFees

        [DependsOn(AnswerIDs.UnitFeesCostBaseYear)]
        [Affects(AnswerIDs.UnitFeesCostBaseYearEnd)]
        public void CalculateUnitFeesCostBaseYearEnd()
        {
            // A null or empty fees base year clears the year end.
            if (String.IsNullOrEmpty(this.UnitFeesCostBaseYear.GetValue()))
            {
                this.UnitFeesCostBaseYearEnd.SetValue(null);
                return;
            }

            this.UnitFeesCostBaseYearEnd.SetValue(
                (short?)Converter.Convert(Helper.GetFundingYearEnd(this.UnitFeesCostBaseYear.GetValue()), typeof(short?)));
        }

        [DependsOn(AnswerIDs.UnitFeesInput)]
        [DependsOn(AnswerIDs.UnitFeesInputType)]
        [Affects(AnswerIDs.UnitFeesCost_Total)]
        public void CalculateUnitFeesCost_Total()
        {
            // The fee input and type are obtained by explicit casts of the answer objects rather
            // than GetValue, then passed to GetUnitCostExVat.
            this.UnitFeesCost_Total.SetValue(this.GetUnitCostExVat((decimal?)this.UnitFeesInput, (string)this.UnitFeesInputType));
        }

        [DependsOn(AnswerIDs.UnitFeesCost_Total)]
        [DependsOn(AnswerIDs.UnitFeesCostBaseYearEnd)]
        [DependsOn(AnswerIDs.UnitFeesInflationYears)]
        [DependsOn(AnswerIDs.UnitFeesInflationRate)]
        [Affects(AnswerIDs.UnitFeesCost_Inflated)]
        public void CalculateUnitFeesCost_Inflated()
        {
            decimal? UnitFeesCostTotal = this.UnitFeesCost_Total.GetValue();
            if (UnitFeesCostTotal != null)
            {
                // A null fees total skips inflation and stores null. Otherwise the result goes
                // through double as in the other cost blocks.
                decimal UnitFeesCost_Inflated = (decimal)LandscapeHelper.Inflation.Inflate(
                    (double)UnitFeesCostTotal.Value, (double)this.UnitFeesInflationRate.GetValue(), (int)this.UnitFeesInflationYears);
                this.UnitFeesCost_Inflated.SetValue(UnitFeesCost_Inflated);
            }
            else
            {
                this.UnitFeesCost_Inflated.SetValue(null);
            }
        }

        [DependsOn(AnswerIDs.UnitFeesCost_Inflated)]
        [DependsOn(AnswerIDs.UnitFeesVAT)]
        [Affects(AnswerIDs.UnitFeesCost_VatAmount)]
        public void CalculateUnitFeesCost_VatAmount()
        {
            // The fees VAT amount is null when the inflated fees cost or the fees VAT rate is
            // null.
            this.UnitFeesCost_VatAmount.SetValue(
                this.UnitFeesCost_Inflated.GetValue() * this.UnitFeesVAT.GetValue());
        }



        #endregion

    }
}
