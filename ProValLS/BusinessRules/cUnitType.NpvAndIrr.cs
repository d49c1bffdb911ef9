/*
 * Derives a unit type's rent breakdowns, equity shares, staircasing rate, year-1 allowances,
 * service charges, loan allocation, NPVs at several dates, IRR and ranks. Each Calculate method is
 * tagged with attributes naming the values it reads and the value it writes. The values form
 * chains: NetPresentValue feeds the handover, scheme-completion, milestone and land-acquisition
 * NPVs, each of which discounts it by a month offset through GetDiscountedNPV or DiscountMonths.
 * The appraisal's UseCashflowForNpvCalculations flag chooses how NPV and development NPV are
 * found: from the unit cashflow, or from rent receipts and assets less the allocated opening loan.
 * The NPV and IRR ranks come from appraisal-wide dictionaries that are built on first use, while
 * the residual land value ranks are rebuilt on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ProValLS;
using LandscapeHelper;
using ZenveVel;
using SelleRia;
using DRABETRO.BL.Core;
using ProValCashflow;
using FinancialCalculations;


namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, DRABETRO.BL.Core.IPhasable, DRABETRO.BL.Core.IWarningSource, ProValCashflow.IHasCashflow, IComparable, IComparable<cUnitType>, Interfaces.IHandoverOffset
    {
        [DependsOn(nameof(ResidentialCostRent))]
        [Affects(nameof(ResidentialCostRentPerMonth))]
        public void CalculateResidentialCostRentPerMonth()
        {
            // Annual residential cost rent spread over 12 months, so 12,000 gives 1,000. A null
            // result from Converter.Divide is stored as 0.
            this.ResidentialCostRentPerMonth.SetValue(Converter.Divide(this.ResidentialCostRent.GetValue(), 12M) ?? 0);
        }

        [DependsOn(nameof(Commercial))]
        [DependsOn(nameof(Year1CostRentIncServiceCost))]
        [Affects(nameof(CommercialCostRent))]
        public void CalculateCommercialCostRent()
        {
            // Only commercial units carry a cost rent. It is the year-1 cost rent including
            // service cost; non-commercial units get 0.
            this.CommercialCostRent.SetValue(this.Commercial.GetValue() ? this.Year1CostRentIncServiceCost.GetValue() : 0);
        }

        [DependsOn(nameof(CommercialCostRent))]
        [Affects(nameof(CommercialCostRentPerWeek))]
        public void CalculateCommercialCostRentPerWeek()
        {
            // Weekly figure uses the appraisal's WeeksPerYear rather than a fixed 52. A null
            // division result becomes 0.
            this.CommercialCostRentPerWeek.SetValue(Converter.Divide(this.CommercialCostRent.GetValue(), this.Appraisal.WeeksPerYear.GetValue()) ?? 0);
        }

        [DependsOn(nameof(CommercialCostRent))]
        [Affects(nameof(CommercialCostRentPerMonth))]
        public void CalculateCommercialCostRentPerMonth()
        {
            // Plain decimal division by 12, so 6,000 gives 500.
            this.CommercialCostRentPerMonth.SetValue(this.CommercialCostRent.GetValue() / 12);
        }

        [DependsOn(nameof(Commercial))]
        [DependsOn(nameof(CommercialCostRent))]
        [Affects(nameof(Year1GrossCommercialRent))]
        public void CalculateYear1GrossCommercialRent()
        {
            // Year-1 gross monthly rent for commercial units only; others get 0.
            this.Year1GrossCommercialRent.SetValue(this.Commercial.GetValue() ? GetGrossRentPerMonth(1) : 0);
        }

        [DependsOn(nameof(SalesPercentAtOutset))]
        [Affects(nameof(IsRented))]
        public void CalculateIsRented()
        {
            // Any share sold at outset below the whole unit counts as rented: 0.25 gives true,
            // while 1 gives false.
            this.IsRented.SetValue(this.SalesPercentAtOutset.GetValue() < 1);
        }

        [DependsOn(nameof(SalesPercentAtOutset))]
        [Affects(nameof(UnsoldEquityShare))]
        public void CalculateUnsoldEquityShare()
        {
            // Complement of the outset share, so selling 0.25 leaves 0.75 unsold.
            this.UnsoldEquityShare.SetValue(1 - this.SalesPercentAtOutset.GetValue());

        }

        [DependsOn(nameof(UnsoldEquityShare))]
        [DependsOn(nameof(MarketValue))]
        [Affects(nameof(UnsoldEquity))]
        public void CalculateUnsoldEquity()
        {
            // A missing market value counts as 0. With a share of 0.75 and a value of 200,000 this
            // stores 150,000.
            this.UnsoldEquity.SetValue(this.UnsoldEquityShare.GetValue() * (this.MarketValue.GetValue() ?? 0));
        }

        [DependsOn(nameof(StaircasingMaximumEquityPercentToBeSold))]
        [DependsOn(nameof(SalesPercentAtOutset))]
        [DependsOn(nameof(StaircasingStartInYear))]
        [DependsOn(nameof(StaircasingEndInYear))]
        [Affects(nameof(StaircasingPercentPerYear))]
        public void CalculateStaircasingPercentPerYear()
        {
            // Normalises the three staircasing inputs in place before deriving the yearly percent.
            // The order matters, because the end-year check reads the start year after it may have
            // been cleared.
            try
            {
                // A maximum below the outset share is cleared. Because a null maximum reads as 0,
                // it is also cleared again whenever the outset share is positive.
                if (this.StaircasingMaximumEquityPercentToBeSold.GetValue().GetValueOrDefault() < this.SalesPercentAtOutset.GetValue())
                {
                    this.StaircasingMaximumEquityPercentToBeSold.SetValue(default(decimal?));
                }
                // A start year earlier than the first sale year is cleared. An unset start reads
                // as 0, so it is cleared the same way.
                if (this.StaircasingStartInYear.GetValue().GetValueOrDefault() < this.YearOfFirstSale)
                {
                    this.StaircasingStartInYear.SetValue(default(int?));
                }
                // An end year before the start year, or before YearOfFirstSale when the start is
                // unset, is pulled back to the start year. That start year may be null after the
                // check above.
                if (this.StaircasingEndInYear.GetValue().GetValueOrDefault() < (this.StaircasingStartInYear.GetValue() ?? this.YearOfFirstSale))
                {
                    this.StaircasingEndInYear.SetValue(this.StaircasingStartInYear.GetValue());
                }

                // A rate is only produced when all three inputs survive the checks above;
                // otherwise the percent is 0.
                if (this.StaircasingMaximumEquityPercentToBeSold.GetValue().HasValue && this.StaircasingStartInYear.GetValue().HasValue && this.StaircasingEndInYear.GetValue().HasValue)
                {
                    // The extra equity is spread evenly over the inclusive year range. For
                    // example, with a maximum of 0.75, an outset share of 0.25, a start of 3 and
                    // an end of 7: (0.75 − 0.25) / (7 + 1 − 3) = 0.1 per year.
                    this.StaircasingPercentPerYear.SetValue(Converter.Divide((this.StaircasingMaximumEquityPercentToBeSold.GetValue() ?? this.SalesPercentAtOutset.GetValue()) - this.SalesPercentAtOutset.GetValue(), (this.StaircasingEndInYear.GetValue() ?? this.StaircasingStartInYear.GetValue().GetValueOrDefault()) + 1 - (this.StaircasingStartInYear.GetValue() ?? 0)) ?? 0);
                }
                else
                {
                    this.StaircasingPercentPerYear.SetValue(0);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to the debugger hook and the log, then surfaced as a
                // CalculationException instead of the original exception.
                DebugOnlyBase.Break(ex);
                DRABETRO.BL.Core.HelperFuncs.Writeline(ex);
                CalculationException.Throw();
            }
        }

        [DependsOn(nameof(ResidentialSoldEquity))]
        [DependsOn(nameof(PreferredYieldOnUnsoldEquity))]
        [Affects(nameof(RentAtChosenYield))]
        public void CalculateRentAtChosenYield()
        {
            // Only a sold equity strictly between 0 and 1 gives a rent; 0 or 1 stores null. For
            // example, 0.4 × 5,200 / 52 weeks = 40.
            if (this.ResidentialSoldEquity.GetValue() > 0 && this.ResidentialSoldEquity.GetValue() < 1)
            {
                RentAtChosenYield.SetValue(this.ResidentialSoldEquity.GetValue() * Converter.Divide(this.PreferredYieldOnUnsoldEquity.GetValue(), this.Appraisal.WeeksPerYear.GetValue()));
            }
            else
            {
                RentAtChosenYield.SetValue(new decimal?());
            }
        }

        [DependsOn(nameof(SalesPercentAtOutset))]
        [Affects(nameof(IsAvailableForSale))]
        public void CalculateIsAvailableForSale()
        {
            // Available for sale only when nothing at all is sold at outset; any positive share
            // makes it false.
            this.IsAvailableForSale.SetValue(this.SalesPercentAtOutset.GetValue() == decimal.Zero);
        }

        [DependsOn(nameof(IsAvailableForSale))]
        [DependsOn(nameof(MarketValue))]
        [Affects(nameof(ValueForSaleAtYear1))]
        public void CalculateValueForSaleAtYear1()
        {
            // Units not available for sale contribute nothing, even when a market value exists.
            if (!this.IsAvailableForSale.GetValue())
            {
                this.ValueForSaleAtYear1.SetValue(decimal.Zero);
                return;
            }

            this.ValueForSaleAtYear1.SetValue(this.MarketValue.GetValue() ?? 0);
        }

        [Affects(nameof(NetPresentValueRank))]
        public void CalculateNetPresentValueRank()
        {
            // The NPV ranks dictionary is shared across the appraisal and is built on first
            // request only. Later calls reuse it as it stands.
            if (this.Appraisal.NPVRanks == null)
            {
                this.Appraisal.CalculateNPVRanks();
            }
            System.Guid id = this.ID.GetValue();
            // A unit missing from the ranks gets a null rank rather than 0.
            if (this.Appraisal.NPVRanks.ContainsKey(id))
                this.NetPresentValueRank.SetValue(this.Appraisal.NPVRanks[id]);
            else
                this.NetPresentValueRank.SetValue(default(int?));
        }

        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(HandoverDate))]
        [Affects(nameof(NetPresentValue))]
        public void CalculateNetPresentValue()
        {
            NetPresentValue.SetValue(GetNetPresentValueAtUnitNpvDate());
        }

        public decimal GetNetPresentValueAtUnitNpvDate()
        {
            // The cashflow route discounts the unit cashflow from NpvStartDate over DiscountPeriod
            // and adds the discounted asset value. The other route takes rent receipts and assets
            // less the opening loan including sales.
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                // Passed to Cashflow.GetNpv as the months argument, held at 0.
                decimal useMonths = 0;
                decimal npvRentReceipts = Cashflow.GetNpv(UnitNPVDiscountRate.GetValue() ?? 0, NpvStartDate.GetValue(), (int)DiscountPeriod.GetValue(), useMonths, Appraisal.TennantPaysAtEndOfMonth, true);
                return npvRentReceipts + NPVAssetValue.GetValue();
            }
            return (GetNPVRentReceiptsAndAssets() - AllocatedOpeningLoanIncSales);
        }

        [DependsOn(nameof(NetPresentValue))]
        [DependsOn(nameof(HandoverDate))]
        [Affects(nameof(NetPresentValueAtUnitHandover))]
        public void CalculateNetPresentValueAtUnitHandover()
        {
            // The value at unit handover is the NPV itself, undiscounted, because the NPV is
            // already measured from the unit's NPV start date.
            NetPresentValueAtUnitHandover.SetValue(NetPresentValue.GetValue());
        }

        [DependsOn(nameof(NetPresentValue))]
        [DependsOn(nameof(UnitNPVDiscountRate))]
        [DependsOn(nameof(HandoverDate))]
        [Affects(nameof(NetPresentValueAtSchemeCompletition))]
        public void CalculateNetPresentValueAtSchemeCompletition()
        {
            // Returns without writing when the NPV start date's year is before 2000, so the
            // previous value stays.
            if (this.NpvStartDate.GetValue().Year < 2000) return;
            // Needs both a scheme date and a practical completion date other than
            // DateTime.MinValue; otherwise the value is 0.
            if (this.Appraisal.SchemeDate.HasValue && this.Appraisal.PracticalCompletionDate.GetValue() != DateTime.MinValue)
            {
                this.NetPresentValueAtSchemeCompletition.SetValue(this.GetNPVAtDate(Appraisal.PracticalCompletionDate.GetValue()));
            }
            else
            {
                this.NetPresentValueAtSchemeCompletition.SetValue(decimal.Zero);
            }
        }
        [DependsOn(nameof(NetPresentValueOfNetRent))]
        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(NPVAssetValue))]
        [DependsOn(nameof(NetPresentValue))]
        [DependsOn(nameof(UnitNPVDiscountRate))]
        [DependsOn(nameof(HandOverOffset))]
        [Affects(nameof(NetPresentValueAtFirstHandover))]
        public void CalculateNetPresentValueAtFirstHandover()
        {
            // Discounts NetPresentValue by the unit's handover offset in months.
            NetPresentValueAtFirstHandover.SetValue(GetNetPresentValueAtFirstHandover());
        }

        public decimal GetNPVAtConsolidationHandover()
        {
            // The month offset comes from the nearest consolidation. A consolidation parent of the
            // unit comes first, then one that the appraisal belongs to, and otherwise the unit's
            // own handover offset is used.
            int monthOffset = 0;

            if (this.ParentElement is cConsolidation)
            {
                monthOffset = ((cConsolidation)ParentElement).GetLongTermOffset(this);
            }
            else if (Appraisal.IsPartOfConsolidation)
            {
                monthOffset = ((cConsolidation)Appraisal.ParentElement).GetLongTermOffset(this);
            }
            else
            {
                monthOffset = this.HandOverOffset.GetValue();
            }

            // Offsets beyond the long-term cashflow horizon of MAX_LTCF_YEARS × 12 months give an
            // NPV of 0 rather than a discounted one.
            if (monthOffset > (Helper.MAX_LTCF_YEARS * 12))
            {
                return 0;
            }

            decimal npv = GetDiscountedNPV(monthOffset);

            return npv;
        }

        
        /// <summary>
        /// Gets the differnce in months between the milestone date and the npv date, then gets the discounted NPV for the unit.
        /// </summary>
        public decimal GetNPVAtMilestone(string shortName)
        {
            // Looks up the milestone by its short name in the development cashflow, then uses the
            // overload below.
            cMilestone milestone = Appraisal.DevCashflow.Milestones[shortName];
            return GetNPVAtMilestone(milestone);
        }

        /// <summary>
        /// Gets the differnce in months between the milestone date and the npv date, then gets the discounted NPV for the unit.
        /// </summary>
        public decimal GetNPVAtMilestone(cMilestone milestone)
        {
            // With no milestone, or a milestone that has no date, the value falls back to the NPV
            // at first handover.
            if (milestone == null) return NetPresentValueAtFirstHandover.GetValue();
            DateTime? milestoneDate = milestone.Date.GetValue();
            if (milestoneDate.HasValue)
            {
                return GetNPVAtDate(milestoneDate.Value);
            }
            return NetPresentValueAtFirstHandover.GetValue();
        }

        /// <summary>
        /// Gets the differnce in months between the input date and the npv date, then gets the discounted NPV for the unit.
        /// </summary>
        public decimal GetNPVAtDate(DateTime date)
        {
            // The offset is the whole-month difference between the given date and the NPV start
            // date, as computed by Converter.MonthsDifferenceStrict.
            int monthOffset = Converter.MonthsDifferenceStrict(date, NpvStartDate.GetValue());
            return GetDiscountedNPV(monthOffset);
        }

        /// <summary>
        /// Gets the discounted NPV for the unit based on the input monthsOffset
        /// </summary>
        public decimal GetDiscountedNPV(int monthsOffset)
        {
            // Every date-based NPV here funnels through this call. It applies the unit discount
            // rate, with null read as 0, to NetPresentValue over the given number of months.
            return DiscountMonths(this.NetPresentValue, this.UnitNPVDiscountRate.GetValue() ?? 0m, monthsOffset);
        }

        public decimal GetNetPresentValueAtFirstHandover()
        {
            // Same discounting as GetNPVAtDate, but the offset is HandOverOffset instead of a date
            // difference.
            int monthOffset = this.HandOverOffset.GetValue();
            return GetDiscountedNPV(monthOffset);
        }

        [DependsOn(nameof(NetPresentValue))]
        [DependsOn(nameof(UnitNPVDiscountRate))]
        [Affects(nameof(NetPresentValueAtLandAcquisitionDate))]
        public void CalculateNetPresentValueAtLandAcquisitionDate()
        {
            // Without a land acquisition date the value is 0.
            if (Appraisal.LandAcquisitionDate.HasValue)
            {
                // The gap runs from land acquisition to the NPV start date, so a later start gives
                // a positive day count.
                TimeSpan toLandAcqDate = NpvStartDate.GetValue() - Appraisal.LandAcquisitionDate.Value;

                // Days are converted to months using the 365.2425-day average Gregorian year and
                // rounded. For example, 730.485 days × 12 / 365.2425 = 24 months.
                NetPresentValueAtLandAcquisitionDate.SetValue(DiscountMonths(NetPresentValue.GetValue(), UnitNPVDiscountRate.GetValue() ?? 0m, (int)Math.Round(toLandAcqDate.TotalDays * 12 / 365.2425, 0)));
            }
            else
            {
                NetPresentValueAtLandAcquisitionDate.SetValue(0m);
            }
        }

        [DependsOn(nameof(Year1Allowances))]
        [Affects(nameof(ServiceCostPW))]
        public void CalculateServiceCostPW()
        {
            // Year-1 service cost allowance per week, for example 5,200 / 52 = 100. A null
            // division result becomes 0.
            this.ServiceCostPW.SetValue(Converter.Divide(GetAllowanceForYear(1, Allowances.ServicesCost), this.Appraisal.WeeksPerYear.GetValue()) ?? 0);
        }

        [DependsOn(nameof(ResidualLandValueFromRentAndGrant))]
        [Affects(nameof(ResidualLandValueFromSalesRank))]
        public void CalculateResidualLandValueFromSalesRank()
        {
            Guid id = this.ID.GetValue();
            // The whole appraisal is re-ranked on each call. It ranks on
            // ResidualLandValueFromRentAndGrant, the same value used by the rent rank below.
            Dictionary<Guid, int> rankings = Appraisal.Rank((unit) => unit.ResidualLandValueFromRentAndGrant.GetValue(), false);
            // A unit missing from the ranking gets a null rank.
            if (rankings.ContainsKey(id))
            {
                ResidualLandValueFromSalesRank.SetValue(rankings[id]);
            }
            else
            {
                ResidualLandValueFromSalesRank.SetValue(null);
            }
        }

        [Affects(nameof(ResidualLandValueFromRentAndGrant))]
        public void CalculateResidualLandValueFromRentAndGrant()
        {
            // Always set to zero here, so the two ranks built from it see equal values for every
            // unit.
            ResidualLandValueFromRentAndGrant.SetValue(decimal.Zero);
        }

        [DependsOn(nameof(ResidualLandValueFromRentAndGrant))]
        [Affects(nameof(ResidualLandValueFromRentRank))]
        public void CalculateResidualLandValueFromRentRank()
        {
            Guid id = this.ID.GetValue();
            // Identical ranking to the sales rank above, again rebuilt across the appraisal on
            // every call.
            Dictionary<Guid, int> rankings = Appraisal.Rank((unit) => unit.ResidualLandValueFromRentAndGrant.GetValue(), false);
            if (rankings.ContainsKey(id))
            {
                ResidualLandValueFromRentRank.SetValue(rankings[id]);
            }
            else
            {
                ResidualLandValueFromRentRank.SetValue(null);
            }
        }

        [DependsOn(nameof(DrabetroProductType))]
        [Affects(nameof(Year1Allowances))]
        [ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.AppraisalAgentProductType)]
        public void CalculateYear1Allowances()
        {
            // The total is taken first and later stored negated, so a total of 1,200 becomes
            // −1,200. Each year-1 component is stored alongside it from its own getter.
            decimal allowances = GetTotalAllowancesForYear(1);
            Year1Management.SetValue(GetManagementForYear(1));
            Year1Maintenance.SetValue(GetMaintenenceForYear(1));
            Year1Voids.SetValue(GetVoidsForYear(1));
            Year1ServiceCharges.SetValue(GetServiceChargesForYear(1));
            Year1ServicesCost.SetValue(GetServiceCostForYear(1));
            Year1GroundRent.SetValue(GetGroundRentForYear(1));
            Year1OtherIncome.SetValue(GetOtherIncomeForYear(1));
            Year1ManagingAgent.SetValue(GetManAgentForYear(1));
            Year1Reinstatement.SetValue(GetReinstatementForYear(1));
            Year1OtherAllowance.SetValue(GetOtherAllowanceForYear(1));
            MajorRepairsTotalAtYear1.SetValue(GetMajorRepairsForYear(1));
            Year1Allowances.SetValue(-allowances);
        }

        [DependsOn(nameof(MakeServiceChargeEqualCost))]
        [DependsOn(nameof(Allowances_ServiceCosts))]
        [DependsOn(nameof(Allowances_ServiceCosts), nameof(ToYear.FromYear))]
        [DependsOn(nameof(Allowances_ServiceCosts), nameof(ToYear.Year))]
        [Affects(nameof(ServiceCharges))]
        public void CalculateServiceCharges()
        {
            // Runs only when service charges are set to equal cost. Otherwise existing service
            // charge entries are left untouched.
            if (MakeServiceChargeEqualCost == null || !MakeServiceChargeEqualCost.GetValue())
            {
                return;
            }

            // Pairs each service cost band with the service charge entry at the same index. Bands
            // without a matching charge entry are skipped, and extra charge entries are left as
            // they were.
            for (int i = 0; i < this.Allowances_ServiceCosts.Count; i++)
            {
                var serviceCost = this.Allowances_ServiceCosts.GetItem(i);
                // The weekly charge is the service cost for the band's FromYear divided by
                // WeeksPerYear, so 5,200 / 52 gives 100. A null result becomes 0.
                decimal wPW = GetServiceCostForYear((byte)serviceCost.FromYear.GetValue()).Divide(Appraisal.WeeksPerYear.GetValue()) ?? 0;
                if (ServiceCharges.Count > i)
                {
                    ServiceCharges[i].Value.SetValue(wPW);
                    ServiceCharges[i].Year.SetValue((short)Allowances_ServiceCosts.GetItem(i).Year);
                }
            }
        }

        [DependsOn(nameof(Units))]
        [DependsOn(nameof(Year1GroundRent))]
        [DependsOn(nameof(Year1OtherIncome))]
        [DependsOn(nameof(TotalServiceCharges))]
        [DependsOn(nameof(Year1GrossRent))]
        [Affects(nameof(Year1GrossRentPlusServiceChargesAndGroundRent))]
        public void CalculateYear1GrossRentPlusServiceChargesAndGroundRent()
        {
            // A null service charge total counts as 0. The other three year-1 amounts are added as
            // they are.
            this.Year1GrossRentPlusServiceChargesAndGroundRent.SetValue((TotalServiceCharges.GetValue() ?? 0) + Year1GroundRent.GetValue() + Year1OtherIncome.GetValue() + Year1GrossRent.GetValue());
        }

        [DependsOn(nameof(ServiceCharges))]
        [DependsOn(nameof(ServiceCharges), nameof(ToYear.Year))]
        [DependsOn(nameof(ServiceCharges), nameof(ToYear.FromYear))]
        [Affects(nameof(TotalServiceCharges))]
        public void CalculateTotalServiceCharges()
        {
            // Annualises the year-1 weekly charge, so 100 per week × 52 = 5,200.
            TotalServiceCharges.SetValue(ServiceCharges.GetValueForYear(1) * this.Appraisal.WeeksPerYear.GetValue());
        }

        [DependsOn(nameof(GroundRentPA))]
        [DependsOn(nameof(GroundRentPA), nameof(ToYear.Year))]
        [DependsOn(nameof(GroundRentPA), nameof(ToYear.FromYear))]
        [Affects(nameof(TotalGroundRentPA))]
        public void CalculateTotalGroundRentPA()
        {
            // Only the year-1 entry of the ground rent list is taken as the annual total.
            TotalGroundRentPA.SetValue(GroundRentPA.GetValueForYear(1));
        }

        [DependsOn(nameof(TotalSchemeCost))]
        [DependsOn(nameof(TotalAcquisitionCost))]
        [DependsOn(nameof(UnitGrantValRcvd))]
        [DependsOn(nameof(InitialSales))]
        [Affects(nameof(AllocatedLoanAdjustmentExcludingAcqCost))]
        public void CalculateAllocatedLoanAdjustmentExcludingAcqCost()
        {
            // The unit's grant, with null read as 0, plus its initial sales; the next line gives
            // the appraisal-wide totals of the same two.
            decimal unitSubsidyAndInitialSales = (UnitGrantValRcvd.GetValue() ?? 0m) + InitialSales.GetValue();
            decimal totalTotalSubsidyAndTotalInitalSales = Appraisal.TotalUnitSubsidy.GetValue() + Appraisal.TotalInitialSales.GetValue();
            decimal unitSchemeCostExAcqCost = TotalSchemeCost.GetValue() - TotalAcquisitionCost.GetValue() - unitSubsidyAndInitialSales;
            decimal totalSchemeCostExAcqCost = Appraisal.TotalSchemeCost.GetValue() - Appraisal.TotalAcqCost.GetValue() - totalTotalSubsidyAndTotalInitalSales;
            // The appraisal loan adjustment is shared by each unit's scheme cost net of
            // acquisition cost, subsidy and initial sales. For example, a unit at 100,000 − 20,000
            // − 10,000 = 70,000 out of a net total of 700,000 takes 5,000 of a 50,000 adjustment.
            AllocatedLoanAdjustmentExcludingAcqCost.SetValue(Converter.Divide(Appraisal.LoanAdjustmentAmount.GetValue() * unitSchemeCostExAcqCost, totalSchemeCostExAcqCost) ?? 0);
        }

        [DependsOn(nameof(TotalSchemeCost))]
        [DependsOn(nameof(UnitGrantValRcvd))]
        [DependsOn(nameof(InitialSales))]
        [DependsOn(nameof(Appraisal.LoanAdjustmentAmount))]
        [DependsOn(nameof(LoanAdjustment))]
        [DependsOn(nameof(AdditionalCapitalContribution))]
        [DependsOn(nameof(Month1Sales))]
        [DependsOn(nameof(YearOfFirstSale))]
        [DependsOn(nameof(Units))]
        [Affects(nameof(AllocatedOpeningLoan))]
        public void CalculateAllocatedOpeningLoan()
        {
            // Units with no count, or a count of zero or below, carry no opening loan.
            if (this.Units.GetValue().GetValueOrDefault() > 0)
            {
                // Loan is the handover amount less month-1 sales, the loan adjustment and any
                // capital contribution. For example, 200,000 − (30,000 + 5,000 + 15,000) =
                // 150,000.
                AllocatedOpeningLoan.SetValue(HandoverAmount - (Month1Sales + LoanAdjustment.GetValue() + AdditionalCapitalContribution.GetValue()));
            }
            else
            {
                AllocatedOpeningLoan.SetValue(0);
            }
        }

        [DependsOn(nameof(Appraisal.LoanAdjustmentAmount))]
        [DependsOn(nameof(MarketValue))]
        [DependsOn(nameof(AllocatedOpeningLoan))]
        public void CalculateLoanInfo()
        {
            // Declares no affected value. It rebuilds the long-term loan source's cashflow from
            // the appraisal whenever the loan inputs change.
            LongTermLoanSource.InitialiseCashflow(Appraisal);
        }

        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(HandOverOffset))]
        [Affects(nameof(NpvOfDevelopmentAtFirstHandover))]
        public void CalculateNpvOfDevelopmentAtFirstHandover()
        {
            decimal npvOfDev;
            // The cashflow route measures development NPV at the first handover month. The other
            // route uses the negated opening loan excluding sales.
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                npvOfDev = GetNpvOfDevelopmentAtFirstHandoverExcludingSales();
            }
            else
            {
                npvOfDev = -this.AllocatedOpeningLoanExSales;
            }
            NpvOfDevelopmentAtFirstHandover.SetValue(npvOfDev);
        }

        [DependsOn(nameof(NpvOfDevelopmentAtFirstHandover))]
        [DependsOn(nameof(HandOverOffset))]
        [Affects(nameof(NpvOfDevelopment))]
        public void CalculateNpvOfDevelopment()
        {
            decimal npvOfDev;
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                // Moves the first-handover figure back to the NPV date by discounting over minus
                // the handover offset.
                npvOfDev = DiscountMonths(NpvOfDevelopmentAtFirstHandover.GetValue(), UnitNPVDiscountRate.GetValue() ?? 0m, -(int)HandOverOffset);
            }
            else
            {
                // Matches the first-handover figure on this route, as no discounting is applied.
                npvOfDev = -this.AllocatedOpeningLoanExSales;
            }
            NpvOfDevelopment.SetValue(npvOfDev);
        }

        

        private decimal GetNpvOfDevelopmentAtFirstHandoverExcludingSales()
        {
            // Passes the month before the appraisal's first handover month as the cut-off for the
            // development cashflow.
            return Cashflow.GetNpvOfDevelopmentExcludingSales(this.UnitNPVDiscountRate.GetValue() ?? 0m, this.Appraisal.FirstHandoverMonth.GetValue() - 1);
        }

        


        public void CalculateCashflowHandovers()
        {
            // Only flags the development cashflow for recalculation, and does nothing when there
            // is none.
            Appraisal.DevCashflow?.SetCalcSignal();
        }

        


        [DependsOn(nameof(NetPresentValueOfNetRentMinusLoan))]
        [Affects(nameof(UnitNpvNetRentMinusLoan))]
        public void CalculateUnitNpvNetRentMinusLoan()
        {
            UnitNpvNetRentMinusLoan.SetValue(NetPresentValueOfNetRentMinusLoan.GetValue());
        }

        [DependsOn(nameof(NetPresentValueOfNetRent))]
        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(NPVAssetValue))]
        [Affects(nameof(UnitNpvNetRentPlusCapValMinusLoan))]
        public void CalculateUnitNpvNetRentPlusCapValMinusLoan()
        {
            UnitNpvNetRentPlusCapValMinusLoan.SetValue(NetPresentValueOfNetRent.GetValue() + NPVAssetValue.GetValue() - AllocatedOpeningLoanIncSales);
        }

        [DependsOn(nameof(UnitNPVDiscountRate))]
        [DependsOn(nameof(NetRentList))]
        [DependsOn(nameof(DiscountPeriod))]
        [Affects(nameof(NetPresentValueOfNetRent))]
        public void CalculateNetPresentValueOfNetRent()
        {
            // With no net rent entries the stored value is left unchanged instead of being set to
            // 0.
            if (NetRentList != null && NetRentList.Count > 0)
                NetPresentValueOfNetRent.SetValue(GetNetPresentValueOfNetRent(year: null, rate: null));
        }

        public decimal GetNetPresentValueOfNetRent(int? year = default, decimal? rate = default)
        {
            if (NetRentList != null && NetRentList.Count > 0)
            {
                // The first entry's date is used as the starting date for discounting the net
                // rent.
                DateTime firstRentReceiptDate = this.NetRentList.First().Key;
                return GetNPVOfNetRent(firstRentReceiptDate, year, rate);
            }
            return 0;
        }

        [DependsOn(nameof(UnitNPVDiscountRate))]
        [DependsOn(nameof(NetRentList))]
        [DependsOn(nameof(DiscountPeriod))]
        [Affects(nameof(NPVSinkingFund))]
        public void CalculateNPVSinkingFund()
        {
            //calc monthly sinking fund amounts
            int months = 12;
            // Monthly sinking fund amounts keyed and ordered by date, running from the handover
            // date for DiscountPeriod years.
            SortedDictionary<DateTime, decimal> monthlySinkingFund = new SortedDictionary<DateTime, decimal>();
            DateTime npvStartDate = this.HandoverDate.GetValue();
            // This zero at handover is overwritten by the first month's amount once the loop runs.
            // It remains only when DiscountPeriod is 0.
            monthlySinkingFund[npvStartDate] = 0;

            DateTime currentItemDate = npvStartDate;
            // The end date is fixed from the handover date before any start-date shift below.
            DateTime npvEndDate = npvStartDate.AddYears((int)this.DiscountPeriod.GetValue());
            if (this.Appraisal.TennantPaysAtEndOfMonth.GetValue())
            {
                // When tenants pay at month end, only the start date passed to FastNPV moves back
                // a month; the amounts keep their dates.
                npvStartDate = npvStartDate.AddMonths(-1);
            }
            for (byte i = 1; i <= this.DiscountPeriod.GetValue(); i++)
            {
                // Each year's major repairs are spread evenly over its 12 months, so 2,400 gives
                // 200 per month. A null value becomes 0.
                decimal? sinkingFundAmount = GetMajorRepairsForYear(i) / months;
                for (byte month = 0; month < 12; month++)
                {
                    monthlySinkingFund[currentItemDate] = sinkingFundAmount ?? 0;
                    currentItemDate = currentItemDate.AddMonths(1);
                }
            }
            //calculate npv of sinking fund
            decimal npvOfSinkingFund = FinancialCalculations.Cashflow.FastNPV(UnitNPVDiscountRate.GetValue() ?? 0m, npvStartDate, npvEndDate, monthlySinkingFund);
            NPVSinkingFund.SetValue(npvOfSinkingFund);
        }


        [DependsOn(nameof(NetPresentValueOfNetRent))]
        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(InitialSales))]
        [Affects(nameof(NetPresentValueOfNetRentMinusLoan))]
        public void CalculateNetPresentValueOfNetRentMinusLoan()
        {
            // Net rent NPV less the opening loan including sales, with no asset value added,
            // unlike UnitNpvNetRentPlusCapValMinusLoan.
            NetPresentValueOfNetRentMinusLoan.SetValue(NetPresentValueOfNetRent.GetValue() - AllocatedOpeningLoanIncSales);
        }

        [DependsOn(nameof(NetRentList))]
        [DependsOn(nameof(AllocatedOpeningLoan))]
        [DependsOn(nameof(HandoverAmount))]
        [DependsOn(nameof(Units))]
        [DependsOn(nameof(DiscountPeriod))]
        [DependsOn(nameof(NPVAssetValue))]
        [DependsOn(nameof(NetPresentValue))]
        [Affects(nameof(UnitIRR))]
        [ExternalDependency(ExternalDependency.Sources.ParentQuestions, DataLinkEnum.Questions.ConWholeLifeDiscountRate)]
        public void CalculateUnitIRR()
        {
            UnitIRR.SetValue(CalculateIRR());
        }

        [Affects(nameof(UnitIRRRank))]
        public void CalculateUnitIRRRank()
        {
            // The IRR ranks dictionary is built for the appraisal on first request only, in the
            // same way as the NPV ranks.
            if (this.Appraisal.IRRRanks == null)
            {
                this.Appraisal.CalculateIRRRanks();
            }
            Guid id = this.ID.GetValue();
            // A unit missing from the ranks gets a null rank.
            if (this.Appraisal.IRRRanks.ContainsKey(id))
                this.UnitIRRRank.SetValue(this.Appraisal.IRRRanks[id]);
            else
                this.UnitIRRRank.SetValue(default(int?));
        }

        [DependsOn(nameof(UnitIRR))]
        [DependsOn(nameof(HandOverOffset))]
        [Affects(nameof(UnitIRRAtSchemeHandover))]
        public void CalculateUnitIRRAtSchemeHandover()
        {
            // The IRR is recalculated with the cashflow shifted back by the handover offset.
            UnitIRRAtSchemeHandover.SetValue(CalculateIRR(offset: -(int)this.HandOverOffset));
        }


        [DependsOn(nameof(DrabetroProductTypeObject))]
        public void DRABETROProductTypeChanged()
        {
            Interfaces.IProductType productType = DrabetroProductTypeObject.GetValue();
            if (productType != null)
            {
                // The type's name is copied unless it is "Other", compared case-insensitively,
                // while the product type is not valid.
                if (!Converter.IsEquivalentTo(productType.ptName, "Other", StringComparison.InvariantCultureIgnoreCase) || IsValidProductType.GetValue())
                {
                    this.DrabetroProductType.SetValue(productType.ptName);
                }
                // Product types marked as not for sale force the outset sales share to zero.
                if (productType.ptSale == false)
                {
                    this.SalesPercentAtOutset.SetValue(decimal.Zero);
                }
            }
        }

        [DependsOn(nameof(Commercial))]
        [DependsOn(nameof(DrabetroProductType))]
        [Affects(nameof(DrabetroProductTypeObject))]
        [ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.ConProductType)]
        public void CalculateDrabetroProductTypeObject()
        {
            // With an empty name the object lookup is skipped, but the validity check and the
            // sales percent recalculation below still run.
            if (!string.IsNullOrEmpty(DrabetroProductType.GetValue()))
            {
                Interfaces.IProductType currentProductType = DrabetroProductTypeObject.GetValue();
                Interfaces.IProductType newProductType = cProValBase.AllProductData[""];

                foreach (Interfaces.IProductType productType in cProValBase.AllProductData.Values)
                {
                    // Names match case-insensitively and the first match wins.
                    if (Converter.IsEquivalentTo(productType.ptName, DrabetroProductType.GetValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        newProductType = productType;
                        // On a case-only mismatch the stored name is rewritten to the catalogue's
                        // exact spelling. It first passes through an empty value with
                        // notification, then takes the exact name.
                        if (productType.ptName != DrabetroProductType.GetValue())
                        {
                            DrabetroProductType.SetValue(string.Empty, notify: true);
                            DrabetroProductType.SetValue(productType.ptName);
                        }
                        break;
                    }
                }

                // The object is replaced only when the product type ID differs, or when either
                // side is null.
                if (currentProductType == null || newProductType == null || currentProductType.ptID != newProductType.ptID)
                {
                    DrabetroProductTypeObject.SetValue(newProductType);
                }
            }

            // A unit left without a product type object is marked invalid.
            if (DrabetroProductTypeObject.GetValue() == null)
            {
                IsValid.SetValue(false);
            }
            // Sales percent at outset is recalculated after every run, including when the name was
            // empty.
            this.CalculateSalesPercentAtOutset();
        }
    }
}
