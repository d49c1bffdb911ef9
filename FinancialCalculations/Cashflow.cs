/*
 * Holds dated amounts and computes discounted values, net present value, a breakeven date and an
 * internal rate of return over such schedules. Amounts that land on an existing date are summed,
 * both by AddFlow and by the Merge overloads. DiscountDays compounds the annual rate over a day
 * count divided by 365.2425, returning null on failure or the decimal extremes on overflow.
 * PresentValues applies it to every date, FastNPV sums those present values, and IRR calls FastNPV
 * repeatedly inside a secant search. Inflate and the rate converters are standalone helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FinancialCalculations
{
    public class Cashflow
    {
        /// <summary>
        /// Keys stay in ascending date order, and the Merge and NPV loops rely on that order when
        /// they stop at the first date past an end date.
        /// </summary>
        public SortedDictionary<DateTime, decimal> Flows { get; private set; }

        public Cashflow()
        {
            this.Flows = new SortedDictionary<DateTime, decimal>();
        }

        public Cashflow(Cashflow Rent, Cashflow MajorRepairs, Cashflow GroundRents, float VoidsAndBadDebts)
        {
        }

        /// <summary>
        /// Returns OVERFLOW_VALUE, which is null, whenever anything throws, so callers get either a
        /// decimal present value or null. A null from _DiscountDays makes val.Value throw here, so
        /// it also comes back as null.
        /// </summary>
        private static decimal? DiscountDays(decimal amount, decimal annualRate, double days)
        {
            decimal? val;
            try
            {
                val = _DiscountDays(amount, annualRate, days);

                if (val >= decimal.MaxValue) val =  decimal.MaxValue;
                else if (val <= decimal.MinValue) val =  decimal.MinValue;
                else val =  val.Value;
                return val;
            }
            catch
            {
                return OVERFLOW_VALUE;
            }
        }

        /// <summary>
        /// Divides amount by (1 + annualRate) raised to the day count in years. For example, 110 at
        /// 0.10 over 365 days gives a denominator just under 1.1 and a result just over 100.
        /// Negative days, for dates before the valuation date, give a denominator below 1 and grow
        /// the amount.
        /// </summary>
        private static decimal? _DiscountDays(decimal amount, decimal annualRate, double days)
        {
            try
            {
                // Callers pass whole-day counts, so only a flow on the valuation date itself is
                // left undiscounted.
                if (Math.Abs(days) < 1) return amount;
                // At exactly -1 the base of the power would be zero, giving a zero or infinite
                // denominator, so the rate is replaced by a value just above -1.
                if (annualRate == decimal.MinusOne) annualRate = new decimal(9999, 0, 0, true, 4);
                // Math.Pow works in double; a result too large for decimal makes this cast throw,
                // and the catch below saturates it.
                var denom = (decimal)Math.Pow((double)(decimal.One + annualRate), days / 365.2425);
                // A base near zero raised to a large positive power can round to zero, which
                // cannot be divided by, so null is returned.
                if (denom == decimal.Zero) return OVERFLOW_VALUE;
                return amount / denom;
            }
            catch
            {
                // Saturates by sign: a positive amount becomes decimal.MaxValue, and a zero or
                // negative amount becomes decimal.MinValue.
                return amount > decimal.Zero ? decimal.MaxValue : decimal.MinValue;
            }
        }
        // pv = rv / 1+R
        private static decimal? Discount(double discountRate, TimeFrame time, double deValue, int numPeriodsToDiscount)
        {
            try
            {
                double numTimePeriods = Convert.ToDouble(numPeriodsToDiscount) / (int) time;
                double value = deValue/Math.Pow(1 + (discountRate), numTimePeriods);
                if (double.IsNaN(value)) return OVERFLOW_VALUE;
                if (double.IsPositiveInfinity(value)) return decimal.MaxValue;
                if (double.IsNegativeInfinity(value)) return decimal.MinValue;
                if (value > 7.922816251426434E+28) return decimal.MaxValue;
                if (value < -7.922816251426434E+28) return decimal.MinValue;
                return Convert.ToDecimal(value);
            }
            catch
            {
                return OVERFLOW_VALUE;
            }
        }

        /// <summary>
        /// Keys match on the full DateTime, including time of day. Adding 50 and then -20 on the
        /// same instant leaves a single entry of 30.
        /// </summary>
        public void AddFlow(DateTime date, decimal amt)
        {
            if (Flows.ContainsKey(date)) Flows[date] += amt;
            else Flows.Add(date, amt);
        }

        /// <summary>
        /// Converts the yearly compound rate with a fractional power of 1 + rate, minus 1, computed
        /// in double, so the result has double rounding.
        /// </summary>
        public static decimal GetMonthlyRate(decimal yearlyRate) { return (decimal)(Math.Pow(1 + (double)yearlyRate, 0.08333333333333333D) - 1); }

        /// <summary>
        /// Get the adjusted rate from the Yearly input rate
        /// </summary>
        /// <param name="yearlyRate">input rate</param>
        public static decimal GetDailyRate(decimal yearlyRate) { return (decimal)GetDailyRate((double)yearlyRate); }
        /// <summary>
        /// A yearly rate below -1 makes Math.Pow return NaN, and the decimal overload's cast of NaN
        /// then throws.
        /// </summary>
        public static double GetDailyRate(double yearlyRate) { return Math.Pow(1 + yearlyRate, 0.002737907006988508D) - 1; }

        /// <summary>
        /// Grows value by annualRate, compounded once per inflationFrequency period, over the whole
        /// periods between the two dates. For example, Month at 0.12 from the 15th of a month to
        /// the 10th three months later counts 2 periods, giving value times 1.12 to the power 2/12,
        /// about 1.019 times value. A toDate before fromDate gives a negative count and shrinks the
        /// value.
        /// </summary>
        public static decimal Inflate(DateTime fromDate, DateTime toDate, decimal value,
            TimeFrame inflationFrequency, decimal annualRate)
        {
            decimal numberIntervals = 0;
            switch (inflationFrequency)
            {
                case TimeFrame.Day:
                    // Whole days, truncated toward zero.
                    numberIntervals = (toDate - fromDate).Days;
                    break;
                case TimeFrame.Week:
                    // Both dates are first moved to the Friday of their week, so for equal times
                    // of day the difference is a whole number of weeks.
                    numberIntervals = (toDate.ToEndWeekDate() - fromDate.ToEndWeekDate()).Days/7m;
                    break;
                case TimeFrame.Month:
                    numberIntervals = fromDate.MonthsDifference(toDate);
                    break;
                case TimeFrame.Year:
                    numberIntervals = fromDate.YearsDifference(toDate);
                    break;
            }
            // Each TimeFrame value is its number of periods per year, so 1 divided by it splits
            // the annual rate into a per-period rate; Pow goes through double.
            var PerTimeframe = (decimal.One + annualRate).Pow(decimal.One / (int)inflationFrequency) - decimal.One;
            var retVal = value * (decimal.One + PerTimeframe).Pow(numberIntervals);
            return retVal;
        }

        /// <summary>
        /// Sums every dated amount of data into this flow, adding on equal dates. Unlike the
        /// dictionary overloads, it has no null check and no end date.
        /// </summary>
        public void Merge(Cashflow data)
        {
            foreach (var cF in data.Flows)
            {
                if (Flows.ContainsKey(cF.Key))
                    Flows[cF.Key] += cF.Value;
                else
                    Flows.Add(cF.Key, cF.Value);
            }
        }

        /// <summary>
        /// Every entry is taken, because no date exceeds DateTime.MaxValue, and each is added at
        /// face value.
        /// </summary>
        public void Merge(SortedDictionary<DateTime, decimal> data)
        {
            Merge(data, DateTime.MaxValue, 1);
        }

        public void Merge(SortedDictionary<DateTime, decimal> data, DateTime endDate, int multiplier = 1)
        {
            Merge(data, endDate, multiplier, null);
        }

        /// <summary>
        /// Each date is shifted by offset before it is compared and stored. The input is ascending
        /// and every date gets the same shift, so the first shifted date past endDate means all
        /// later ones are past it too, and the loop can break. The multiplier scales each amount;
        /// for example, -1 subtracts data from this flow. A null data leaves the flow unchanged.
        /// </summary>
        public void Merge(SortedDictionary<DateTime, decimal> data, DateTime endDate, int multiplier, TimeSpan? offset)
        {
            if (data == null) return;
            foreach (var cF in data)
            {
                var flowDate = cF.Key;
                if (offset != null) flowDate += offset.Value;
                // A date equal to endDate is still included.
                if (!(flowDate <= endDate)) break;
                if (Flows.ContainsKey(flowDate))
                    Flows[flowDate] += cF.Value * multiplier;
                else
                    AddFlow(flowDate, cF.Value * multiplier);
            }
        }

        /// <summary>
        /// Builds a new dictionary with each amount replaced by its present value at date. It
        /// returns null if the input is null, if any discount fails, or if anything throws. Zero
        /// amounts are stored as zero without being discounted.
        /// </summary>
        public static SortedDictionary<DateTime, decimal> PresentValues(decimal discountRate, DateTime date,
            SortedDictionary<DateTime, decimal> futureCashflow)
        {
            SortedDictionary<DateTime, decimal> retVal = new SortedDictionary<DateTime, decimal>();

            try
            {
                if (futureCashflow == null) return null;
                // A zero rate returns the input dictionary itself rather than a copy, so changes
                // made to the result also change the caller's data.
                if (discountRate == decimal.Zero) return futureCashflow;
                foreach (var cFlow in futureCashflow)
                {
                    decimal? pv = decimal.Zero;
                    if (cFlow.Value != decimal.Zero)
                    {
                        // Whole days, truncated toward zero, and negative for flows dated before
                        // date.
                        pv = DiscountDays(cFlow.Value, discountRate, (cFlow.Key - date).Days);
                        if(pv==null)
                            return null; // overflow;
                    }
                    retVal[cFlow.Key] = pv.Value;
                }

                return retVal;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Sum of the cashflow values discounted at the annual rate, up to the end date if one is given.
        /// </summary>
        /// <param name="discountRate"></param>
        /// <param name="date"></param>
        /// <param name="endDate"></param>
        /// <param name="futureCashflow"></param>
        public static decimal FastNPV(decimal discountRate, DateTime date, DateTime? endDate,
            SortedDictionary<DateTime, decimal> futureCashflow)
        {
            // A failed discount is reported as an OverflowException rather than as a value.
            var dCFlow = PresentValues(discountRate, date, futureCashflow);
            if (dCFlow == null) throw new OverflowException("Unable to discount");
            try
            {
                decimal retVal = decimal.Zero;
                foreach (var item in dCFlow) //sum value for output
                {
                    // The end date is inclusive here; only keys strictly after it stop the sum.
                    if (endDate != null && item.Key > endDate.Value) break;
                    retVal += item.Value;
                }
                return retVal;
            }
            catch (Exception)
            {
                // Adding large present values can overflow decimal, and that is reported the same
                // way.
                throw new OverflowException("Unable to discount");
            }
        }
        /// <summary>
        /// Starts breakeven as null and lets the private overload set it to the first date whose
        /// cumulative present value exceeds breakevenValue.
        /// </summary>
        public static decimal FastNpvWithBreakeven(decimal discountRate, DateTime date, DateTime? endDate,
            SortedDictionary<DateTime, decimal> futureCashflow, decimal breakevenValue, out DateTime? breakeven)
        {
            breakeven = null;
            return FastNPV(discountRate, date, endDate, futureCashflow, breakevenValue, ref breakeven);
        }
        /// <summary>
        /// Keeps a running total over all dates in retValHolder. retVal takes that total as it
        /// stood just before the first date at or after endDate, so endDate itself is excluded. The
        /// loop continues past that point only while no breakeven date has been found. At rate
        /// zero, where present values equal the inputs, amounts -100, 60 and 60 with breakevenValue
        /// 0 give totals -100, -40 and 20, so breakeven is the third date and 20 is returned when
        /// there is no end date. A failed discount still throws, because that check sits outside
        /// the try.
        /// </summary>
        private static decimal FastNPV(decimal discountRate, DateTime date, DateTime? endDate,
            SortedDictionary<DateTime, decimal> futureCashflow, decimal breakevenValue, ref DateTime? breakeven)
        {
            var dCFlow = PresentValues(discountRate, date, futureCashflow);
            if (dCFlow == null) throw new OverflowException("Unable to discount");
            try
            {
                decimal retVal = decimal.Zero;
                decimal retValHolder = decimal.Zero;
                bool blnEndForecast = true;
                breakeven = null;
                foreach (var item in dCFlow) //sum value for output
                {
                    //this is at the start of the loop so that it can update results to include current value calculated.
                    if (blnEndForecast && endDate != null && item.Key >= endDate.Value)
                    {
                        // This branch runs once, at the first date that reaches endDate.
                        blnEndForecast = false;
                        retVal = retValHolder;
                        if (breakeven != null)
                            break;
                    }
                    if (item.Value != decimal.Zero)
                    {
                        decimal calcValue = item.Value;
                        try
                        {
                            //if infinity has been used as a discount amount signal that by returning positive or negative infinity
                            if (calcValue == decimal.MaxValue) return decimal.MaxValue;
                            else if (calcValue == decimal.MinValue) return decimal.MinValue;
                            // Adds only while both the running total and the new value lie within
                            // FLOOR..CEILING. Otherwise, if a breakeven date is known, it returns
                            // the total so far (retVal once past endDate); if not, it returns the
                            // decimal extreme with the same sign as the value.
                            if (retValHolder <= CEILING &&
                                (calcValue <= CEILING && retValHolder >= FLOOR) && calcValue >= FLOOR)
                                retValHolder += calcValue;
                            else return breakeven != null? blnEndForecast ? retValHolder : retVal : calcValue > decimal.Zero? decimal.MaxValue : decimal.MinValue;
                        }
                        catch (OverflowException)
                        {
                            return breakeven != null ? blnEndForecast ? retValHolder : retVal : calcValue > decimal.Zero ? decimal.MaxValue : decimal.MinValue;
                        }
                    }
                    // The comparison is strictly greater, the check runs after the current value
                    // has been added, and only the first date that passes is kept.
                    if (retValHolder > breakevenValue && breakeven == null) breakeven = item.Key;
                }
                // If endDate was never reached, the full total is the result.
                if (blnEndForecast) retVal = retValHolder;
                return retVal;
            }
            catch (Exception)
            {
                // Any other failure gives zero rather than an exception, and breakeven keeps
                // whatever it held.
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Builds a new Cashflow of present values for dates strictly before endDate. Zero amounts
        /// are skipped rather than stored. A null futureCashflow ends in null through the outer
        /// catch.
        /// </summary>
        public static Cashflow DiscountCashflow(decimal discountRate, DateTime date, DateTime? endDate,
            SortedDictionary<DateTime, decimal> futureCashflow)
        {
            try
            {
                Cashflow retVal = new Cashflow();
                var blnEndForeCast = true;
                foreach (var item in futureCashflow) //sum value for output
                {
                    // Unlike the public FastNPV, a flow dated exactly on endDate is left out.
                    if (blnEndForeCast && endDate != null && item.Key >= endDate.Value)
                    {
                        blnEndForeCast = false;
                        break;
                    }
                    else
                    {
                        if (item.Value == decimal.Zero) continue;
                        decimal newCalVal = decimal.Zero;
                        try
                        {
                            var val = DiscountDays(item.Value, discountRate, (item.Key - date).Days);
                            // One failed or saturated discount discards the whole result.
                            if (val == null || val == decimal.MaxValue || val == decimal.MinValue) return null;
                            newCalVal = val.Value;
                            retVal.AddFlow(item.Key, newCalVal);
                        }
                        catch (OverflowException e)
                        {
                            return retVal;
                        }
                    }
                }
                return retVal;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Needs at least one positive and one negative amount, otherwise returns null. It tries
        /// symmetric brackets whose half-width starts at 0.005 and doubles while it stays at most
        /// 1: 0.005, 0.01 and so on up to 0.64, eight tries in all. It returns the first non-null
        /// result, including decimal.MinValue from a failed search.
        /// </summary>
        public static decimal? IRR(DateTime present, DateTime? endDate, SortedDictionary<DateTime, decimal> futureCashflow)
        {
            try
            {
                if (checkCashflow(futureCashflow) == false) return null;
                //loop until solution is found
                for (var seed = new decimal(0.005d); seed <= (decimal)1; seed *= (decimal)2)
                {
                    var res = IRR(present, endDate, futureCashflow, -seed, seed);
                    if (res != null) return res;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Because the counter is decremented before the test, the search loop allows at most 99
        /// secant steps.
        /// </summary>
        private const int MAXNUMBEROFITERATIONS = 100;
        /// <summary>
        /// Bounds that both each present value and the running total must stay within in the
        /// private FastNPV; outside them, summing stops.
        /// </summary>
        private const decimal CEILING = 39614081257132168796771975168m;
        private const decimal FLOOR = -39614081257132168796771975168m;
        /// <summary>
        /// A null result that marks a failed discount.
        /// </summary>
        private static decimal? OVERFLOW_VALUE = null;
        private static Dictionary<decimal, decimal> IRRSeeds = new Dictionary<decimal, decimal>();
        /// <summary>
        /// An NPV whose absolute value is below 0.01 counts as a root.
        /// </summary>
        private static decimal TOLERANCE = new decimal(0.01d);
        /// <summary>
        /// Secant search for the rate at which FastNPV is zero, starting from min and max. Each
        /// step takes x = x1 + s * (x2 - x1) with s = -f1 / (f2 - f1), where the line through the
        /// two samples crosses zero, so x can fall outside [min, max]. For -100 at present and 110
        /// 365 days later, the bracket -0.005..0.005 gives f1 about 10.55 and f2 about 9.45, so s
        /// is about 9.6 and x about 0.091.
        /// </summary>
        public static decimal? IRR(DateTime present, DateTime? endDate, SortedDictionary<DateTime, decimal> futureCashflow, decimal min,
            decimal max)
        {
            try
            {
                if (checkCashflow(futureCashflow) == false) return null;
                var cashOnlyFrom = futureCashflow;

                var x1 = min;
                var x2 = max;

                // endDate is passed through, so only flows on or before it count toward the NPV
                // being solved.
                var f1 = FastNPV(x1, present, endDate, cashOnlyFrom);
                if (Math.Abs(f1) < TOLERANCE) return x1;
                var f2 = FastNPV(x2, present, endDate, cashOnlyFrom);
                if (Math.Abs(f2) < TOLERANCE) return x2;

                var maxNumberOfIterations = MAXNUMBEROFITERATIONS;
                // Stops when the two NPVs are equal, because the secant line would be flat.
                // Running out of steps returns null, so the caller can try a wider bracket.
                while (--maxNumberOfIterations > 0 && f2 != f1)
                {
                    var fDelta = f2 - f1;
                    if (fDelta == decimal.Zero) return null;
                    var xDelta = x2 - x1;
                    var s = -f1 / fDelta;
                    var x = s * xDelta + x1;
                    var f = FastNPV(x, present, endDate, cashOnlyFrom);
                    if (Math.Abs(f) < TOLERANCE) return x;
                    // An s under 0.5 means x lies nearer x1, so x replaces x2; otherwise x
                    // replaces x1.
                    if (s < 0.5m)
                    {
                        //search toward the worst end
                        f2 = f;
                        x2 = x;
                        continue;
                    }
                    else
                    {
                        //search towards better end
                        f1 = f;
                        x1 = x;
                    }
                }



                return null;
            }
            catch (OverflowException e)
            {
                // A failed discount makes FastNPV throw, and any exception here gives
                // decimal.MinValue instead of null, which the widening loop returns as its answer.
                return decimal.MinValue; //indicator that the result is < -10E18... absurd.
            }
            catch (Exception)
            {
                return decimal.MinValue;
            }
        }

        /// <summary>
        /// Solves over this instance's own Flows with the widening-bracket search.
        /// </summary>
        public decimal? IRR(DateTime present, DateTime? endDate = null)
        {
            return IRR(present, endDate, this.Flows);
        }

        /// <summary>
        /// Returns true as soon as both a negative and a positive amount have been seen. Zeros
        /// count as neither, so an empty or all-zero schedule gives false. A null dictionary
        /// throws, and the callers' catch blocks handle it.
        /// </summary>
        private static Boolean checkCashflow(SortedDictionary<DateTime, decimal> cashflow)
        {
            bool posFlow = false;
            bool negFlow = false;
            foreach (decimal value in cashflow.Values)
            {
                if (value < decimal.Zero) negFlow = true;
                else if (value > decimal.Zero) posFlow = true;
                if (posFlow && negFlow) return true;
            }
            return false;
        }
        private static SortedList<DateTime, decimal> processCashflow(SortedList<DateTime, decimal> cashflow, TimeFrame time)
        {
            return ProcessCashflow(cashflow, time);
        }
        /// <summary>
        /// Sets the period time to end of month, week or year
        /// </summary>
        /// <param name="cashflow">List of date and amounts</param>
        /// <param name="time">const value of the timeframe to be used enum, = Month, Year, Day etc</param>
        /// <param name="endDate">date to stop processing any out of period cashflow's</param>
        private static SortedList<DateTime, decimal> ProcessCashflow(SortedList<DateTime, decimal> cashflow, TimeFrame time, DateTime? endDate = null)
        {
            SortedList<DateTime, decimal> retVal = new SortedList<DateTime, decimal>();
            foreach (DateTime cfDate in cashflow.Keys)
            {
                if (endDate != null && cfDate > endDate) break;
                DateTime dt = DateTime.MaxValue;
                switch (time)
                {
                    case TimeFrame.Day:
                        dt = cfDate.Date;
                        break;
                    case TimeFrame.Week:
                        dt = cfDate.Date.ToEndWeekDate();
                        break;
                    case TimeFrame.Month:
                        dt = cfDate.Date.ToEndMonthDate();
                        break;
                    case TimeFrame.Year:
                        dt = cfDate.Date.ToEndYearDate();
                        break;

                }
                if (retVal.ContainsKey(dt)) retVal[dt] += cashflow[cfDate];
                else retVal.Add(dt, cashflow[cfDate]);
            }
            return retVal;
        }
    }
}
