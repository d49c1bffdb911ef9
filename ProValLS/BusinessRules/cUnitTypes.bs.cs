/*
 * Builds a unit type's dated capital receipts and monthly sales streams, then pushes those streams
 * into the unit's Cashflow. The capital receipt calculation spreads or lumps initial sales and
 * adds any ground rent sale. It also adds staircasing receipts net of set-aside, a final sale of
 * unsold equity, and this unit's share of the appraisal's other capital receipts. From the sales
 * proportions it then derives remaining and inflated value streams. A separate method rebuilds
 * only the staircasing receipts, normalising its year fields. The net rent list adds each year's
 * allowances per payment onto the rent list from the occupancy date, and two dump methods log
 * lists and allowance totals.
 */
using Interfaces;
using ProValCashflow;
using FinancialCalculations;
using System;
using DRABETRO.BL.Core;
using LandscapeHelper;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using static System.Converter;

//parent class cPreviewUnitType
namespace ProValLS.BusinessRules
{
    /// <remarks>
    /// Derived class from preview class logic for ProVal 5.4
    /// </remarks>
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        /// <summary>
        /// Rebuilds CapitalReceiptList from scratch on each call. It fills the monthly streams in
        /// salesStreams in a fixed order: initial sales, ground rent sale, staircasing, staircasing
        /// sell-off, other capital receipts, then value streams. The later steps add into
        /// salesProportionStream and capitalReceiptsStream[0], so they rely on the earlier writes
        /// and on the reset at the start.
        /// </summary>
        [DependsOn(nameof(SafeUnits))]
        [DependsOn(nameof(DiscountPeriod))]
        [DependsOn(nameof(SalesPerMonth))]
        [DependsOn(nameof(SalesPercentAtOutset))]
        [DependsOn(nameof(DeferInitialSaleYears))]
        [DependsOn(nameof(TotalSubsidy))]
        [DependsOn(nameof(DeferInitialSaleYears))]
        [DependsOn(nameof(TotalSubsidy))]
        [DependsOn(nameof(InitialSales))]
        [DependsOn(nameof(HandoverDate))]
        [DependsOn(nameof(MarketValue))]
        [DependsOn(nameof(StaircasingSellAtEndOfYear))]
        [DependsOn(nameof(StaircasingStartInYear))]
        [DependsOn(nameof(StaircasingEndInYear))]
        [DependsOn(nameof(Appraisal.InflateSetAside))]
        [DependsOn(nameof(GroundRentsSoldAtEndOfYearX))]
        [DependsOn(nameof(MonthsBetweenFirstAndLastSale))]
        [DependsOn(nameof(PercentOfLoanToSetAside))]
        [Affects(nameof(CapitalReceiptList))]
        public void CalculateCapitalReceiptList()
        {
            // Inputs are read once into locals so the same values feed both the checksum and every
            // step below.
            System.DateTime handoverDate = HandoverDate;
            decimal salesPerMonth = SalesPerMonth;
            int units = SafeUnits;
            int deferInitialSaleYears = DeferInitialSaleYears;
            int occupancyOffset = OccupancyOffset;
            // An occupancy offset beyond 12 * MAX_LTCF_YEARS months is treated as no offset.
            // GetOccupancyDate applies the same rule.
            if (occupancyOffset > 12 * Helper.MAX_LTCF_YEARS)
                occupancyOffset = 0;
            decimal initialSales = InitialSales;
            byte yearOfFirstSale = YearOfFirstSale;
            // The cap keeps the discount period at most MAX_LTCF_YEARS - 1; here the value only
            // enters the checksum.
            int discountPeriod = Math.Min(DiscountPeriod, Helper.MAX_LTCF_YEARS - 1);
            bool inflateSetAside = Appraisal.InflateSetAside;
            decimal percentForSetAside = PercentOfLoanToSetAside;
            decimal salesPercentAtOutset = SalesPercentAtOutset;
            decimal totalSubsidy = TotalSubsidy;
            decimal? marketValue = MarketValue;
            // This runs before any stream is written because later steps add into
            // salesProportionStream and capitalReceiptsStream[0] with +=.
            ClearSalesStreams();
            // The handover date is formatted as day-month-year, so only its date part, not its
            // time of day, changes the checksum.
            var hash = GetChecksum(
                handoverDate.ToString("dd-MM-yyyy"),
                salesPerMonth,
                units,
                deferInitialSaleYears,
                occupancyOffset,
                initialSales,
                yearOfFirstSale,
                discountPeriod,
                inflateSetAside,
                percentForSetAside,
                salesPercentAtOutset,
                totalSubsidy,
                marketValue
            );
            _hashCalculateCapitalReceiptList = hash;
            // Receipts go into a new list that replaces CapitalReceiptList only at the end.
            SortedListOfTimedDecimals cReceiptsList = new SortedListOfTimedDecimals();
            // There are three cases. A positive monthly sales rate spreads the initial sale over
            // months. With no rate but a deferral or occupancy offset, the sale comes as one lump.
            // Otherwise only the inflated month-one sales are written at InitialSaleOffset.
            if (salesPerMonth > 0)
            {
                // count starts at 1
                for (int count = 1, i = 0; i < units; )
                {
                    // Units sold this month are the cumulative floor of rate × months, capped at
                    // units, minus those already sold. With 10 units at 3 per month that gives 3,
                    // 3, 3, 1. At 1.5 per month it gives 1, 2, 1, 2, and so on.
                    int salesThisMonth = (int)Math.Min(units,Math.Floor(salesPerMonth*count))-i;
                    i += salesThisMonth;
                    // Example: one deferred year, a 3-month occupancy offset and the first month
                    // (count 1) give 12 + 3 + 0 = 15 months after InitialSaleOffset.
                    int saleMonthOffset = deferInitialSaleYears * 12 + occupancyOffset + count - 1 + Appraisal.InitialSaleOffset;
                    // When the offset falls outside the stream, nothing is written, but count
                    // still advances and those units stay counted in i.
                    if (saleMonthOffset >= Appraisal.InitialSaleOffset && saleMonthOffset < salesStreams.initialSalesStream.Length) // initial sale offset is 1 month deferral plus 1 year re 30 year bias
                    {
                        // The month's amount is the full initial sale prorated by units sold this
                        // month. It uses GetSales for the first sale year when sales are deferred,
                        // else InitialSales. Example: 1,000,000 with 3 of 10 units sold gives
                        // 300,000.
                        decimal amount = (deferInitialSaleYears > 0 ? GetSales(yearOfFirstSale, true) : initialSales) * (salesThisMonth) / units;
                        salesStreams.initialSalesStream[saleMonthOffset] = amount;
                        decimal percentAtOutset = (salesPercentAtOutset==1)?1:salesPercentAtOutset;
                        // Each month carries its share of the outset percentage, so months that
                        // all land in the stream sum to salesPercentAtOutset.
                        decimal actualpercent = percentAtOutset * (salesThisMonth) / units;
                        salesStreams.salesProportionStream[saleMonthOffset] = actualpercent;
                        // Dated receipts are only listed when the cashflow is not combined, and
                        // only for months after InitialSaleOffset. A sale at exactly
                        // InitialSaleOffset reaches the streams but not the list.
                        if (!Appraisal.ShowCombinedCashflow && saleMonthOffset > Appraisal.InitialSaleOffset)
                        {
                            // The receipt date is the handover date plus the months past
                            // InitialSaleOffset, for example handover + 15 months in the case
                            // above.
                            cReceiptsList.Add(handoverDate. AddMonths(saleMonthOffset - Appraisal.InitialSaleOffset), amount);
                        }
                    }
                    count++;
                }
            }
            else if (deferInitialSaleYears > 0 || occupancyOffset > 0)
            {
                // The lump sale lands at the deferral plus occupancy offset with no month index
                // added.
                int saleMonthOffset = deferInitialSaleYears * 12 + occupancyOffset + Appraisal.InitialSaleOffset;
                if (saleMonthOffset > 0 && saleMonthOffset < salesStreams.initialSalesStream.Length)
                {
                    int? sellAtEndOfYear = StaircasingSellAtEndOfYear.GetValue();
                    // The lump is only booked when no staircasing sell year is set or the sell
                    // year comes after the deferral. The deferral counts whole years of occupancy
                    // offset, so 2 deferred years with an 18-month offset gives 2 + 1 = 3, and a
                    // sell year of 3 suppresses the lump.
                    if (sellAtEndOfYear == null || sellAtEndOfYear == 0 || sellAtEndOfYear > deferInitialSaleYears + occupancyOffset / 12)
                    { // For Court cases the capital is received at the occupancy start 
                        decimal initialSalesAmount = GetSales(yearOfFirstSale, true); // Initial sales for formula based YearOfFirstSale
                        // This receipt is listed whether or not the cashflow is combined, dated by
                        // deferral years then occupancy months.
                        cReceiptsList.Add(handoverDate.AddYears(deferInitialSaleYears).AddMonths(occupancyOffset), initialSalesAmount);
                        salesStreams.initialSalesStream[saleMonthOffset] = initialSalesAmount;
                        salesStreams.salesProportionStream[saleMonthOffset] = salesPercentAtOutset;
                    }
                }
            }
            else
            {
                // The commercial setting picks a yield-based inflation item, otherwise an
                // earnings-based one; the same choice reappears for the value streams below.
                InflatableItems type = (Commercial
                    ? InflatableItems.ExitValueYieldUpToFirstMarketSale
                    : InflatableItems.ExitValueEarningsUpToFirstMarketSale
                );
                decimal inflatedMonth1Sales = Inflate(Month1Sales, type, 1);
                salesStreams.initialSalesStream[Appraisal.InitialSaleOffset] = inflatedMonth1Sales;
                salesStreams.salesProportionStream[Appraisal.InitialSaleOffset] = salesPercentAtOutset;
            }

            // A ground rent sale year below 1 is written back to the property as null, so later
            // calls also see no sale.
            if (GroundRentsSoldAtEndOfYearX < 1)
                GroundRentsSoldAtEndOfYearX.SetValue(null);
            if (GroundRentsSoldAtEndOfYearX.GetValue() != null)
            {
                // The sale lands in the last month of year X, for example year 5 gives month
                // offset 5 × 12 + 11 = 71.
                int groundRentSaleMonthOffset = ((int)GroundRentsSoldAtEndOfYearX.GetValue() * 12) + 11;
                if (groundRentSaleMonthOffset < salesStreams.groundRentSalesStream.Length)
                {
                    // A null capitalised ground rent sale is booked as zero rather than skipped.
                    decimal amount = CapitalisedGroundRentSales ?? 0.0M;
                    // The receipt is dated the day before the X-th anniversary of handover.
                    DateTime receiptDate = handoverDate.AddYears((int)GroundRentsSoldAtEndOfYearX.GetValue()).AddDays(-1);
                    cReceiptsList.TryAdd(receiptDate, amount);
                    salesStreams.groundRentSalesStream[groundRentSaleMonthOffset] = amount;
                }
            }
            // A start year below 1 is cleared on the property itself, which also disables
            // staircasing here.
            if (StaircasingStartInYear < 1)
                StaircasingStartInYear.SetValue(null);
            if (SalesPercentAtOutset < 1)
            { // there are only staircasing amounts for residential and not 100%
                // Here both start and end years must be set; unlike CalculateStaircasingList there
                // are no defaults.
                if (StaircasingStartInYear.GetValue() != null && StaircasingEndInYear.GetValue() != null)
                {
                    for (int year = (int)StaircasingStartInYear.GetValue(); year <= StaircasingEndInYear.GetValue(); year++)
                    {
                        // Example: year 3 maps to month offset 36 + InitialSaleOffset - 1, the
                        // last month of that year counted from InitialSaleOffset.
                        int staircasingMonthOffset = (year * 12) + Appraisal.InitialSaleOffset - 1;

                        // The proportion is added whenever the offset fits salesProportionStream.
                        // The receipt itself needs the separate staircasingStream range check
                        // below, including offset > 0.
                        if (salesStreams.salesProportionStream.Length > staircasingMonthOffset)
                        {
                            // This uses += because the sell-year step below can add its equity
                            // share at the same month offset.
                            salesStreams.salesProportionStream[staircasingMonthOffset] += GetStaircasingPercent((byte)year);
                            DateTime receiptDate = handoverDate.AddYears(year).AddDays(-1);
                            decimal amount = GetStaircasingReceipts((byte)year);
                            // From the sell year on, the yearly staircasing receipt is zero, since
                            // the unsold equity is taken as one amount in the sell-year step.
                            if (StaircasingSellAtEndOfYear.GetValue() != null && year >= StaircasingSellAtEndOfYear.GetValue())
                            {
                                amount = 0;
                            }
                            if (staircasingMonthOffset > 0 && staircasingMonthOffset < salesStreams.staircasingStream.Length)
                            {
                                decimal setAside = 0.0M;
                                // With inflation, the set-aside is percent × (amount / (1 -
                                // outset)) × (subsidy / market value). Example: 0.5 × (10,000 /
                                // 0.75) × (30,000 / 200,000) = 1,000. If either quotient from
                                // Helper.Divide is null, the set-aside is zero.
                                if (inflateSetAside)
                                {
                                    decimal newpercent = percentForSetAside;
                                    decimal? newpercentNonNeg;
                                    decimal? denom = Helper.Divide(amount, (decimal)(1 - salesPercentAtOutset));
                                    if (denom == null)
                                        newpercentNonNeg = null;
                                    else
                                        newpercentNonNeg = newpercent * denom;
                                    decimal newpercentNonnegative = newpercentNonNeg ?? 0;
                                    decimal? div = Helper.Divide(totalSubsidy, marketValue);
                                    decimal? setB;
                                    if (div == null)
                                        setB = null;
                                    else
                                        setB = newpercentNonnegative * div;
                                    setAside = setB ?? 0;
                                }
                                else
                                {
                                    // Without inflation, the set-aside is percent × (staircased
                                    // share / (1 - outset)) × subsidy. Example: 0.5 × (0.1 / 0.75)
                                    // × 30,000 = 2,000, with a null quotient counted as zero.
                                    setAside = percentForSetAside * ((Helper.Divide(GetStaircasingPercent((byte)year), (decimal)(1 - salesPercentAtOutset))) ?? 0) * totalSubsidy;
                                }
                                // The listed receipt is net of set-aside, while the streams keep
                                // the gross amount and the set-aside, as a negative, apart.
                                cReceiptsList.TryAdd(receiptDate, amount - setAside);
                                salesStreams.staircasingStream[staircasingMonthOffset] = amount;
                                salesStreams.setAsideStream[staircasingMonthOffset] = -setAside;
                            }
                        }
                    }
                }
            }
            if (StaircasingSellAtEndOfYear < 1)
                StaircasingSellAtEndOfYear.SetValue(null);
            if (StaircasingSellAtEndOfYear.GetValue() != null)
            {
                // The sell-off uses the same month formula as the staircasing years, so its equity
                // share adds to any proportion already there.
                int sellStaircasingMonthOffset = ((int)StaircasingSellAtEndOfYear.GetValue() * 12) + Appraisal.InitialSaleOffset - 1;
                if (sellStaircasingMonthOffset > 0 && sellStaircasingMonthOffset < salesStreams.staircasingStream.Length)
                {
                    decimal setAside = 0.0M;
                    byte sellYear = (byte)StaircasingSellAtEndOfYear.GetValue();
                    // The sale amount is the inflated unsold equity at the end of the sell year,
                    // and the equity share is the proportion removed from the value stream.
                    decimal availableEquityAtHandover = GetInflatedUnsoldEquityAtEndOfYear(sellYear);
                    decimal equityShare = GetUnsoldEquityShare(sellYear, false);
                    // The set-aside follows the two staircasing formulas, with the available
                    // equity in place of the yearly amount and the unsold equity share in place of
                    // the staircased share.
                    if (inflateSetAside)
                    {
                        decimal newpercent = percentForSetAside;
                        decimal? newpercentNonNeg;
                        decimal? denom = Helper.Divide(availableEquityAtHandover,(decimal)(1 - salesPercentAtOutset));
                        if (denom == null)
                            newpercentNonNeg = null;
                        else
                            newpercentNonNeg = newpercent * denom;
                        decimal newpercentNonnegative = newpercentNonNeg ?? 0;
                        decimal? div = Helper.Divide(totalSubsidy, marketValue);
                        decimal? setB;
                        if (div == null)
                            setB = null;
                        else
                            setB = newpercentNonnegative * div;
                        setAside = setB ?? 0;
                    }
                    else
                    {
                        decimal? div = Helper.Divide(equityShare,(decimal)(1 - salesPercentAtOutset));
                        setAside = percentForSetAside *(div ?? 0) * totalSubsidy;
                    }

                    // The net sale receipt is dated the day before the sell-year anniversary of
                    // handover.
                    cReceiptsList.TryAdd(handoverDate.AddYears(sellYear).AddDays(-1), availableEquityAtHandover - setAside);
                    salesStreams.salesProportionStream[sellStaircasingMonthOffset] += equityShare;
                    salesStreams.staircasingStream[sellStaircasingMonthOffset] = availableEquityAtHandover;
                    salesStreams.setAsideStream[sellStaircasingMonthOffset] = -setAside;
                }
            }

            //---------------------------------------------------------------------
            //to handle multiple capital receipts, call them 1,2,3,4 etc
            CalculateOtherCapitalReceiptsList();

            // The loop reads the list that CalculateOtherCapitalReceiptsList has just rebuilt, so
            // that call must come first.
            foreach (var year in OtherCapitalReceiptsList)
            {
                decimal add = year.Value.GetValue() ?? 0.0M;

                if (add != 0)
                {
                    // Entries with a zero value are skipped. Each one is dated Year years after
                    // handover, less HandOverOffset months, less one day, and is listed even when
                    // its month falls outside the stream.
                    cReceiptsList.TryAdd(handoverDate.AddYears(year.Year.GetValue()).AddMonths(-HandOverOffset.GetValue()).AddDays(-1), add);
                    // Example: year 2 with a HandOverOffset of 3 lands at month 24 - 3 = 21.
                    int monthOffset = (year.Year.GetValue() * 12) - HandOverOffset.GetValue();
                    if (monthOffset >= 0 && monthOffset < salesStreams.capitalReceiptsStream.Length)
                        salesStreams.capitalReceiptsStream[monthOffset] = year.Value.GetValue() ?? 0.0M;
                }
            }

            if (Appraisal.ShowCombinedCashflow)
            {
                // In a combined cashflow, the loan adjustment and additional capital contribution
                // are added at month 0, on top of anything already there.
                salesStreams.capitalReceiptsStream[0] += LoanAdjustment.GetValue() + AdditionalCapitalContribution.GetValue();
            }

            var type1 = (Commercial
                ? InflatableItems.ExitValueYieldUpToFirstMarketSale
                : InflatableItems.ExitValueEarningsUpToFirstMarketSale
            );

            // The value stream is the market value left after each month's sales. Example: 200,000
            // with 25% sold at outset drops to 150,000 from that month onwards.
            decimal value = marketValue ?? 0.0M;
            decimal inflatedValue = marketValue ?? 0.0M;
            for (int i = 0; i < salesStreams.valueStream.Length; i++)
            {
                value = value -  ((marketValue ?? 0.0M) * salesStreams.salesProportionStream[i]);

                salesStreams.valueStream[i] = value;
                // The year index truncates, so months 0–11 inflate at year 0 and months 12–23 at
                // year 1.
                inflatedValue = Inflate(value, type1, (short)(i / 12));

                salesStreams.inflatedValueStream[i] = inflatedValue;
            }
            // The finished list is assigned before RecalcDependents so dependents read the new
            // receipts.
            CapitalReceiptList = cReceiptsList;

            RecalcDependents(nameof(CapitalReceiptList));
            //set receipts in cashflow
            var milestone = Appraisal.DevCashflow.Milestones["FH"].Months;
            // A missing FH milestone month count defaults to 1. Example: HandOverOffset 6 with 4
            // milestone months places the receipts from month 6 + 4 - 1 = 9.
            var x = milestone.GetValue() ?? 1;
            Cashflow.SetReceipts(salesStreams, HandOverOffset + x - 1);
        }

        /// <summary>
        /// Builds StaircasingList, which holds only the yearly staircasing receipts and any
        /// sell-off, each net of set-aside using the same formulas as CalculateCapitalReceiptList.
        /// It writes normalised start, end and sell years back to their properties. It touches no
        /// sales stream and no cashflow.
        /// </summary>
        [DependsOn(nameof(SafeUnits))]
        [DependsOn(nameof(DiscountPeriod))]
        [DependsOn(nameof(SalesPercentAtOutset))]
        [DependsOn(nameof(TotalSubsidy))]
        [DependsOn(nameof(MarketValue))]
        [DependsOn(nameof(StaircasingSellAtEndOfYear))]
        [DependsOn(nameof(StaircasingStartInYear))]
        [DependsOn(nameof(StaircasingEndInYear))]
        [DependsOn(nameof(Appraisal.InflateSetAside))]
        [DependsOn(nameof(PercentOfLoanToSetAside))]
        [Affects(nameof(CapitalReceiptList))]
        public void CalculateStaircasingList()
        {
            var handoverDate = HandoverDate.GetValue();
            var units = SafeUnits;
            var occupancyOffset = OccupancyOffset.GetValue();
            var discountPeriod = DiscountPeriod.GetValue();
            var inflateSetAside = Appraisal.InflateSetAside.GetValue();
            var percentForSetAside = PercentOfLoanToSetAside.GetValue();
            var totalSubsidy = TotalSubsidy.GetValue();
            var marketValue = MarketValue.GetValue();
            decimal salesPercentAtOutset = this.SalesPercentAtOutset;
            var hash = GetChecksum(
                handoverDate.ToString("dd-MM-yyyy"),
                units,
                occupancyOffset,
                discountPeriod,
                inflateSetAside,
                percentForSetAside,
                totalSubsidy,
                marketValue);

            _hashCalculateStaircasingReceiptList = hash;
            SortedListOfTimedDecimals sReceiptsList = new SortedListOfTimedDecimals();
            // use defaults for start year - default is 1
            handoverDate = HandoverDate.GetValue();
            var handoverYear = handoverDate.Year;
            // Years are normalised before use, so a calendar-year value such as 2027 with handover
            // in 2024 becomes year 3.
            StaircasingStartInYear.SetValue(NormaliseStaircasingYear(StaircasingStartInYear.GetValue(), handoverYear));
            StaircasingEndInYear.SetValue(NormaliseStaircasingYear(StaircasingEndInYear.GetValue(), handoverYear));
            StaircasingSellAtEndOfYear.SetValue(NormaliseStaircasingYear(StaircasingSellAtEndOfYear.GetValue(), handoverYear));
            // A missing start year defaults to 1 and a missing end year to the discount period.
            // Every year in range gets an entry, even one worth zero.
            for (int year = StaircasingStartInYear.GetValue() ?? 1; year <= (StaircasingEndInYear.GetValue() ?? discountPeriod); year++)
            {
                DateTime receiptDate = handoverDate.AddYears(year).AddDays(-1);
                decimal amount = GetStaircasingReceipts((byte)year);
                // From the sell year on, the yearly amount is zero, matching the capital receipt
                // calculation.
                if (StaircasingSellAtEndOfYear.GetValue() != null && year >= StaircasingSellAtEndOfYear.GetValue())
                {
                    amount = 0;
                }
                decimal setAside;
                if (inflateSetAside)
                {
                    decimal newpercent = percentForSetAside;
                    var denom = Helper.Divide(amount, (decimal)(1 - salesPercentAtOutset));
                    decimal? newpercentNonNeg;
                    if (denom == null)
                        newpercentNonNeg = null;
                    else
                        newpercentNonNeg = newpercent * denom;
                    decimal newpercentNonnegative = newpercentNonNeg ?? 0;
                    var div = Helper.Divide(totalSubsidy, marketValue);
                    decimal? setB;
                    if (div == null)
                        setB = null;
                    else
                        setB = newpercentNonnegative * div;
                    setAside = setB ?? 0;
                }
                else
                {
                    setAside = percentForSetAside * ((Helper.Divide(GetStaircasingPercent((byte)year), (decimal)(1 - salesPercentAtOutset))) ?? 0) * totalSubsidy;
                }
                sReceiptsList.TryAdd(receiptDate, amount - setAside);
            }
            if (StaircasingSellAtEndOfYear < 1)
                StaircasingSellAtEndOfYear.SetValue(null);
            if (StaircasingSellAtEndOfYear.GetValue() != null)
            {
                decimal setAside;
                // The sell-off amount is the inflated unsold equity at the end of the sell year,
                // reduced by a set-aside worked as in the capital receipt calculation.
                decimal availableEquityAtHandover = GetInflatedUnsoldEquityAtEndOfYear((byte)StaircasingSellAtEndOfYear.GetValue());
                if (inflateSetAside)
                {
                    decimal newpercent = percentForSetAside;
                    var denom = Helper.Divide(availableEquityAtHandover,(decimal)(1 - salesPercentAtOutset));
                    decimal setB;
                    if (denom == null)
                        setB = 0;
                    else
                        setB = newpercent * denom ?? 0;
                    decimal? div = Helper.Divide(totalSubsidy, marketValue);
                    decimal? setA;
                    if (div == null)
                        setA = null;
                    else
                        setA = setB * div;
                    setAside = setA ?? 0;
                }
                else
                {
                    decimal? div = Helper.Divide(GetUnsoldEquityShare((byte)StaircasingSellAtEndOfYear.GetValue(), false),(decimal)( 1 - salesPercentAtOutset));
                    setAside = percentForSetAside *(div ?? 0) * totalSubsidy;
                }
                // The sell-off receipt is dated the day before the sell-year anniversary of
                // handover.
                sReceiptsList.TryAdd(handoverDate.AddYears((int)StaircasingSellAtEndOfYear.GetValue()).AddDays(-1), availableEquityAtHandover - setAside);
            }
            StaircasingList = sReceiptsList;
            // Dependents are notified only after StaircasingList has been replaced.
            RecalcDependents(nameof(StaircasingList));
        }

        /// <summary>
        /// Values below 1 become null. A value above MAX_LTCF_YEARS is read as a calendar year:
        /// below the handover year it becomes null, otherwise it becomes years since handover. Null
        /// passes through unchanged because comparisons with null are false.
        /// </summary>
        private static int? NormaliseStaircasingYear(int? staircasingYear, int handoverYear)
        {
            // Nullable value out of range => null
            if (staircasingYear < 1 || (staircasingYear > Helper.MAX_LTCF_YEARS && staircasingYear < handoverYear))
                staircasingYear = null;
            else if (staircasingYear > Helper.MAX_LTCF_YEARS)
                staircasingYear -= handoverYear;
            return staircasingYear;
        }

        /// <summary>
        /// Maps the appraisal's capital receipts onto this unit's yearly list by position: entry i
        /// of the list follows receipt i of the appraisal. Existing entries survive only when the
        /// counts match, or when the list has one extra entry and holds a MAX_LTCF_YEARS year;
        /// otherwise the list is cleared and rebuilt.
        /// </summary>
        [Affects(nameof(OtherCapitalReceiptsList))]
        public void CalculateOtherCapitalReceiptsList()
        {
            if(OtherCapitalReceiptsList == null)
            {
                // The list is created on first use, bound to its property and its data link
                // question.
                OtherCapitalReceiptsList = new ToYears(this, GetType().GetProperty(nameof(OtherCapitalReceiptsList)), (int)DataLinkEnum.Questions.UnitType_OtherCapitalReceiptsList);
            }
            // With no appraisal receipts, the list is emptied and nothing else runs.
            if (Appraisal.CapitalReceiptList == null)
            {
                OtherCapitalReceiptsList.Clear();
                return;
            }

            if (OtherCapitalReceiptsList.Count() != Appraisal.CapitalReceiptList.Count())
            {
                if (OtherCapitalReceiptsList.Count() != Appraisal.CapitalReceiptList.Count() + 1 || !OtherCapitalReceiptsList.ContainsToYear((short)Helper.MAX_LTCF_YEARS))
                {
                    OtherCapitalReceiptsList.Clear();
                }
            }
            cCapitalReceipt[] receiptList = Appraisal.CapitalReceiptList.ToArray();
            ToYear[] yearList = OtherCapitalReceiptsList.ToArray();

            foreach (var year in OtherCapitalReceiptsList)
            {
                // All values are zeroed before allocation, so each call recomputes amounts rather
                // than adding to last call's totals.
                year.Value.SetValue(0.0M);
            }
            foreach (var year in yearList)
            {
                year.Value.SetValue(0.0M);
            }

            for (int i = 0; i < Appraisal.CapitalReceiptList.Count(); i++)
            {
                var item = receiptList[i];
                decimal add = 0.0M;

                if (item != null)
                {
                    if (Applies(item.AppliesTo))
                    {
                        // Only receipts that apply to this unit contribute an allocation; the
                        // others keep their position with an amount of zero.
                        add = GetAllocation(item.Allocation.GetValue(), item.AppliesTo.GetValue(), item.AmountReceived.GetValue() ?? 0.0M);
                    }
                }
                // A null receipt falls back to year 1 with no amount.
                int year1 = item?.YearOfReceipt.GetValue() ?? 1;
                if (year1 < 1)
                {
                    year1 = 1;
                }
                else if (year1 > Helper.MAX_LTCF_YEARS)
                {
                    // A calendar year becomes a year index from the long-term cashflow start; for
                    // example, 2030 with a 2024 start gives 6.
                    year1 = year1 - Appraisal.LongTermCashflowStart.GetValue().Year;
                }
                // Skipped receipts still use up index i, so later receipts stay matched to their
                // positions.
                if (year1 < 0 || year1 > Helper.MAX_LTCF_YEARS)
                {
                    continue;
                }
                if (yearList.Count() > i)
                {
                    // this is already inserted
                    var ay = yearList[i];
                    ay.Year.SetValue((byte)year1);
                    // An existing entry at this position takes the receipt's year and, since
                    // values were zeroed above, its allocation.
                    ay.Value.SetValue(add + (ay.Value.GetValue() ?? 0.0M));
                }
                else
                {
                    // Receipts beyond the existing entries are added by year, so two in the same
                    // year accumulate.
                    OtherCapitalReceiptsList.SetValueForYear(year1, add + OtherCapitalReceiptsList.GetValueForYear(year1));
                }
            }
        }
        /// <summary>
        /// Calculate Capitalised Ground Rent
        /// </summary>
        [DependsOn(nameof(HandoverDate))]
        [DependsOn(nameof(GroundRentPA))]
        [DependsOn(nameof(GroundRentsSoldAtEndOfYearX))]
        [DependsOn(nameof(Appraisal.UseFirstHandoverForInflation))]
        [DependsOn(nameof(CapitalisedGroundRentYield))]
        [Affects(nameof(CapitalisedGroundRent))]
        public void CalculateCapitalisedGroundRent()
        {
            // The capitalised ground rent is set to the same value that the capital receipt
            // calculation books as the ground rent sale.
            CapitalisedGroundRent.SetValue(CapitalisedGroundRentSales);
        }
        // get the units/payment based upon the App settings
        private decimal PaymentsPerYear
        {
            get
            {
                // Payments per year are 12 when tenant payments are smoothed or the unit is
                // commercial, otherwise the appraisal's weeks per year.
                return (Appraisal.SmoothTennantPayments.GetValue() || Commercial.GetValue()) ? 12 : Appraisal.WeeksPerYear.GetValue();
            }
        }
        /// <summary>
        /// Returns the handover date moved by the occupancy offset, with an offset beyond 12 *
        /// MAX_LTCF_YEARS months treated as zero.
        /// </summary>
        private DateTime GetOccupancyDate()
        {
            int newOccupancyDate = OccupancyOffset;
            if (newOccupancyDate > 12 * Helper.MAX_LTCF_YEARS)
            {
                newOccupancyDate = 0;
            }
            var HandoverDate = this.HandoverDate.GetValue();
            return HandoverDate.AddMonths(newOccupancyDate);
        }
        /// <summary>
        /// parent method cPreviewUnitType.CalculateNetRentList
        /// The Net Rent List is the running total of Allowances less the rent list
        /// The Rent List defaults to commencing from Handover but might be less if there is a
        /// preceding breakpoint already added in the list.
        /// </summary>
        [DependsOn(nameof(SalesPerMonth))]
        [DependsOn(nameof(RentList))]
        [DependsOn(nameof(OccupancyOffset))]
        [Affects(nameof(NetRentList))]
        public void CalculateNetRentList()
        {
            // Without an appraisal, units, a long-term cashflow or a handover in 2000 or later,
            // the method returns and leaves NetRentList as it was.
            if (Appraisal == null || SafeUnits < 1 || Appraisal.GetLTCF() == null || HandoverDate == null || HandoverDate.GetValue().Year < 2000)
            {
                return;
            }

            // The rent list is rebuilt when it is empty or starts before handover.
            if (RentList == null || RentList.Count == 0 || RentList.First().Key < HandoverDate.GetValue())
            {
                CalculateRentList();
            }
            // Allowances are refreshed before getNetRentList reads them year by year.
            RecalculateAllowances(false);
            DateTime rentCommentsDate = HandoverDate;
            DateTime occupancyDate = GetOccupancyDate();
            try
            {
                // The checksum XORs the handover date, payments per year, occupancy date and every
                // rent entry. It is stored only when a rent list exists, and a failure here only
                // breaks in debug builds without stopping the calculation.
                int hash = rentCommentsDate.GetHashCode()
                    ^ PaymentsPerYear.GetHashCode()
                    ^ occupancyDate.GetHashCode()
                    ;
                if (RentList != null)
                {

                    foreach (KeyValuePair<DateTime, decimal> item in RentList)
                    {
                        hash ^= item.Key.GetHashCode();
                        hash ^= item.Value.GetHashCode();
                    }

                    _hashCalculateNetRentList = hash;
                }
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break(ex);
            }
            ClearNetRentLists();
            try
            {
                // An overflow while building the net list is written out and not rethrown.
                NetRentList = getNetRentList(rentCommentsDate, PaymentsPerYear, occupancyDate, RentList);
                CalculateNetRentListTimestamp();
            }
            catch (OverflowException e)
            {
                DRABETRO.BL.Core.HelperFuncs.Writeline(e);
            }
        }

        public string DumpRentList(bool isnet, int years)
        {
            // The shared builder is cleared first, so the returned text covers only this call.
            var sb = threadSafeStringBuilder;
            sb.Clear();
            for (int i = 0; i < years; i++)
            {
                if (isnet)
                {
                    // Each year prints the entry at index i × 12, so the list needs at least 12 ×
                    // (years - 1) + 1 entries.
                    string d = $"{i}: {NetRentList.ToArray()[i * 12]}";
                    WriteToLog(() => d);
                    sb.AppendFormat("{0}\n", d);
                }
                else
                {
                    string d = $"{i}: {RentList.ToArray()[i * 12]}";

                    WriteToLog(() => d);
                    sb.AppendFormat("{0}\n", d);
                }
            }

            return sb.ToString();
        }

        public string DumpAllowances(int years)
        {
            var sb = threadSafeStringBuilder;
            sb.Clear();
            for (int i = 0; i < years; i++)
            {
                // For each year, the total allowance is logged and then checked against a signed
                // sum of the individual allowances.
                string d = $"{i}: {totalAllowances[i]}";

                WriteToLog(() => d);
                sb.AppendFormat("{0}\n", d);
                decimal calcsum = 0;
                foreach (var b in (Allowances[])Enum.GetValues(typeof(Allowances)))
                {
                    // Service charges, ground rent and other income count as positive and every
                    // other allowance as negative. The ?? binds after the multiply, so a null
                    // allowance adds zero, and a mismatch with the total breaks in debug builds.
                    decimal mult = -1;
                    switch (b)
                    {
                        case Allowances.ServiceCharges:
                        case Allowances.GroundRent:
                        case Allowances.OtherIncome:
                            mult = 1;
                            break;
                    }
                    calcsum += mult * totalEachAllowance.GetAllowance(b)[i] ?? 0.0M;
                }
                if (calcsum != totalAllowances[i].GetValueOrDefault())
                {
                    DebugOnlyBase.Break();
                }
            }

            // Each allowance's name is then followed by its value for each year.
            foreach (var b in (Allowances[])Enum.GetValues(typeof(Allowances)))
            {
                var array = totalEachAllowance.GetAllowance(b);
                sb.Append(b.ToString());
                WriteToLog(() => b.ToString());
                for (int i = 0; i < years; i++)
                {
                    string d = $"{i}: {array[i]}";
                    WriteToLog(() => d);
                    sb.AppendFormat("{0}\n", d);
                }
            }
            return sb.ToString();
        }
        /// <param name="occupanceDate">For RentChange
        /// This is the new rent occupancy date being supplied to calculate the net rent list.</param>
        /// <param name="paymentsPerYear">For RentChange
        /// This is the new payments per year being supplied.</param>
        /// <returns>The net rent list is always pulled from one source.
        /// Parameters are exposed specifically so it can be called from the RentChange
        /// using logic with different parameters and still use the same business logic.
        /// Net rent list = time discounted receipts - allowances</returns>
        public DatedAmounts getNetRentList(DateTime startDate, decimal paymentsPerYear, DateTime occupanceDate, IDictionary<DateTime, decimal> rentList)
        {
            if (rentList == null)
            {
                return null;
            }
            // Walks the rent entries in enumeration order, grouping them by years since startDate.
            DatedAmounts allowanceList = new DatedAmounts();
            // The byte maximum starts yearOfRent off so that the first entry always opens a year
            // and sets the allowance.
            byte yearOfRent = 0xff;
            decimal allowance = 0.0M;
            int rentMonth = 0;
            foreach (KeyValuePair<DateTime, decimal> item in rentList)
            {
                byte y = (byte)startDate.YearsDifference(item.Key);
                // When the year changes and the year just ended had fewer entries than
                // paymentsPerYear, the missing payments' allowance is posted at year end. Example:
                // 9 of 12 entries at 100 each posts 300 on the day before the first anniversary,
                // added to any amount already on that date.
                if (y != yearOfRent)
                {
                    if (y > 0)
                    {
                        if (paymentsPerYear != rentMonth)
                        {
                            DateTime date = startDate.AddYears(y).AddDays(-1);
                            decimal r = allowance * (paymentsPerYear - rentMonth);
                            if (!allowanceList.ContainsKey(date))
                            {
                                allowanceList.Add(date, r);
                            }
                            else
                            {
                                allowanceList[date] += r;
                            }
                        }
                    }
                    yearOfRent = y;
                    // Each payment's allowance is the following year's total allowances divided by
                    // payments per year, with a null quotient treated as zero.
                    allowance = Helper.Divide(GetTotalAllowancesForYear((byte)(yearOfRent + 1)), paymentsPerYear)?? 0.0M;
                    rentMonth = 0;
                }

                rentMonth++;
                // Rents on or after the occupancy date carry the allowance, while earlier rents
                // pass through unchanged.
                if (item.Key >= occupanceDate)
                {
                    allowanceList.Add(item.Key, item.Value + allowance);
                }
                else
                {
                    allowanceList.Add(item.Key, item.Value);
                }
            }
            return allowanceList;
        }
    }
}
