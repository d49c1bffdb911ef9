using System;
using System.Collections.Generic;
using System.Linq;
using DRABETRO.BL.Core;
using DRABETRO.BL.Core.Parity;
using Interfaces;
using Landscape;
using FinancialCalculations;
using ProValCashflow;
using ConfigurationSettings;
using Newtonsoft.Json.Linq;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        #region Inflation

        /// <summary>
        /// When a fixed asset value is given, it is scaled by the unsold share and inflated at its
        /// own rate. Otherwise the inflated unsold market equity is used.
        /// </summary>
        internal decimal InflatedRemainingAssetValue(byte year) 
        {
            if (!AssetValueAtYear1.GetValue().HasValue)
                return GetInflatedUnsoldEquityAtStartOfYear(year);

            // AssetValueAtYear1 has a value on this path, so fixedEquity always has one too.
            decimal? fixedEquity = (AssetValueAtYear1.GetValue() * GetUnsoldEquityShare(year, false));

            fixedEquity = Appraisal.Inflate(fixedEquity.Value, AssetValueInflationRate.GetValue(), (short)year);

            return fixedEquity.GetValueOrDefault();
        }

        #endregion

        #region Rents

        /// <summary>Gets the weekly rent cap for each unit.</summary>
        /// <returns>The rounded weekly rent cap, or null when it does not apply.</returns>
        /// <remarks>
        /// This function will:
        /// 1. Return null for commercial units, units without a local authority, Jan99 value or bedrooms.
        /// 2. Use the unit's own rent cap when no rent capper is available.
        /// 3. Otherwise get the rent cap for the bedroom count and funding year, adjusted to the weeks per year.
        /// </remarks>
        internal decimal? GetRentCapPerUnitPerWeek()
        {
            if (Commercial.GetValue() || Appraisal.LocalAuthority == null || Appraisal.LocalAuthority.HC_Code == 0
                || Jan99Value.IsNothing() || this.Bedrooms.GetValue() == 0)
                return null;

            // This is a ratio, not a week count. 52.18 / 52 ≈ 1.0035, so a weekly cap of 100.00
            // becomes 100.35.
            var weeksPerYear = Converter.Divide(52.18M, (decimal)Appraisal.WeeksPerYear);

            try
            {
                IRentCaps rentCapper = Appraisal.RentCapper;
                if (rentCapper == null)
                    return RentCap.GetValue();

                // Bedsits are looked up as zero bedrooms.
                var rentCap = weeksPerYear * rentCapper.GetRentCap((byte)(IsBedsit.GetValue() ? 0 : Bedrooms.GetValue()), (short)this.FundingYearEnd).AsDecimal();

                // Math.Round on decimal defaults to rounding halves to even.
                return rentCap != null ? Math.Round(rentCap.Value, 2) : (decimal?)null;
            }
            catch (Exception ex)
            {
                // Any failure while looking up the cap is logged and treated as no cap.
                Converter.WriteToLog(() => ex.ToString());
                return null;
            }
        }


        /// <summary>
        /// Gets the target rent per unit per week.
        /// </summary>
        internal decimal? GetTargetRentPerUnitPerWeek()
        {
            return Converter.Divide(GetTargetRentPerUnitPerYear(), Appraisal.WeeksPerYear.GetValue());
        }
        /// <summary>
        /// Get manual99 value for a particular year.
        /// </summary>
        /// <param name="hcCode">The HA Code</param>
        /// <param name="fundingYearEnd">The year</param>
        /// <returns>The earning for the year</returns>
        public static decimal? GetManual99Earnings(short hcCode, short fundingYearEnd)
        {
            try
            {
                // This returns the first record for the code whose year range covers the funding
                // year, where a null or zero end year means open-ended. No match gives null.
                foreach (ILocalAuthority localAuthority in cProValBase.AllLocalAuthorityData.Values
                    .Where(data => data.laCode == hcCode))
                {
                    //there may be more than one for a given year in this list. This assumes that they are in ascending start year order
                    //which is required by montage as well
                    if (localAuthority.laStartYear <= fundingYearEnd
                        && (localAuthority.laEndYear == null
                            || localAuthority.laEndYear == 0
                            || localAuthority.laEndYear.Value >= fundingYearEnd))
                        return localAuthority.laEarnings.AsDecimal();
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Converter.WriteToLog(() => {
                    return $"Error getting earnings for {hcCode} - {fundingYearEnd}" ;
                });
            }
            return null;
        }

        /// <summary>
        /// Up to 2007 the weight stops rising at 1.1 from four extra bedrooms; later years rise to
        /// 1.4 from six. Negative counts take the default.
        /// </summary>
        public static decimal GetBedroomMultiplier(short additionalBedrooms, short year)
        {
            if (year <= 2007)
                switch (additionalBedrooms)
                {
                    case 0:
                        return 0.8M;
                    case 1:
                        return 0.9M;
                    case 2:
                        return 1.0M;
                    case 3:
                        return 1.05M;
                    default:
                        return 1.1M;
                }

            switch (additionalBedrooms)
            {
                case 0:
                    return 0.8M;
                case 1:
                    return 0.9M;
                case 2:
                    return 1.0M;
                case 3:
                    return 1.1M;
                case 4:
                    return 1.2M;
                case 5:
                    return 1.3M;
                default:
                    return 1.4M;
            }
        }

        private decimal? GetTargetRentPerUnitPerYear()
        {
            if (Commercial.GetValue() || Appraisal.LocalAuthority == null || Appraisal.LocalAuthority.HC_Code == 0
                || Jan99Value.GetValue() == null
                || Jan99Value.GetValue() == 0
                || Bedrooms.GetValue() == 0)
            {
                return null;
            }
            // Units sold outright at outset, and product types that are not rented, get no target
            // rent.
            if (SalesPercentAtOutset.GetValue() == 1 || DrabetroProductTypeObject.GetValue() == null || !DrabetroProductTypeObject.GetValue().ptRented)
            {
                return null;
            }
            short HAcode = Appraisal.LocalAuthority != null ? (short)Appraisal.LocalAuthority.HC_Code : (short)0;
            short bedrooms = (short)(IsBedsit.GetValue() ? 0 : Bedrooms.GetValue());

            return GetTargetRentPerUnitPerYear(HandoverDate.GetValue(), HAcode, bedrooms, Jan99Value.GetValue().Value, this.DeflationExemption.GetValue(), (decimal)Appraisal.WeeksPerYear);
        }


        public static decimal? GetTargetRentPerUnitPerYear(DateTime handoverDate, short hcCode, short extraBedrooms, decimal jan99Value, DeflationExemptionStatus exemption, decimal weeksPerYear)
        {
            // The funding year ends in March, so April onwards counts toward the next year. May
            // 2020 gives 2021, and February 2020 gives 2020.
            return GetTargetRentPerUnitPerYear((short)(handoverDate.Year + (handoverDate.Month > 3 ? 1 : 0)), hcCode, extraBedrooms, jan99Value, exemption, weeksPerYear);
        }

        public static decimal? GetTargetRentPerUnitPerYear(short year, short hcCode, short extraBedrooms, decimal jan99Value, DeflationExemptionStatus exemption, decimal weeksPerYear)
        {
            decimal? earnings = GetManual99Earnings(hcCode, year);
            // A missing or zero earnings record gives no target rent.
            if (earnings.GetValueOrDefault() == 0)
            {
                return null;
            }
            var bedroomWeight = GetBedroomMultiplier(extraBedrooms, year);
            return GetTargetRentPerUnitPerYear(year, earnings.Value, bedroomWeight, jan99Value, exemption, weeksPerYear);
        }

        public static decimal? GetTargetRentPerUnitPerYear(short year, decimal earnings, decimal bedroomWeight, decimal jan99Value, DeflationExemptionStatus exemption, decimal weeksPerYear)
        {
            var inflations = cProValBase.TargetRentInflations;
            // The exemption status picks which inflation table is indexed by year.
            switch (exemption)
            {
                case DeflationExemptionStatus.Partial:
                    inflations = cProValBase.PartiallyExemptTargetRentInflations;
                    break;
                case DeflationExemptionStatus.Exempt:
                    inflations = cProValBase.ExemptTargetRentInflations;
                    break;
            }
            decimal inflationRate = (decimal)inflations[year];

            // The target rent is weighted 70% on earnings relative to 316.40 and 30% on the Jan99
            // value relative to 49,750, both on a 53.50 base. Earnings of 316.40, weight 1, 49,750
            // and inflation 1 give 53.50 a week.
            var adjustedManual99AndBedroomEarnings = bedroomWeight * (earnings / 316.40M) * 53.50M * 0.7M;
            var adjustedJan99Value = jan99Value / 49750M * 53.50M * 0.3M;

            var result = (adjustedManual99AndBedroomEarnings + adjustedJan99Value) * inflationRate;
            // This is weekly to yearly at 52.18 weeks, so 53.50 becomes 2,791.63. The per-week
            // getter divides by the appraisal's weeks per year.
            result = result * 52.18m;
            return result;
        }

        #endregion

        #region Unsold as Asset

        internal decimal GetUnsoldEquity(byte year)
        {
            // A missing market value counts as zero.
            return GetUnsoldEquityShare(year, ignoreSalesOffset: false) * MarketValue.GetValue().GetValueOrDefault();
        }

        private decimal GetInflatedUnsoldEquity(byte salesYear,short inflationYear)
        {
            decimal inflatedUnsoldEquity = GetUnsoldEquity(salesYear);
            // The rate is the commercial or residential market sales rate, depending on the unit.
            return Inflate(inflatedUnsoldEquity, Commercial.GetValue()?InflatableItems.CommercialMarketSalesValues: InflatableItems.ResidentialMarketSalesValues, inflationYear);
        }

        internal decimal GetInflatedUnsoldEquityAtStartOfYear(byte year)
        {
            return GetInflatedUnsoldEquity(year, year);
        }

        internal decimal GetInflatedUnsoldEquityAtEndOfYear(byte year)
        {
            // The end of a year is the start of the next, so the same sales-year share is inflated
            // one year further.
            return GetInflatedUnsoldEquity(year, (short)(year + 1));
        }
        #endregion

        #region Inflation
        /// <summary>
        /// Inflates the a value from the first LA handover to a Calc year. Optionally 
        /// </summary>
        /// <param name="valueToInflate">The value to inflate.</param>
        /// <param name="category">The category to apply for the appropriate inflation rate.</param>
        /// <param name="year">The calculation year the value is to be inflated to.</param>
        /// <returns>The inflated value</returns>
        public decimal Inflate(decimal valueToInflate, InflatableItems category, short year)
        {
            // With first-handover inflation, the calc year moves on by whole years of handover
            // offset, so an 18-month offset adds 1. Years of 255 and above are not shifted.
            short calcYear = year;
            short rateYear = 1; //first year should start inflationg after the anchor year unless the category is key items, which default to the unithandover date.
            if (Appraisal.UseFirstHandoverForInflation && year < byte.MaxValue)
            {
                calcYear += (short)(this.HandOverOffset.GetValue() / 12);
                // Unlike the from/to overload, market sales values keep rate year 1 here, and only
                // the calc year moves.
                if (!ShouldInflateInitialValue(ShouldAnchorRents(), category))
                    rateYear += (short)(this.HandOverOffset.GetValue() / 12);
            }

            return Appraisal.Inflate(valueToInflate, category, rateYear, calcYear, this);
        }

        /// <summary>
        /// This returns true for key items when rents are not anchored, and always for market sales
        /// values.
        /// </summary>
        private bool ShouldInflateInitialValue(bool anchorRentToUnithandover, InflatableItems category)
        {
            if (!anchorRentToUnithandover && category == InflatableItems.KeyItems)
                return true; //manuals are always anchored to unit handover, so can use the sales handover.

            if (category == InflatableItems.ResidentialMarketSalesValues
                || category == InflatableItems.CommercialMarketSalesValues)
                return true;

            return false;
        }


        /// <summary>
        /// Inflates the a value from the first LA handover to a Calc year. Optionally 
        /// </summary>
        /// <param name="valueToInflate">The value to inflate.</param>
        /// <param name="category">The category to apply for the appropriate inflation rate.</param>
        /// <param name="year">The year to start inflating from. The first level of inflation application with the rate will be from this year.</param>
        /// <param name="to">The calculation year the value is to be inflated to.</param>
        /// <returns>The inflated value</returns>
        public decimal Inflate(decimal valueToInflate, InflatableItems category, short from, short to)
        {
            short calcYear = to;
            short rateYear = from;
            if (Appraisal.UseFirstHandoverForInflation && from < byte.MaxValue)
            {
                calcYear += (short)(this.HandOverOffset.GetValue() / 12);
                // Here the rate year shifts for every category except key items on unanchored
                // rents, and market sales values are included.
                if (ShouldAnchorRents() || category != InflatableItems.KeyItems)
                    rateYear += (short)(this.HandOverOffset.GetValue() / 12);
            }
            return Appraisal.Inflate(valueToInflate, category, rateYear, calcYear, this);
        }


        /// <summary>
        /// Applies inflation to value using the inflation rate for the calculation year, then inflates to calculation year + 1.
        /// </summary>
        /// <param name="valueToInflate">The value to inflate.</param>
        /// <param name="category">The category to apply for the appropriate inflation rate.</param>
        /// <param name="year">The calculation year the value is to be "copied" from.</param>
        /// <returns>The value inflated by the rate for calc year, inflated to the next calc year.</returns>
        public decimal InflateOnce(decimal valueToInflate, InflatableItems category, short from)
        {
            // The rate year and target year move together, so exactly one year of inflation is
            // applied. For example, from 3 with a 24-month offset inflates from year 5 to 6.
            short yearToUse = from;
            if (Appraisal.UseFirstHandoverForInflation && from < byte.MaxValue)
            {
                yearToUse += (short)(HandOverOffset.GetValue() / 12);
            }
            return Appraisal.Inflate(valueToInflate, category, yearToUse, (short)(yearToUse + 1), this);
        }

        #endregion

        #region Staircasing
        //================================================================================
        // Specifies changes which require the sales and rents be recalculated:
        // - type of investment (Equity Share, Fixed Profit, Rent Variation)
        // - dates of unit handover, first sale, sales period end and handover
        // - percentage of equity sold
        // - repayment method (repayment or repayment/interest only)
        // - staircasing percent and start date
        [DependsOn(6120)]
        [DependsOn(6132)]
        [DependsOn(6136)]
        [DependsOn(6135)]
        [DependsOn(6134)]
        [DependsOn(6133)]
        [DependsOn(6002)]
        [DependsOn(6271)]
        public void ResetEquityShareList()
        {
            // The share cache is emptied and refilled for every year under its lock. The capital
            // receipt, staircasing and rent lists are rebuilt only after that.
            lock (unsoldEquityShares)
            {
                unsoldEquityShares.Clear();
                for (byte i = 0; i < Helper.MAX_LTCF_YEARS; i++)
                {
                    GetUnsoldEquityShare(year: i, ignoreSalesOffset: false);
                }
            }
            CalculateCapitalReceiptList();
            CalculateStaircasingList();
            CalculateRentList();
        }

        /// <summary>
        /// Tells you what of the property has not been sold
        /// </summary>
        /// <param name="year">The sales year</param>
        /// <param name="ignoreSalesOffset">If true, will return the holding which is being leased for development, even though it will be sold later.</param>
        /// <returns>The proportion which as at start of the year has not been sold.</returns>
        internal decimal GetUnsoldEquityShare(byte year, bool ignoreSalesOffset)
        {
            // With a deferred sale everything is unsold up to the first sale year. When the sales
            // offset is ignored, that year is brought forward by whole years of occupancy offset.
            // Without deferral, years before the first sale hold the equity left after the outset
            // sale.
            if (this.DeferInitialSaleYears.GetValue() > 0)
            {
                if (year <= YearOfFirstSale - (ignoreSalesOffset ? OccupancyOffset.GetValue() / 12 : 0))
                {
                    return 1M;
                }
            }
            else if (!ignoreSalesOffset)
            { 
                if (year < YearOfFirstSale)
                {
                    return 1M - SalesPercentAtOutset.GetValue();
                }
            }
            // Years past the cache repeat the last cached year by recursing one year at a time.
            if (year >= unsoldEquityShares.Length)
                return GetUnsoldEquityShare((byte)(year - 1), ignoreSalesOffset);

            decimal? equityShare = unsoldEquityShares[year];
            if (equityShare != null)
                return equityShare.Value;

            decimal q = 0m;
            // The checks run in a fixed order: a sell-all year wins, then before the start, then
            // after the end, then linear staircasing. For example, a 25% outset sale with 10% a
            // year from year 2 gives year 5 as 1 - (3 × 10% + 25%) = 45%.
            if (StaircasingSellAtEndOfYear.GetValue() != null && StaircasingSellAtEndOfYear.GetValue() > 0 && year > StaircasingSellAtEndOfYear.GetValue())
                q = 0m;
            else if (StaircasingStartInYear.GetValue() == null || year <= StaircasingStartInYear.GetValue())
                q = 1m - SalesPercentAtOutset.GetValue();
            else if (year > StaircasingEndInYear.GetValue())
                q = 1m - (StaircasingMaximumEquityPercentToBeSold.GetValue() ?? SalesPercentAtOutset.GetValue());
            else
            {
                q = 1m - ((year - StaircasingStartInYear.GetValue().Value) * StaircasingPercentPerYear.GetValue() + SalesPercentAtOutset.GetValue());
            }
            // Only values computed here reach the cache; the early returns above are not cached.
            unsoldEquityShares[year] = q;
            return q;
        }

        internal decimal GetStaircasingReceipts(byte year)
        {
            // Receipts are priced at the market value inflated to year + 1, and a zero percent
            // gives zero receipts.
            var staircasingPercent = GetStaircasingPercent(year);
            return staircasingPercent != default ?
                staircasingPercent * GetInflatedMarketValueForYear((byte)(year + 1)) : 0m;
        }
        internal decimal GetStaircasingPercent(byte year)
        {
            // The percent applies from the start year to the end year inclusive, unless a sell-all
            // year is set at or before this year. A null start year makes the comparison false,
            // which gives zero.
            if (year >= StaircasingStartInYear.GetValue()
                && year <= StaircasingEndInYear.GetValue()
                && (StaircasingSellAtEndOfYear.GetValue() == null || StaircasingSellAtEndOfYear.GetValue() == 0 || StaircasingSellAtEndOfYear.GetValue() > year))
            {
                return StaircasingPercentPerYear.GetValue();
            }

            return 0m;
        }
        #endregion

        #region NPV
        /// <summary>
        /// Discounting uses a 365.2425-day year, so 1,100 at 10% over 365.2425 days gives 1,000. A
        /// rate at or below -100% gives zero. With allowInflation false, days below 1 are returned
        /// undiscounted; otherwise negative days grow the amount.
        /// </summary>
        public static decimal DiscountDays(decimal amount, decimal annualRate, double days, bool allowInflation = true)
        {
            if (!allowInflation && days < 1)
                return amount;

            if (annualRate <= -1)
                return 0;

            return amount / ((decimal)Math.Pow((double)(1 + annualRate), days / 365.2425));
        }

        /// <summary>
        /// Months are turned into fractional years, so 6 months at 21% divides by 1.1. Negative
        /// months grow the amount.
        /// </summary>
        public static decimal DiscountMonths(decimal amount, decimal annualRate, int months)
        {
            if (months == 0)
                return amount;

            if (annualRate <= -1)
                return 0;

            return amount / ((decimal)Math.Pow((double)(1 + annualRate), months / 12.0));
        }
        public static decimal DiscountYears(decimal amount, decimal annualRate, int years)
        {
            if (years == 0)
                return amount;

            if (annualRate <= -1)
                return 0;

            return amount / ((decimal)Math.Pow((double)(1 + annualRate), years));
        }

        /// <summary>
        /// Gets the NPV of net rent and breakevenYear.
        /// </summary>
        /// <param name="present">The time the NPV is to be calculated from.</param>
        /// <param name="years">The number of years to be included in the calculation.</param>
        /// <param name="rate">The discount rate to use.</param>
        /// <returns>The NPV value of the unit accounting for net rent and reset capital receipts.</returns>
        public decimal GetNPVOfNetRent(DateTime? date, int? years = default, decimal? rate = default)
        {
            // Unset arguments fall back to the unit's discount period, its NPV discount rate (zero
            // if none) and its NPV start date.
            int discountPeriod = years ?? DiscountPeriod.GetValue();
            decimal discountRate = rate ?? UnitNPVDiscountRate.GetValue().GetValueOrDefault();
            DateTime present = date ?? NpvStartDate.GetValue();
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                return GetNPVOfNetRentFromCashflow(present, discountPeriod, discountRate);
            }
            return GetNPVOfNetRentFromNetRentList(present, discountPeriod, discountRate);
        }

        public decimal GetNPVOfNetRentFromCashflow(DateTime date, int years, decimal rate) 
        {
            return Cashflow.GetNpvOfNetRentOnly(rate, date, years, Appraisal.TennantPaysAtEndOfMonth);
        }

        public decimal GetNPVOfNetRentFromNetRentList(DateTime date, int years, decimal rate)
        {
            decimal npv = 0.0M;
            SortedDictionary<DateTime, decimal> netRenList = this.NetRentList;
            // A missing or empty list returns zero and leaves NPVBreakevenDate unchanged.
            if (netRenList != null && netRenList.Count > 0)
            {
                if (netRenList.Count == 0)
                {
                    npv = 0;
                    NPVBreakevenDate.SetValue(default);
                }
                else
                {
                    npv = FinancialCalculations.Cashflow.FastNpvWithBreakeven(rate, date.AddMonths(Appraisal.TennantPaysAtEndOfMonth ? -1 : 0), date.AddYears(years).AddMonths(0), netRenList, AllocatedOpeningLoanIncSales, out DateTime? breakevenDate);
                    NPVBreakevenDate.SetValue(breakevenDate);
                }
            }
            return npv;
        }
        /// <summary>
        /// Gets the IRR of net rent.
        /// </summary>
        /// <param name="present">The time the NPV is to be calculated from.</param>
        /// <param name="years">The number of years to be included in the calculation.</param>
        /// <returns>The IRR value of the unit accounting for net rent and reset capital receipts.</returns>
        public decimal? GetIRR(DateTime present, int discountPeriodyears, decimal inflatedAssetValue)
        {
            // The bracket widens symmetrically through ±0.05, 0.1, 0.2, 0.4, 0.8 and 1.6. A failed
            // or errored attempt just moves on to the next width.
            decimal max = 0.025M;
            while (max < 1)
            {
                try
                {
                    var potentialTop = max * 2;
                    max = potentialTop;
                    var irr = GetIRR(present, discountPeriodyears, inflatedAssetValue, -potentialTop, potentialTop);
                    if (irr != null)
                        return irr;
                }
                catch (OverflowException)
                {
                    //Asserting false instead of swallowing the exception just results in horrible pop-ups
                }
                catch (Exception)
                {
                    //Asserting false instead of swallowing the exception just results in horrible pop-ups
                }
            }
            return null;
        }



        /// <summary>
        /// This is a secant search between two rates, where an NPV within 0.5 of zero counts as a
        /// root. It gives up after 23 steps, when a rate passes ±2 or MaxIRR, or when both NPVs are
        /// equal.
        /// </summary>
        private decimal? GetIRR(DateTime present, int discountPeriodyears, decimal inflatedAssetValue, decimal min, decimal max)
        {
            try
            {
                decimal x1_npv, x2_npv, x1 = min, x2 = max;
                if (cBusinessAppraisal.MaxIRR < Math.Abs(x1))
                    return null;

                x1_npv = Cashflow.GetNpv(x1, present, discountPeriodyears, inflatedAssetValue, Appraisal.TennantPaysAtEndOfMonth);

                if (Math.Abs(x1_npv) < 0.5M)
                {
                    return x1;
                }
                if (cBusinessAppraisal.MaxIRR < Math.Abs(x2))
                    return null;

                x2_npv = Cashflow.GetNpv(x2, present, discountPeriodyears, inflatedAssetValue, Appraisal.TennantPaysAtEndOfMonth);

                if (Math.Abs(x2_npv) < 0.5M)
                {
                    return x2;
                }
                int maxIter = 24;

                while (--maxIter > 0 && x2_npv != x1_npv)
                {
                    if (Math.Abs(x1) > 2 || Math.Abs(x2) > 2)
                    {
                        break;
                    }
                    decimal dm = (x2_npv - x1_npv);
                    if (dm == 0)
                        return null;
                    // x2 - x1  So fx is calculating Slope of the Line
                    // x2*f1 - x1*f2 = c which is what b is. So x == y = m (x - x1) + c
                    var dx = (x2 - x1);
                    // fx is the fraction of the way from x1 to x2 where the line crosses zero, so
                    // NPVs of 10 and -30 give 0.25.
                    var fx = -x1_npv / dm;

                    var x = fx * dx + x1;

                    if (cBusinessAppraisal.MaxIRR < Math.Abs(x))
                        return null;

                    var x_npv = Cashflow.GetNpv(x, present, discountPeriodyears, inflatedAssetValue, Appraisal.TennantPaysAtEndOfMonth);

                    if (Math.Abs(x_npv) < 0.5M)
                    {
                        return x;
                    }
                    // A crossing in the lower half of the bracket replaces x2; otherwise it
                    // replaces x1.
                    if (fx < 0.5m)
                        //line is horizontal, or going down. ie in the wrong direction
                    {
                        x2_npv = x_npv; x2 = x;
                    }
                    else
                    {
                        x1 = x; x1_npv = x_npv;
                    }
                }
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }
        internal decimal GetInflatedAssetValue()
        {
         // The inflated value is the year-1 asset value inflated over the discount period plus the
         // residual value, with a missing asset value counting as zero.
         return  Appraisal.Inflate(AssetValueAtYear1.GetValue().GetValueOrDefault(), AssetValueInflationRate.GetValue(), (short) DiscountPeriod.GetValue()) + ResidualValue.GetValue();
        }

        /// <summary>
        /// Calculates the IRR of unit net income over the discount period.
        /// </summary>
        /// <returns>Returns the IRR, or null when it cannot be calculated.</returns>
        public decimal? CalculateIRR(int offset = 0)
        {
            // Zero or missing units gives no IRR.
            if (Units.GetValue().GetValueOrDefault() == 0)
                return null;
            var today = NpvStartDate.GetValue();
            if (today.Year < 2000) //InitialBreakEven(1) - every year before this is incomplete
                return null;

            decimal inflatedAssetValue = GetInflatedAssetValue();
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                return GetIRR(today.AddMonths(offset), (int)DiscountPeriod, inflatedAssetValue);
            }

            return CalculateIRRFromNetRentList(offset, inflatedAssetValue);
        }

        decimal? CalculateIRRFromNetRentList(int offset, decimal inflatedAssetValue)
        {
            decimal? irr = null;
            SortedDictionary<DateTime, decimal> netRenList = this.NetRentList;
            if (netRenList != null && netRenList.Count > 0)
            {
                SortedDictionary<DateTime, decimal> capRecList = this.CapitalReceiptList;
                // The window ends the day after handover plus the discount period, shifted by
                // offset months.
                DateTime date = this.HandoverDate.GetValue().AddYears(this.DiscountPeriod.GetValue()).AddMonths(offset).AddDays(1);
                //Assuming that the values start dates are on 1st day ,end dates on last day of month and there is no leap year with month of february
                var cashflow = new FinancialCalculations.Cashflow();
                cashflow.Merge(netRenList, date, 1, Appraisal.TennantPaysAtEndOfMonth ? new TimeSpan(30, 0, 0, 0) : new TimeSpan?());
                cashflow.Merge(capRecList, date, 1);
                cashflow.AddFlow(HandoverDate.GetValue(), - 1 * AllocatedOpeningLoanIncSales);
                cashflow.AddFlow(date.AddDays(-1), inflatedAssetValue);
                cashflow.AddFlow(HandoverDate.GetValue().AddMonths(offset), 0);
                irr = cashflow.IRR(HandoverDate.GetValue().AddMonths(offset), date);
            }
            // A result of decimal.MaxValue or MinValue, or any rate beyond ±MaxIRR, gives null.
            if (irr == decimal.MaxValue || irr == decimal.MinValue)
            {
                return null;
            }
            else if (irr > cBusinessAppraisal.MaxIRR || irr < -cBusinessAppraisal.MaxIRR)
            {
                return null;
            }

            return irr;
        }

        [DependsOn(6208)]
        [DependsOn(6210)]
        [DependsOn(6057)]
        [DependsOn(6014)]
        [Affects(5532)]
        public void CalculateNPVBreakevenYear()
        {
            // The cashflow path sets the year directly; the list path sets it inside
            // GetNPVBreakeven.
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                NPVBreakevenYear.SetValue(cUnitSummaryData.GetNPVBreakevenFromUnitCashflows(new List<cUnitType>() { this }, HandoverDate.GetValue()));
            }
            else
            {
                GetNPVBreakeven(0);
            }
        }

        /// <summary>
        /// Zero or missing units gives null and leaves the stored breakeven values unchanged.
        /// </summary>
        public DateTime? GetNPVBreakeven(int offset)
        {
            if (Units.GetValue().GetValueOrDefault() == 0)
                return null;
            HandoverDate.GetValue();

            DateTime? breakevenDate = null;
            SortedDictionary<DateTime, decimal> netRenList = this.NetRentList;
            // The unit handover date is taken as the Start Date for valuation
            if (netRenList != null && netRenList.Count > 0)
            {
                if (netRenList.Count == 0)
                {
                    return null;
                }

                SortedDictionary<DateTime, decimal> capRecList = CapitalReceiptList;

                // Flows run to MAX_LTCF_YEARS after handover, not just the discount period.
                DateTime date = HandoverDate.GetValue().AddYears(Helper.MAX_LTCF_YEARS);
                var cashflow = new FinancialCalculations.Cashflow();
                cashflow.Merge(netRenList, date, 1);
                cashflow.Merge(capRecList, date, 1);
                cashflow.AddFlow(HandoverDate.GetValue().AddMonths(offset), 0);
                decimal running_npv = 0;
                short yearIndex = 1;
                decimal discountRate = UnitNPVDiscountRate.GetValue().GetValueOrDefault();
                var npvList = FinancialCalculations.Cashflow.DiscountCashflow(discountRate, HandoverDate.GetValue(), null, cashflow.Flows);
                
                if (npvList != null)
                    foreach (var flow in npvList.Flows)
                    {
                        // The year index counts 365.2425-day years from handover, including the
                        // first day. A flow on the handover date is year 1, and one 365 days later
                        // is year 2.
                        yearIndex = (short)Math.Ceiling(((flow.Key - HandoverDate.GetValue()).Days + 1) / 365.2425);
                        // The asset value is inflated at its own rate minus the discount rate over
                        // yearIndex - 1 years.
                        decimal inflatedAssetValue =
                            Appraisal.Inflate(this.AssetValueAtYear1.GetValue().GetValueOrDefault(), this.AssetValueInflationRate.GetValue()-UnitNPVDiscountRate.GetValue().GetValueOrDefault(), (short)(yearIndex - 1));
                        inflatedAssetValue += this.ResidualValue.GetValue() ;
                        running_npv += flow.Value;
                        // Breakeven is the first discounted flow at which the running NPV plus
                        // asset value exceeds the opening loan. When no flow reaches it, both
                        // stored values are cleared.
                        if ((running_npv + inflatedAssetValue) > AllocatedOpeningLoanIncSales)
                        {
                            breakevenDate = flow.Key;
                            NPVBreakevenDate.SetValue(breakevenDate);
                            NPVBreakevenYear.SetValue((int)yearIndex);
                            return breakevenDate;
                        }
                    }
                NPVBreakevenDate.SetValue(null);
                NPVBreakevenYear.SetValue(null);
            }
            return breakevenDate;
        }
        #endregion

        internal decimal GetCostRent(byte year, bool includeServiceCosts = false)
        {
            var offset = GetYear1MonthsOffset();
            // Annuity units take the year's annuity payment when the long-term cashflow covers
            // that year. Otherwise the cost is one year of interest on the opening loan at the
            // year-1 rate.
            var loanCost = IsAnnuityRepaymentMethod && LTCF.InternalItemsCount > year ? LTCF.GetLongTermYear(year, offset).GetAnnuityPayment()
                : AllocatedOpeningLoanIncSales * GetLoanRate(1);  //interest and principal are key items, but rate is not.
            var outgoings = GetAllowanceForYear(year, Allowances.ManagingAgent)
                + GetAllowanceForYear(year, Allowances.RSLManagement)
                + GetAllowanceForYear(year, Allowances.Maintenence)
                + GetAllowanceForYear(year, Allowances.ReinstatementCost)
                + GetAllowanceForYear(year, Allowances.OtherAllowance)
                + GetAllowanceForYear(year, Allowances.MajorRepairs)
                + GetAllowanceForYear(year, Allowances.Voids)
                + (includeServiceCosts ? GetAllowanceForYear(year, Allowances.ServicesCost) : 0);

            return Math.Max(0, loanCost + outgoings); // Cannot have negative outgoings, so this must account for Rent Reviews interest floor.
        }

        public int GetYear1MonthsOffset()
        {
            // This is the appraisal's year-1 offset plus this unit's handover offset, both in
            // months.
            return Appraisal.GetYear1MonthsOffset() + HandOverOffset.GetValue();
        }

        public int GetHandoverOffset()
        {
            return HandOverOffset.GetValue();
        }
    }
}
