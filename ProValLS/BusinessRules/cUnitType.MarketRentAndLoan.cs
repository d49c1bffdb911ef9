namespace ProValLS.BusinessRules
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Interfaces;
    using ProValCashflow;
    using DRABETRO.BL.Core;
    #region cUnitType

    /// <summary>
    /// Unit type sheet.which contains the functions and properties related to the unitType. 
    /// Contain answers, calculations, lists that correspond to a specific type of unit, ie. social or affordable. 
    /// Each Local Authority Scheme can have multiple unit types.
    /// This sheet is almost identical in functionality to cUnitType, with some exceptions. For ease of DEV maintenance put as much of the overlapping functionality into cPreviewUnitType if/when
    /// that functionality is not Block specific, and will also apply to Prototype.
    /// </summary>
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, System.IComparable, System.IComparable<cUnitType>, IHandoverOffset
    {
        #region calcs

        /// <summary>
        /// Calculates point rent.
        /// </summary>
        [DependsOn(6822)]
        [DependsOn(6820)]
        [DependsOn(6014)]
        [ExternalDependency(ExternalDependency.Sources.Blocks, DataLinkEnum.Questions.Block_Area_Allowance_Policy)]
        [ExternalDependency(ExternalDependency.Sources.Blocks, DataLinkEnum.Questions.TCI_Rent_Inflation)]
        [ExternalDependency(ExternalDependency.Sources.Blocks, DataLinkEnum.Questions.Net_Rent_Inflation)]
        [ExternalDependency(ExternalDependency.Sources.Sysparams, DataLinkEnum.Questions.Scheme_total_TCI_points_limit_per_week)]
        public void CalculatePointRent()
        {
            // NB: During calculation the year of the HandoverDate should always be known.
            // Therefore we do not need to check whether a default HandoverDate is applied
            int year = GetFundingYear(HandoverDate.GetValue());

            // Rent multipliers are scaled from the configured TCI weeks to the appraisal's weeks,
            // for example 52 / 48 = 1.0833. A null division falls back to 1, which means no
            // scaling.
            decimal multiplier = Converter.Divide(cAppraisalSharedProperies.Configuration.TCIRentWeeksPerYear, Appraisal.WeeksPerYear.GetValue()) ?? decimal.One;
            // Only a multiplier whose year end equals the handover funding year is used directly.
            var trm = cProValBase.AllTCIRentMultipliers.Values.FirstOrDefault(trm => trm.trmYearEnd == year);
            if (trm != null)
            {
                InternalPointRent.SetValue(multiplier * Converter.AsDecimal(trm.trmInternalRentMultiplier) * TotalInternalPoints.GetValue());
                OfficialPointRent.SetValue(multiplier * Converter.AsDecimal(trm.trmOfficialRentMultiplier) * TotalOfficialPoints.GetValue());
            }
            else
            {
                // With no exact year, the latest year end is taken and inflated forward.
                trm = cProValBase.AllTCIRentMultipliers.Values.OrderByDescending(trm => trm.trmYearEnd).FirstOrDefault();
                // An empty multiplier table gives zero point rents.
                if (trm == null)
                {
                    InternalPointRent.SetValue(decimal.Zero);
                    OfficialPointRent.SetValue(decimal.Zero);
                }
                else
                {
                    // The HandOverDate should not go beyond the TCIRentMultipliers.
                    // Otherwise this is likely an erroneous setup.
                    int yearOffset = Math.Max(0, year - trm.trmYearEnd);
                    // The offset is 0 when the funding year is at or before the latest year end.
                    // For example, funding year 2030 against a latest year end of 2027 gives 3
                    // years of inflation. The byte cast expects an offset within 0..255.
                    InternalPointRent.SetValue(TotalInternalPoints.GetValue() * LandscapeHelper.Inflation.Inflate(multiplier * Converter.AsDecimal(trm.trmInternalRentMultiplier), cAppraisalSharedProperies.Configuration.InternalAnnualTCIRentMultiplierIncrease, (byte)yearOffset));
                    OfficialPointRent.SetValue(TotalOfficialPoints.GetValue() * LandscapeHelper.Inflation.Inflate(multiplier * Converter.AsDecimal(trm.trmOfficialRentMultiplier), cAppraisalSharedProperies.Configuration.OfficialAnnualTCIRentMultiplierIncrease, (byte)yearOffset));

                }
            }
        }

        /// <summary>
        /// Calculates rent above LHA
        /// ** UK Proval version only
        /// </summary>
        [DependsOn(6056)] // Year1GrossRent5218
        [DependsOn(6100)] // LocalHousingAllowance
        [DependsOn(6124, 6384)] // ResRentPerWeek
        [DependsOn(6125)] // ServiceCharges
        [Affects(5035)] // RentAboveLHA
        [Affects(5036)] // RentPercentAboveLHA
        public void CalculateRentAboveLHA()
        {
            // The pattern binds the year 1 gross rent only to test it. Both it and LHA must be
            // positive, or both outputs are cleared.
            if (Year1GrossRent5218.GetValue() is { }newRentAboveLHA && newRentAboveLHA > 0 && LocalHousingAllowance.GetValue() > decimal.Zero)
            {
                // Year 1 must have a weekly rent. In a release build a null here makes .Value
                // throw.
                Debug.Assert(ResRentPerWeek.GetValueForYear(1) != null);
                decimal? weeklyRent = ResRentPerWeek.GetValueForYear(1).Value.GetValue();
                // Service charges are added only when the rent does not already contain them, so
                // they are never counted twice.
                if (!ServiceChargesAlreadyIncludedInRent)
                {
                    weeklyRent += ServiceCharges.GetValueForYear(1);
                }

                // For example, a weekly rent of 120 against an LHA of 100 gives 20 above, and a
                // percentage stored as the fraction 0.2.
                RentAboveLHA.SetValue(weeklyRent - LocalHousingAllowance.GetValue());
                RentPercentAboveLHA.SetValue(Converter.Divide(RentAboveLHA.GetValue(), LocalHousingAllowance.GetValue()));
            }
            else
            {
                RentAboveLHA.SetValue(null);
                RentPercentAboveLHA.SetValue(null);
            }
        }

        /// <summary>
        /// Calculates market rent.
        /// </summary>
        [DependsOn(5029)] // MarketRentYield
        [Affects(5028)] // MarketRent
        public void CalculateMarketRent()
        {
            // Null values pass this check because null == 0 is false. When the yield is zero or
            // the value is zero, MarketRent is left as it is rather than zeroed.
            if (MarketRentYield.GetValue() == decimal.Zero || MarketValue.GetValue() == decimal.Zero)
            {
                return;
            }

            {
                // The yield is already known to be non-zero here, so the else branch is reached
                // only for a null or negative MarketValue.
                if (!(MarketRentYield.GetValue() == decimal.Zero)
                    &&
                    MarketValue.GetValue() != null
                    &&
                    MarketValue.GetValue() > decimal.Zero)
                {
                    // Rent per week is value times yield over weeks, to 2 places. For example,
                    // 200,000 * 0.05 / 52 = 192.31. A null division keeps the current rent.
                    decimal? rent = Converter.DivideWithPrecision(MarketValue.GetValue() * MarketRentYield.GetValue(),
                        Appraisal.WeeksPerYear.GetValue(), 2)??MarketRent.GetValue();
                    // The 0.02 tolerance stops rounding noise from rewriting the rent and flipping
                    // MarketRentYieldMethod.
                    if (!MarketRent.GetValue().isEquivalentTo(rent,0.02M))
                    {
                        MarketRentYieldMethod.SetValue(YIELD_METHOD_MRENT);
                        MarketRent.SetValue(rent);
                    }
                }
                else
                {
                    MarketRent.SetValue(0);
                }
            }
        }

        /// <summary>
        /// Calculates the Inflated market rent.
        /// </summary>
        [DependsOn(5028)] //// MarketRent
        [DependsOn(5031)] //// MarketRentValuationDate
        [DependsOn(6014)] // HandoverDate
        [Affects(5032)] // InflatedMarketRent
        public void CalculateInflatedMarketRent()
        {
            // A null rent is not caught here because null <= 0 is false. It falls through and is
            // treated as 0 further down.
            if (MarketRent.GetValue() <= decimal.Zero)
            {
                InflatedMarketRent.SetValue(decimal.Zero);
                return;
            }

            if (MarketRentValuationDate.GetValue() == null)
            {
                // The market rent should be explicitly re-calculated by the user when
                // MarketRentValuationDate is cleared, so we should keep the stored value.
                InflatedMarketRent.SetValue(MarketRent.GetValue()??0);
                return;
            }

            decimal rate = decimal.Zero;
            decimal otherRate = decimal.Zero;
            if (Appraisal.AllowProductTypeRates)
            {
                bool found = false;
                // The first product type that matches wins and stops the loop. An "Other" rate
                // counts only if it appears before the match, and among several the last one seen
                // is kept.
                foreach (global::ProductTypeInflation inflation in Appraisal.ProductTypeInflations)
                {
                    if (inflation.ProductTypeName.GetValue().isEquivalentTo(DrabetroProductType.GetValue()))
                    {
                        rate = inflation.Rates.GetToYearForYear(1).EffectiveRate.GetValue();
                        found = true;
                        break;
                    }
                    else
                    {
                        // If we've previously found a rate of type "other" then remember it
                        if (Converter.IsEquivalentTo(inflation.ProductTypeName.GetValue(), "Other", StringComparison.InvariantCultureIgnoreCase))
                        {
                            otherRate = inflation.Rates.GetToYearForYear(1).EffectiveRate.GetValue();
                        }
                    }
                }

                // With no match and no "Other" entry, the rate stays zero and the rent is not
                // inflated.
                if (!found)
                {
                    // If the PTM product type didn't match any active product types then
                    // use the estimated other rate
                    rate = otherRate;
                }
            }
            else
            {
                rate = Appraisal.GetInflatable(InflatableItems.ResidentialRent).GetEffectiveInflationRate(1);
            }

            // The annual rate becomes a per-month rate so that growth can be compounded over whole
            // months below.
            decimal monthlyRate = Money.MonthlyCompoundRate(rate);

            if (HandoverDate.GetValue() != default(DateTime))
            {
                // If the valuation date is after handover, the month count is negative and the
                // power below shrinks the rent.
                int totalMonthsBetween = Injection.MonthsDifference(MarketRentValuationDate.GetValue()??HandoverDate.GetValue(), HandoverDate.GetValue());
                // Growth is compounded monthly through double. For example, 200 at 0.005 a month
                // for 12 months gives 200 * 1.0617 = 212.34.
                decimal newMarketRent = (MarketRent.GetValue()??0) * (decimal)Math.Pow(1 + (double)monthlyRate, totalMonthsBetween);
                InflatedMarketRent.SetValue(newMarketRent);
            }
            else
            {
                InflatedMarketRent.SetValue(decimal.Zero);
            }
        }

        /// <summary>
        /// Calculates the market rent yield from entered MarketRent.
        /// </summary>
        [DependsOn(5028)] //// MarketRent
        [Affects(5029)]//// MarketRentYield
        public void CalculateMarketRentYield()
        {
            if (MarketRent.GetValue() != decimal.Zero
                &&
                MarketValue.GetValue() != null
                &&
                MarketValue.GetValue() > decimal.Zero)
            {
                decimal weeks = Appraisal.WeeksPerYear.GetValue();
                // Yield is weeks times weekly rent over value, to 6 places. For example, 52 *
                // 192.31 / 200,000 = 0.050001. A null division keeps the current yield.
                decimal marketRentYield = Converter.DivideWithPrecision(weeks * MarketRent.GetValue(), MarketValue.GetValue(), 6)??MarketRentYield.GetValue();
                // MarketRentYieldMethod is switched only when the yield really changes, so an
                // unchanged recalculation leaves the recorded method alone.
                if (!MarketRentYield.GetValue().IsEquivalentTo(marketRentYield))
                {
                    MarketRentYieldMethod.SetValue(YIELD_METHOD_YIELD);
                    MarketRentYield.SetValue(marketRentYield);
                }
            }
            else
            {
                // A zero rent or a missing or non-positive value zeroes the yield.
                MarketRentYield.SetValue(decimal.Zero);
            }
        }

        /// <summary>
        /// Calculate MarketRentOrYield sets either the Market rent o r yield value depending on which is the most appropriate.
        /// </summary>
        [Affects(5028)] // MarketRent
        [Affects(5029)] // MarketRentYield
        [DependsOn(6049)] // MarketRentYieldMethod
        public void CalculateMarketRentOrYield()
        {
            // An empty or null method counts as yield-driven, so a new unit derives its yield from
            // the rent.
            bool doCalcMarketRentYieldMethodYield = (string.IsNullOrEmpty(MarketRentYieldMethod.GetValue()) || MarketRentYieldMethod.GetValue() == YIELD_METHOD_YIELD);
            bool doCalcMarketRentYieldMethodMarketRent = (MarketRentYieldMethod.GetValue() == YIELD_METHOD_MRENT);

            // With a valuation date the rent is kept as entered so that
            // CalculateInflatedMarketRent can grow it. It is not rebuilt from the yield.
            if (MarketRentValuationDate.GetValue() != null)
            {
                doCalcMarketRentYieldMethodMarketRent = false;
            }

            // The zero checks run after the valuation-date check, so a zero rent still forces the
            // rent branch even when a valuation date is set.
            if (MarketRentYield.GetValue() == decimal.Zero)
            {
                doCalcMarketRentYieldMethodYield = true;
            }

            if (MarketRent.GetValue() == decimal.Zero)
            {
                doCalcMarketRentYieldMethodMarketRent = true;
            }

            {
                // Yield runs before rent. If the rent is zero and the yield branch is on, the
                // yield is set to zero, and CalculateMarketRent then returns at its first check
                // without change.
                if (doCalcMarketRentYieldMethodYield)
                {
                    CalculateMarketRentYield();
                }

                if (doCalcMarketRentYieldMethodMarketRent)
                {
                    CalculateMarketRent();
                }
            }
        }
        /// <summary>
        /// Represents CalculateRentReviewPeriod
        /// * Rent review period at least 1 month.
        /// * User input validated by ConstrainRentReviewPeriod()
        /// </summary>
        [DependsOn(6094)]
        [Affects(6094)]
        public void CalculateRentReviewPeriod()
        {
            // must be at least one month
            if (RentReviewPeriod.GetValue() < 1)
            {
                // This method both depends on and affects this value. Writing 1 makes the check
                // pass on the next run, so the chain does not loop.
                RentReviewPeriod.SetValue(1);
            }
        }

        /// <summary>
        /// Calculates the allowances clear timestamp.
        /// </summary>
        [DependsOn(6124, 6383)]
        [DependsOn(6124, 6384)]
        [DependsOn(6124)]
        [DependsOn(6011, 6383)]
        [DependsOn(6011, 6384)]
        [DependsOn(6011)]
        [DependsOn(6048, 6383)]
        [DependsOn(6048, 6384)]
        [DependsOn(6048)]
        [DependsOn(5986, 6383)]
        [DependsOn(5986, 6384)]
        [DependsOn(5986)]
        [DependsOn(5982, 6383)]
        [DependsOn(5982, 6384)]
        [DependsOn(5982)]
        [DependsOn(5981, 6383)]
        [DependsOn(5981, 6384)]
        [DependsOn(5981)]
        [DependsOn(5980, 6383)]
        [DependsOn(5980, 6384)]
        [DependsOn(5980)]
        [DependsOn(5985, 6383)]
        [DependsOn(5985, 6384)]
        [DependsOn(5985)]
        [DependsOn(5984, 6383)]
        [DependsOn(5984, 6384)]
        [DependsOn(5984)]
        [DependsOn(5983, 6383)]
        [DependsOn(5983, 6384)]
        [DependsOn(5983)]
        [DependsOn(6044, 6383)]
        [DependsOn(6044, 6384)]
        [DependsOn(6044)]
        [DependsOn(6045)] // AdjustmentFactor2ForMHCLGValues
        [DependsOn(5920)] // GroundRent
        [DependsOn(5925)] // SheddedRent
        [DependsOn(5923)] // ContinuationRent
        [DependsOn(5927)] // MaintenanceOther
        [DependsOn(5929)] // WorkingCap
        [DependsOn(5931)] // CarrySize
        [DependsOn(6043)] // CarryPeriod
        [DependsOn(5281)] // POWSBiddingFees
        [DependsOn(6039)] // BidAmount
        [DependsOn(6041)] // BidRequired
        [DependsOn(6098, 6383)] // MajorRepairsCalculationMethodsTimestamp
        [DependsOn(6098, 6384)] // MajorRepairsCalculationMethodsTimestamp
        [DependsOn(6098)] // MajorRepairsCalculationMethodsTimestamp
        [DependsOn(6120)] // UnitMRACyclicalCost
        [DependsOn(6132)] // UnitContingencyCost
        [DependsOn(6133)] // UnitMRABudgetCost
        [DependsOn(6135)] // UnitEstimatedInitialRepairs
        [DependsOn(6272)] // UnitRepairsBeyondTaxablePeriodAllowance
        [DependsOn(6271)] // UnitRepairsBeyondTaxablePeriodAmount
        [DependsOn(6002)] // Year1ManagementCost5190
        [Affects(5228)] // AllowancesClearTimestamp
        public void CalculateAllowancesClearTimestamp()
        {
            // The list is cleared before the timestamp moves, so dependents rebuild the allowances
            // from empty.
            ClearAllowancesList();
            AllowancesClearTimestamp.SetValue(DateTime.UtcNow);
            AllowancesClearTimestamp.Value.TriggerUpdates();
        }

        /// <summary>
        /// Clear AllowancesTimestamp
        /// </summary>
        [DependsOn(6152)] // MajorRepairsCalculationMethod
        [DependsOn(6242)]
        public void CalculateAllowancesClearTimestamp2()
        {
            // A null method is read as empty. A case-insensitive "works" or "rent" anywhere in the
            // text triggers the rebuild.
            string mrCalcMethod = (MajorRepairsCalculationMethod.GetValue() ?? "").ToLower();
            if (mrCalcMethod.Contains("works") || mrCalcMethod.Contains("rent"))
            {
                // Updates are pushed without changing the timestamp value.
                AllowancesClearTimestamp.Value.TriggerUpdates();
            }
        }

        /// <summary>
        /// Calculates the allowances.
        /// </summary>
        [DependsOn(5228)]//// AllowancesClearTimestamp
        [Affects(5229)]//// AllowancesDoneTimestamp
        public void CalculateAllowances()
        {
            this.RecalculateAllowances(notify: true);
        }

        /// <summary>
        /// Totals the allowances for all years and updates the done timestamp when notifying or when the total changed.
        /// </summary>
        private void RecalculateAllowances(bool notify)
        {
            decimal totalAllowances = decimal.Zero;
            try
            {
                // The counter is a byte, so Helper.MAX_LTCF_YEARS must stay below 255 or year
                // wraps back to 0 and the loop never ends.
                for (byte year = 1; year <= Helper.MAX_LTCF_YEARS; year++)
                {
                    totalAllowances += this.GetTotalAllowancesForYear(year);
                }
            }
            catch (OverflowException e)
            {
                // On overflow the total keeps whatever was summed before the failing year, and
                // that partial figure is still compared and stored below.
                DRABETRO.BL.Core.HelperFuncs.Writeline(e);
            }

            // With notify set, which CalculateAllowances always passes, the done timestamp moves
            // even if the total is unchanged. Otherwise it moves only when the total differs.
            if (notify || !DRABETRO.BL.Core.HelperFuncs.isEquivalentTo(totalAllowances, this.totalAllowancesForAllYears))
            {
                this.totalAllowancesForAllYears = totalAllowances;
                this.AllowancesDoneTimestamp.SetValue(DateTime.UtcNow);
                this.AllowancesDoneTimestamp.Value.TriggerUpdates();
            }
        }

        /// <summary>
        /// Calculate LoanRates (Interest, PremiaFee, Total points)
        /// </summary>
        [DependsOn(6035, 6383)]//// DraftSolution
        [DependsOn(6035, 6384)]//// DraftSolution
        [DependsOn(6035)]//// DraftSolution
        [Affects(6036)]////LoanRatesTimestamp
        public void CalculateLoanRatesTimestamp()
        {
            this.LoanRatesTimestamp.SetValue(DateTime.UtcNow);
            this.LoanRatesTimestamp.Value.TriggerUpdates();
        }

        /// <summary>
        /// Calculates net rent list.
        /// </summary>
        [DependsOn(5357, 6383)]//// IsDraft
        [DependsOn(5357, 6384)]//// IsFinal
        [DependsOn(5357)]//// NetRentOverride
        [Affects(6066)]//// NetRentListTimestamp.
        public void CalculateNetRentListTimestamp()
        {
            this.NetRentListTimestamp.SetValue(DateTime.UtcNow);
            this.NetRentListTimestamp.Value.TriggerUpdates();
        }

        /// <summary>
        /// Calculates rent list.
        /// </summary>
        [DependsOn(5359, 6383)]//// IsDraft
        [DependsOn(5359, 6384)]//// IsFinal
        [DependsOn(5359)]//// RentOverride
        [Affects(6091)]//// RentListTimestamp
        public void CalculateRentListTimestamp()
        {
            this.RentListTimestamp.SetValue(DateTime.UtcNow);
            this.RentListTimestamp.Value.TriggerUpdates();
        }

        /// <summary>
        /// Calculates the affordable loan on npv.
        /// </summary>
        [DependsOn(6144)]//// TargetValueToLoanRatio
        [DependsOn(6063)]//// NetPresentValueOfNetRent
        [DependsOn(6023)]//// ShortfallNPVTCI
        [DependsOn(6071)]//// NPVCapReceipts
        [Affects(5954)]//// AffordableLoanOnNPV
        public void CalculateAffordableLoanOnNPV()
        {
            // For example, (900,000 + 100,000) / 1.25 = 800,000. A null ratio or a null NPV gives
            // whatever Converter.Divide returns.
            this.AffordableLoanOnNPV.SetValue(Converter.Divide(this.NetPresentValueOfNetRent.GetValue() + this.NPVCapReceipts.GetValue(), this.TargetValueToLoanRatio.GetValue()));
        }

        /// <summary>
        /// Calculates the affordable loan on USV.
        /// </summary>
        [DependsOn(6144)]// TargetValueToLoanRatio 
        [DependsOn(6237)]// UserSpecifiedValue
        [Affects(5956)]// AffordableLoanOnUSV
        public void CalculateAffordableLoanOnUSV()
        {
            this.AffordableLoanOnUSV.SetValue(Converter.Divide(this.UserSpecifiedValue.GetValue(), this.TargetValueToLoanRatio.GetValue()));
        }

        /// <summary>
        /// Calculates the peak loan and the loan year
        /// </summary>
        [Affects(5184)] //// PeakLoan
        public void CalculatePeakLoan()
        {
            // PeakLoan calculation and year finding 
            decimal peakLoan = LTCF.CalculatePeakLoan(out int peakLoanYear, GetYear1MonthsOffset());
            PeakLoan.SetValue(peakLoan);
            PeakLoanYear.SetValue(peakLoanYear);
        }

        /// <summary>
        /// Calculates the max annual deficit year and cumulative surplus/deficit in the system.
        /// </summary>
        [DependsOn(5585, 5108)]////MaxAnnualDeficit DiscountPeriod
        [Affects(6052)]////MaxAnnualDeficitDate
        [Affects(5282)]////MaxAnnualDeficitYear
        [Affects(6051)]////CumulativeSurplus
        [Affects(6000)]////CumulativeDeficit
        [Affects(6001)]// CumulativeSurplusDeficit
        public void CalculateMaxAnnualDeficitYear()
        {
            decimal cumulativeSurplusDeficit = decimal.Zero;
            // MinValue makes the first year always win. The strict > keeps the earliest year on
            // ties.
            decimal maxAnnualDeficit = decimal.MinValue;
            int maxAnnualDeficitYear = 0;
            DateTime? maxAnnualDeficitDate = null;
            foreach (ILTCFItem item in this.LTCFEnumerator)
            {
                if (item.GetDeficit() > maxAnnualDeficit)
                {
                    maxAnnualDeficit = item.GetDeficit();
                    maxAnnualDeficitYear = item.GetYear();
                    maxAnnualDeficitDate = item.GetCashflowYear();
                }

                cumulativeSurplusDeficit += item.GetSurplus() - item.GetDeficit();
                // The cumulative outputs are written only when some year equals DiscountPeriod.
                // Otherwise they keep their previous values.
                if (item.GetYear() == DiscountPeriod.GetValue())
                {
                    // A cumulative total of exactly zero is stored as a zero deficit and a zero
                    // surplus.
                    if (cumulativeSurplusDeficit > 0)
                    {
                        this.CumulativeSurplus.SetValue(cumulativeSurplusDeficit);
                        this.CumulativeDeficit.SetValue(decimal.Zero);
                    }
                    else
                    {
                        this.CumulativeSurplus.SetValue(decimal.Zero);
                        this.CumulativeDeficit.SetValue(-cumulativeSurplusDeficit);
                    }
                }
            }

            // Still MinValue means the cashflow had no items.
            if (maxAnnualDeficit > decimal.MinValue)
            {
                this.MaxAnnualDeficitYear.SetValue(maxAnnualDeficitYear);
                this.MaxAnnualDeficitDate.SetValue(maxAnnualDeficitDate);
                this.MaxAnnualDeficit.SetValue(maxAnnualDeficit);
            }
            else
            {
                this.MaxAnnualDeficitYear.SetValue(null);
                this.MaxAnnualDeficitDate.SetValue(null);
                this.MaxAnnualDeficit.SetValue(decimal.Zero);
            }
        }

        /// <summary>
        /// Represents Revenue first exceeds costs
        /// FV uses the term "Income", this is a relic or standard term. All Income may still refer to revenue within PV usage of this term.
        /// </summary>
        [Affects(5290)]//// RevenueFirstExceedsCosts
        [Affects(6020)]//// IncomeFirstExceedsCostsYear
        public void CalculateRevenueFirstExceedsCosts()
        {
            DateTime? theDate = this.LTCF.RevenueFirstExceedsCosts;

            if (theDate == null)
            {
                this.RevenueFirstExceedsCosts.SetValue(null);
                this.IncomeFirstExceedsCostsYear.SetValue(null);
            }
            else
            {
                this.RevenueFirstExceedsCosts.SetValue(theDate);
                // The year count is 1-based. For example, a 2031 date with a 2029 cashflow start
                // gives year 3.
                this.IncomeFirstExceedsCostsYear.SetValue(1 + theDate.Value.Year - this.LongTermCashflowStart.Year);
            }
        }

        /// <summary>
        /// Represents Loan repaid by
        /// </summary>
        [DependsOn(5570)]//// LoanRepaymentDate
        [Affects(5280)]//// LoanRepaidBy
        [ExternalDependency(ExternalDependency.Sources.Blocks, DataLinkEnum.Questions.Aimhigher_LTCF)]
        public void CalculateLoanRepaidBy()
        {
            LoanRepaidBy.SetValue(LoanRepaymentDate.GetValue());
        }

        /// <summary>
        /// Calculates the loan repayment year and date.
        /// </summary>
        [Affects(6037)]//// AimhigherLoanRepaymentDate
        [ExternalDependency(ExternalDependency.Sources.Blocks, DataLinkEnum.Questions.Aimhigher_LTCF)]
        public void CalculateLoanRepaymentDate()
        {
            if (LTCF is cUnitLTCF ltcf)
            {
                // Loan repayment date is known.
                if (ltcf.LoanRepaymentMonth != null)
                {
                    // The year uses the handover offset with integer division. For example, month
                    // 20 with offset 3 gives 23 / 12 = 1, so year 2. The date below is counted
                    // from handover without the offset.
                    LoanRepaymentYear.SetValue((byte)(1 + (ltcf.LoanRepaymentMonth.Value + HandOverOffset.GetValue()) / 12));
                    LoanRepaymentDate.SetValue(HandoverDate.GetValue().AddMonths(ltcf.LoanRepaymentMonth.Value));
                }
                else if (ltcf.InternalItemsCount >= Helper.MAX_LTCF_YEARS // Unfortunately, LTCF.ToList().Count will always return 10
                    && LTCFEnumerator.ToList().Last().GetClosingLoan() > decimal.Zero)
                {
                    // Loan not repaid within the system.
                    LoanRepaymentYear.SetValue(null);
                    LoanRepaymentDate.SetValue(null);
                }
                else
                {
                    // If the loan is repaid in full in the first month
                    LoanRepaymentYear.SetValue((byte)0);
                    // Year 0 with the cashflow start date marks a loan cleared in the first month.
                    LoanRepaymentDate.SetValue(ltcf.ltYearStart);
                }
            }
            else
            {
                DateTime? repaymentDate = null;
                // Other cashflow types find the year and date themselves, offset from the
                // long-term loan milestone.
                byte? repaymentYear = LTCF.CalculateLoanRepaymentYear(out repaymentDate, ((cAppraisalSharedProperies)Appraisal).GetYear1MonthsOffsetForMilestone(LongTermLoanSource));
                LoanRepaymentYear.SetValue(repaymentYear);
                LoanRepaymentDate.SetValue(repaymentDate);
            }
        }

        /// <summary>
        /// Represents Target interest cover first met year
        /// The earliest year in which the target cover is met and maintained
        /// </summary>
        [DependsOn(6140)]////IsDebtBasedOnCost
        [Affects(6141)]////TargetInterestCoverFirstMetYear
        public void CalculateTargetInterestCoverFirstMetYear()
        {
            this.CalculateMinInterestCoverData();
        }

        private void CalculatePeakCumDebt()
        {
            // Starting at zero means only a negative running total can set the peak. With no
            // deficit, year 1 and the handover date remain.
            decimal cumulativeSurplusDeficit = decimal.Zero;
            decimal maxDeficit = decimal.Zero;
            int maxDeficitYear = 1;
            DateTime? maxDeficitDate = new DateTime?(this.HandoverDate.GetValue());
            foreach (ILTCFItem item in this.LTCFEnumerator)
            {
                cumulativeSurplusDeficit += item.GetSurplus() - item.GetDeficit();
                // The strict < keeps the earliest year when the same low point repeats. For
                // example, running totals of -50, -80 and -30 give a peak of 80 in year 2.
                if (cumulativeSurplusDeficit < maxDeficit)
                {
                    maxDeficit = cumulativeSurplusDeficit;
                    maxDeficitYear = item.GetYear();
                    maxDeficitDate = item.GetCashflowYear();
                }
            }

            this.PeakCumDebtYear.SetValue(maxDeficitYear);
            this.PeakCumDebtDate.SetValue(maxDeficitDate);
            // The stored peak is negated, so debt reads as a positive amount.
            this.PeakCumDebt.SetValue(-maxDeficit);
        }

        private void CalculateCumulativeBreakevenYears()
        {
            byte? firstCumBreakevenYear = null;
            byte? lastCumBreakevenYear = null;
            if (IsAnnuityRepaymentMethod)
            {
                this.LTCF.CalculateCumulativeBreakevenYears(out firstCumBreakevenYear, out lastCumBreakevenYear, GetYear1MonthsOffset());
            }

            // With no breakeven found, or with a repayment method that is not annuity, the first
            // year defaults to 1 and the last stays null.
            this.FirstCumBreakevenYear.SetValue(firstCumBreakevenYear ?? 1);
            this.LastCumBreakevenYear.SetValue(lastCumBreakevenYear);
        }

        /// <summary>
        /// Calculates the minimum interest cover and the corresponding year
        /// </summary>
        public void CalculateMinInterestCoverData()
        {
            int yearsAboveCover = 0;
            int? firstCoverMetYear = null;
            // MaxValue marks that no year was scanned, and it is turned into null below.
            decimal minInterestCover = decimal.MaxValue;
            int minInterestCoverYear = 0;
            decimal? targetCover = this.TargetInterestCover.GetValue();
            // Without a target cover nothing is scanned, so the first met year and the minimum
            // cover are null, the minimum cover year is 0, and the years met are null.
            if (targetCover.HasValue)
            {
                foreach (ILTCFItem item in this.LTCFEnumerator)
                {
                    cProValBase.GetInterestCoverDataForYear(targetCover.Value, ref yearsAboveCover, ref firstCoverMetYear, ref minInterestCover, ref minInterestCoverYear, item, this.DiscountPeriod.GetValue());
                }
            }

            this.TargetInterestCoverFirstMetYear.SetValue(firstCoverMetYear);
            this.MinInterestCoverYear.SetValue(minInterestCoverYear);
            this.MinInterestCover.SetValue(minInterestCover == decimal.MaxValue ? (decimal?)null : minInterestCover);
            this.YearsInterestCoverIsMet.SetValue(targetCover == null ? (int?)null : yearsAboveCover);
        }

        /// <summary>
        /// Calculates the NPV of Capital (HM Treasure) Receipts over a 30 year period.
        /// </summary>
        [DependsOn(6014)]////HandoverDate
        [DependsOn(6003)]//// NPVDiscountRate
        [DependsOn(6210)]//// CapitalReceipts
        [DependsOn(5355)]//// Capital Receipt Date
        [Affects(6071)]//// NPVCapReceipts
        public void CalculateNPVCapitalReceipts()
        {
            try
            {
                // A null year lets the NPV helpers work out the range themselves.
                this.NPVCapReceipts.SetValue(GetNPVCapReceipts(null));
            }
            catch (Exception e)
            {
                // Check that there are no errors in the CalculateNPVCapitalReceipts calc chain.
                // If no errors here, then probably NPVHelper.NPVOfCapReceipts or NPVHelper.NPVOfCapReceiptsPDFormat
                LandscapeHelper.DebugOnlyBase.Break();
                DRABETRO.BL.Core.HelperFuncs.Writeline(e);
                // Any failure is logged and then surfaced as a calculation exception, so the NPV
                // is never left at a stale value without a signal.
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// Calculates the NPV of Staircasing (HM Treasure) Receipts over a 30 year period.
        /// </summary>
        [DependsOn(6014)]////HandoverDate
        [DependsOn(6003)]//// NPVDiscountRate
        [DependsOn(6210)]//// CapitalReceipts
        [DependsOn(5356)]//// Staircasing Receipt Date
        [Affects(6077)]//// NPVofStaircasing
        public void CalculateNPVOfStaircasing()
        {
            try
            {
                NPVofStaircasing.SetValue(this.GetNPVOfStaircasing(null));
            }
            catch (Exception e)
            {
                // Check that there are no errors in the CalculateNPVOfStaircasing calc chain.
                // If no errors here, then probably NPVHelper.NPVOfStaircasingReceipts or NPVHelper.NPVOfStaircasingReceiptsPDFormat
                LandscapeHelper.DebugOnlyBase.Break();
                DRABETRO.BL.Core.HelperFuncs.Writeline(e);
                // The same log-and-rethrow handling as for capital receipts applies, so a failed
                // staircasing NPV is reported.
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// Returns the NPV at current prevailing discount rate for Capital Receipts date range.
        /// </summary>
        /// <param name="year">If the year is null, then this will be calculated. Set this only if working in reverse (e.g. reverse input).</param>
        /// <returns>Returns the NPVCapReceipts.</returns>
        public decimal GetNPVCapReceipts(int? year)
        {
            return this.GetNPVCapReceipts(year, null);
        }

        /// <summary>
        /// Returns the NPV at current prevailing discount rate for Staircase Capital Receipt date range.
        /// </summary>
        /// <param name="year">If the year is null, then this will be calculated. Set this only if working in reverse (e.g. reverse input).</param>
        /// <returns>Returns the NPVofStaircasing.</returns>
        public decimal GetNPVOfStaircasing(int? year)
        {
            return this.GetNPVOfStaircasing(year, null);
        }
        #endregion
    }

    #endregion
}
