/*
 * Date, calendar and finance helpers in a static System.ExtraMath class, plus an attribute that
 * carries one Type. Most date helpers come in pairs: the string overload parses through
 * Date(string) and then calls the DateTime overload. Rate, Nper and Pmt have no closed form here.
 * Each hands a closure over Pv or Npv to GoalSeek, which searches around a fixed starting guess.
 * Fv and Pv sum each period's payment in a loop, one power of (1 + rate) per payment.
 */
using System.Collections;

namespace Attributes
{
    /// <summary>
    /// Can be placed once on a class or property and is not inherited by subclasses; it only stores
    /// the Type given to its constructor.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DefaultGenericTypeAttribute : System.Attribute
    {
        private readonly System.Type _type;

        // This is a positional argument
        public DefaultGenericTypeAttribute(System.Type type)
        {
            _type = type;
        }

        public System.Type Type
        {
            get { return _type; }
        }
    }
}

namespace System
{
    public static class ExtraMath
    {
        /// <summary>
        /// Zero passes whatever the bounds are, and both bounds are inclusive. For example,
        /// CheckRange(0, 5, 10) is true, 5 and 10 are true, and 4 is false.
        /// </summary>
        public static bool CheckRange(double value, double min, double max)
        {
            if (value == 0)
            {
                return true;
            }
            else if (value >= min && value <= max)
            {
                return true;
            }

            return false;
        }

        public static bool CheckRange(decimal value, decimal min, decimal max)
        {
            if (value == 0)
            {
                return true;
            }
            else if (value >= min && value <= max)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// C# % keeps the sign of the numerator, so Mod(-7, 3) is -1, not 2. The int and decimal
        /// overloads throw DivideByZeroException for a zero denominator; the double and float
        /// overloads return NaN.
        /// </summary>
        public static double Mod(double numerator, double denominator)
        {
            return numerator % denominator;
        }

        public static int Mod(int numerator, int denominator)
        {
            return numerator % denominator;
        }

        public static float Mod(float numerator, float denominator)
        {
            return numerator % denominator;
        }

        public static decimal Mod(decimal numerator, decimal denominator)
        {
            return numerator % denominator;
        }

        /// <summary>
        /// Returns the product of the two arguments, so a square needs the same value passed twice:
        /// Sqr(3, 3) is 9. The int overload wraps on overflow in the default unchecked context; the
        /// decimal overload throws OverflowException.
        /// </summary>
        public static double Sqr(double numerator, double denominator)
        {
            return numerator * denominator;
        }

        public static int Sqr(int numerator, int denominator)
        {
            return numerator * denominator;
        }

        public static float Sqr(float numerator, float denominator)
        {
            return numerator * denominator;
        }

        public static decimal Sqr(decimal numerator, decimal denominator)
        {
            return numerator * denominator;
        }

        /// <summary>
        /// Multiplies the first argument by the square of the second, so Cube(2, 3) is 18 and
        /// Cube(x, x) is x cubed.
        /// </summary>
        public static double Cube(double numerator, double denominator)
        {
            return numerator * denominator * denominator;
        }

        public static int Cube(int numerator, int denominator)
        {
            return numerator * denominator * denominator;
        }

        public static float Cube(float numerator, float denominator)
        {
            return numerator * denominator * denominator;
        }

        public static decimal Cube(decimal numerator, decimal denominator)
        {
            return numerator * denominator * denominator;
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for an impossible date such
        /// as 31 February.
        /// </summary>
        public static DateTime Date(int year, int month, int day)
        {
            return new DateTime(year, month, day);
        }

        public static DateTime Date(int year, int month)
        {
            return new DateTime(year, month, 1);
        }

        /// <summary>
        /// A "start/end" pair of years whose end is exactly start + 1 becomes 31 March of the end
        /// year. Anything else goes to DateTime.Parse using the current culture. A null string
        /// throws at Trim.
        /// </summary>
        public static DateTime Date(string date)
        {
            date = date.Trim();

            string[] parts = date.Split('/');
            if (parts.Length == 2)
            {
                int startYear = 0, endYear = 0;
                if (int.TryParse(parts[0], out startYear) && int.TryParse(parts[1], out endYear))
                {
                    // A two-digit end year takes the start year's century. "2019/20" gives 20 +
                    // 2000 = 2020, which equals 2019 + 1, so the result is 31 March 2020.
                    // "1999/00" gives 1900, fails the +1 test and falls through to DateTime.Parse.
                    if (endYear < 100)
                    {
                        endYear = endYear + (startYear / 100) * 100;
                    }

                    if (endYear == (startYear + 1))
                    {
                        return new DateTime(endYear, 3, 31);
                    }
                }
            }

            return System.DateTime.Parse(date);
        }

        public static DateTime AddDays(DateTime date, int days)
        {
            return date.AddDays(days);
        }

        public static DateTime AddDays(string date, int days)
        {
            return Date(date).AddDays(days);
        }

        /// <summary>
        /// The int is a count of months. DateTime.AddMonths clamps the day to the target month's
        /// length, so 31 January plus 1 gives the last day of February.
        /// </summary>
        public static DateTime AddMonths(DateTime date, int days)
        {
            return date.AddMonths(days);
        }

        public static DateTime AddMonths(string date, int days)
        {
            return Date(date).AddMonths(days);
        }

        /// <summary>
        /// Goes to the first of the next month and steps back one millisecond. 15 February 2024
        /// gives 29 February 2024 at 23:59:59.999, and the input's time of day is dropped.
        /// </summary>
        public static DateTime EndOfMonth(DateTime date)
        {
            DateTime result = new DateTime(date.Year, date.Month, 1);
            result = result.AddMonths(1);
            return result.AddMilliseconds(-1);
        }

        public static DateTime StartOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime EndOfMonth(string date)
        {
            DateTime value = Date(date);

            DateTime result = new DateTime(value.Year, value.Month, 1);
            result = result.AddMonths(1);
            return result.AddMilliseconds(-1);
        }

        public static DateTime StartOfMonth(string date)
        {
            DateTime value = Date(date);

            return new DateTime(value.Year, value.Month, 1);
        }

        public static int Year(DateTime date)
        {
            return date.Year;
        }

        public static int Month(DateTime date)
        {
            return date.Month;
        }

        public static int Day(DateTime date)
        {
            return date.Day;
        }

        /// <summary>
        /// Get the day of week (sunday = 0, monday = 1 etc.)
        /// </summary>
        public static int DoW(DateTime date)
        {
            return (int)date.DayOfWeek;
        }

        public static int DoY(DateTime date)
        {
            return date.DayOfYear;
        }


        /// <summary>
        /// Weeks start on Sunday, and week 1 runs up to the first Saturday of the year. Monday 1
        /// January 2024 gives ceil((6 + 1 - 1) / 7) = 1. Sunday 7 January gives ceil(13 / 7) = 2.
        /// </summary>
        public static int Week(DateTime date)
        {
            return (int)Math.Ceiling((6 + date.DayOfYear - (int)date.DayOfWeek) / 7.0);
        }

        public static int Year(string date)
        {
            return Year(Date(date));
        }

        public static int Month(string date)
        {
            return Month(Date(date));
        }

        public static int Day(string date)
        {
            return Day(Date(date));
        }

        public static int DoW(string date)
        {
            return DoW(Date(date));
        }

        public static int DoY(string date)
        {
            return DoY(Date(date));
        }

        public static int Week(string date)
        {
            return Week(Date(date));
        }

        /// <summary>
        /// Borrows a flat 30 days per month and 12 months per year, then converts with 12 and 365
        /// as divisors, and ignores time of day. From 15 March 2020 to 10 January 2021: days -5
        /// becomes 25 and months -2 becomes -3, then 9, and years drops from 1 to 0. The result is
        /// 9/12 + 25/365, about 0.8185. The result is negative when to is before from.
        /// </summary>
        public static double YearsBetween(DateTime from, DateTime to)
        {
            int years = to.Year - from.Year;
            int months = to.Month - from.Month;
            int days = to.Day - from.Day;

            if (days < 0)
            {
                months--;
                days += 30;
            }

            if (months < 0)
            {
                years--;
                months += 12;
            }

            return years + months / 12.0 + days / 365.0;
        }

        /// <summary>
        /// Counts calendar month boundaries and ignores the day: 31 January to 1 February is 1.
        /// </summary>
        public static int MonthsBetween(DateTime from, DateTime to)
        {
            return to.Year * 12 + to.Month - from.Year * 12 - from.Month;
        }

        public static int MonthsBetween(string from, string to)
        {
            return MonthsBetween(Date(from), Date(to));
        }

        /// <summary>
        /// Math.Round defaults to banker's rounding, so a span of exactly 2.5 days gives 2 and 3.5
        /// days gives 4.
        /// </summary>
        public static int DaysBetween(DateTime from, DateTime to)
        {
            return (int)Math.Round((to.Subtract(from)).TotalDays);
        }

        public static int DaysBetween(string from, string to)
        {
            return DaysBetween(Date(from), Date(to));
        }

        /// <summary>
        /// Both return local time, not UTC.
        /// </summary>
        public static DateTime Now()
        {
            return DateTime.Now;
        }

        public static DateTime Today()
        {
            return DateTime.Today;
        }

        /// <summary>
        /// Despite its name, endMonth is the month on which the returned year starts. With endMonth
        /// 4, 15 February 2024 gives 1 April 2023 and 10 April 2024 gives 1 April 2024. An endMonth
        /// outside 1 to 12 throws from the DateTime constructor.
        /// </summary>
        public static DateTime FinYearStart(DateTime date, int endMonth)
        {
            if (date.Month < endMonth)
                return new DateTime(date.Year - 1, endMonth, 1);
            else return new DateTime(date.Year, endMonth, 1);
        }

        /// <summary>
        /// This is one millisecond before the next FinYearStart. With endMonth 4, February 2024
        /// gives 31 March 2024 23:59:59.999 and April 2024 gives 31 March 2025 23:59:59.999.
        /// </summary>
        public static DateTime FinYearEnd(DateTime date, int endMonth)
        {
            if (date.Month < endMonth)
                return new DateTime(date.Year, endMonth, 1).AddMilliseconds(-1);
            else return new DateTime(date.Year + 1, endMonth, 1).AddMilliseconds(-1);
        }

        public static DateTime FinYearStart(string date, int endMonth)
        {
            return FinYearStart(Date(date), endMonth);
        }

        public static DateTime FinYearEnd(string date, int endMonth)
        {
            return FinYearEnd(Date(date), endMonth);
        }

        /// <summary>
        /// Each item's value is divided by (1 + rate) raised to YearsBetween(item date, npvDate).
        /// With a positive rate, an item dated before npvDate is divided by more than 1, and an
        /// item dated after it by less than 1. The power is computed in double and cast back to
        /// decimal, and that cast throws OverflowException if the double is out of decimal range.
        /// </summary>
        public static decimal Npv(decimal rate, IEnumerable cashflow, Func<object, decimal> getValue, Func<object, DateTime> getDate, DateTime npvDate)
        {
            decimal npv = 0;
            foreach (var item in cashflow)
            {
                var date = getDate(item);
                var value = getValue(item);
                var years = YearsBetween(date, npvDate);
                var ratefact = Math.Pow(1 + (double)rate, years);
                npv += value / (decimal)ratefact;
            }

            return npv;
        }

        /// <summary>
        /// Searches for the rate at which the cashflow's Npv at npvTargetDate equals npvTarget. It
        /// starts from 0.1 with tolerance 0.0001, so GoalSeek's limits apply.
        /// </summary>
        public static decimal Rate(IEnumerable cashflow, Func<object, decimal> getValue, Func<object, DateTime> getDate, DateTime npvTargetDate, decimal npvTarget)
        {
            return GoalSeek(0.1m, (rate) => Npv(rate, cashflow, getValue, getDate, npvTargetDate), npvTarget, 0.0001m);
        }

        /// <summary>
        /// Finds the periodic rate for which Pv of the payments and fv matches pv, starting from
        /// 0.1. The shorter overloads below fill fv with 0 and assume payments at the end of each
        /// period.
        /// </summary>
        public static decimal Rate(decimal nper, decimal pmt, decimal pv, decimal fv, bool paymentsAtStart)
        {
            return GoalSeek(0.1m, (rate) => Pv(rate, nper, pmt, fv, paymentsAtStart), pv, 0.0001m);
        }

        public static decimal Rate(decimal nper, decimal pmt, decimal pv, decimal fv)
        {
            return Rate(nper, pmt, pv, fv, false);
        }

        public static decimal Rate(decimal nper, decimal pmt, decimal pv, bool paymentsAtStart)
        {
            return Rate(nper, pmt, pv, 0, paymentsAtStart);
        }

        public static decimal Rate(decimal nper, decimal pmt, decimal pv)
        {
            return Rate(nper, pmt, pv, 0, false);
        }

        public static decimal FV(decimal amount, decimal rate, string startDate, string endDate)
        {
            return FV(amount, rate, Date(startDate), Date(endDate));
        }

        public static decimal FV(decimal amount, decimal rate, string startDate, DateTime endDate)
        {
            return FV(amount, rate, Date(startDate), endDate);
        }

        public static decimal FV(decimal amount, decimal rate, DateTime startDate, string endDate)
        {
            return FV(amount, rate, startDate, Date(endDate));
        }

        /// <summary>
        /// Compounds daily on a 365-day basis and counts fractional days from TotalDays. 1000 at
        /// rate 0.0365 over 365 days gives 1000 * 1.0001^365, about 1037.17. If the start is after
        /// the end, the amount comes back unchanged.
        /// </summary>
        public static decimal FV(decimal amount, decimal rate, DateTime startDate, DateTime endDate)
        {
            if (startDate > endDate)
            {
                return amount;
            }

            var days = (endDate - startDate).TotalDays;

            // Daily compounding
            var fv = amount * (decimal)Math.Pow((double)(1 + rate / 365), days);

            return fv;
        }

        /// <summary>
        /// Counts whole months and takes one off when the end day falls before the start day, so 31
        /// January to 28 February gives 0.
        /// </summary>
        private static int MonthsDifference(DateTime m1, DateTime m2)
        {
            int months = (m2.Year * 12 + m2.Month) - (m1.Year * 12 + m1.Month);

            if (m2.Day < m1.Day)
            {
                months--; // incomplete period
            }

            return months;
        }

        /// <summary>
        /// Grows pv over nper periods, then adds each payment compounded to the end. For payments
        /// at the end of each period, the exponents run nper-1 down to 0; for payments at the
        /// start, nper down to 1. With rate 0.1, nper 2 and pmt 100, that is 110 + 100 = 210 at the
        /// end or 121 + 110 = 231 at the start. A fractional nper steps down by 1, so 2.5 at the
        /// end uses exponents 1.5 and 0.5.
        /// </summary>
        public static decimal Fv(decimal rate, decimal nper, decimal pmt, decimal pv, bool paymentsAtStart)
        {
            double factor = Math.Pow(1 + (double)rate, (double)nper);

            decimal fv = pv * (decimal)factor;
            if (!paymentsAtStart)
            {
                factor = Math.Pow(1 + (double)rate, (double)(--nper));
            }

            while (nper >= (paymentsAtStart ? 1 : 0))
            {
                fv += pmt * (decimal)factor;
                factor = Math.Pow(1 + (double)rate, (double)(--nper));
            }

            return fv;
        }

        public static decimal Fv(decimal rate, decimal nper, decimal pmt, decimal pv)
        {
            return Fv(rate, nper, pmt, pv, false);
        }

        public static decimal Fv(decimal rate, decimal nper, decimal pmt)
        {
            return Fv(rate, nper, pmt, 0, false);
        }

        public static decimal Fv(decimal rate, decimal nper, decimal pmt, bool paymentsAtStart)
        {
            return Fv(rate, nper, pmt, 0, paymentsAtStart);
        }

        public static decimal Nper(decimal rate, decimal pmt, decimal pv, decimal fv, bool paymentsAtStart)
        {
            // Searches for the period count that makes Pv equal pv, starting from 10 periods with
            // tolerance 0.01.
            return GoalSeek(10, (nper) => Pv(rate, nper, pmt, fv, paymentsAtStart), pv, 0.01m);
        }

        public static decimal Nper(decimal rate, decimal pmt, decimal pv, decimal fv)
        {
            return Nper(rate, pmt, pv, fv, false);
        }

        public static decimal Nper(decimal rate, decimal pmt, decimal pv)
        {
            return Nper(rate, pmt, pv, 0, false);
        }

        public static decimal Nper(decimal rate, decimal pmt, decimal pv, bool paymentsAtStart)
        {
            return Nper(rate, pmt, pv, 0, paymentsAtStart);
        }

        /// <summary>
        /// Step search, not Newton's method. The step starts at tolerance * 10. Each pass moves the
        /// guess down or up by one step if that lowers the error, trying down first, and otherwise
        /// halves the step.
        /// </summary>
        public static decimal GoalSeek(decimal guess, Func<decimal, decimal> function, decimal target, decimal tolerance)
        {
            decimal deviation = tolerance * 10;

            // After 10 passes the current guess is returned even if it is outside tolerance, so
            // the answer can be at most 10 steps from the start. For Rate that is 0.1 ± 0.01, for
            // Nper 10 ± 1, and for Pmt 0 ± 0.1. Each pass calls the function up to three times.
            for (int i = 0; i < 10; i++)
            {
                var tgt = Math.Abs(function(guess) - target);

                if (tgt <= tolerance)
                {
                    return guess;
                }

                var ng = guess - deviation;
                decimal ngt = Math.Abs(function(ng) - target);
                
                var pg = guess + deviation;
                decimal pgt = Math.Abs(function(pg) - target);

                if (ngt < tgt)
                {
                    guess = ng;
                }
                else if (pgt < tgt)
                {
                    guess = pg;
                }
                else
                {
                    deviation /= 2;
                }
            }

            return guess;
        }

        public static decimal Pmt(decimal rate, decimal nper, decimal pv, decimal fv, bool paymentsAtStart)
        {
            // Searches for the payment that makes Pv equal pv, starting from 0 with tolerance
            // 0.01.
            return GoalSeek(0, (pmt) => Pv(rate, nper, pmt, fv, paymentsAtStart), pv, 0.01m);
        }

        public static decimal Pmt(decimal rate, decimal nper, decimal pv, decimal fv)
        {
            return Pmt(rate, nper, pv, fv, false);
        }

        public static decimal Pmt(decimal rate, decimal nper, decimal pv)
        {
            return Pmt(rate, nper, pv, 0, false);
        }

        public static decimal Pmt(decimal rate, decimal nper, decimal pv, bool paymentsAtStart)
        {
            return Pmt(rate, nper, pv, 0, paymentsAtStart);
        }

        /// <summary>
        /// Discounts fv over nper periods and adds each payment discounted back to the start. The
        /// exponents run nper down to 1 for payments at the end of each period, or nper-1 down to 0
        /// for payments at the start. With rate 0.1, nper 2 and pmt 100, that is 90.91 + 82.64 =
        /// 173.55 at the end, or 100 + 90.91 = 190.91 at the start.
        /// </summary>
        public static decimal Pv(decimal rate, decimal nper, decimal pmt, decimal fv, bool paymentsAtStart)
        {
            double factor = Math.Pow(1 + (double)rate, (double)nper);

            decimal pv = fv / (decimal)factor;
            if (paymentsAtStart)
            {
                factor = Math.Pow(1 + (double)rate, (double)(--nper));
            }

            while (nper >= (paymentsAtStart ? 0 : 1))
            {
                pv += pmt / (decimal)factor;
                factor = Math.Pow(1 + (double)rate, (double)(--nper));
            }

            return pv;
        }

        public static decimal Pv(decimal rate, decimal nper, decimal pmt, decimal fv)
        {
            return Pv(rate, nper, pmt, fv, false);
        }

        public static decimal Pv(decimal rate, decimal nper, decimal pmt)
        {
            return Pv(rate, nper, pmt, 0, false);
        }

        public static decimal Pv(decimal rate, decimal nper, decimal pmt, bool paymentsAtStart)
        {
            return Pv(rate, nper, pmt, 0, paymentsAtStart);
        }

        /// <summary>
        /// Compares with each item's Equals, so a null item in the list throws
        /// NullReferenceException. Because IEnumerable&lt;T&gt; covariance applies only to
        /// reference types, a List&lt;string&gt; can be passed but a List&lt;int&gt; cannot.
        /// </summary>
        public static bool Contains(System.Collections.Generic.IEnumerable<object> list, object lookFor)
        {
            foreach (var item in list)
            {
                if (item.Equals(lookFor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only null and the empty string count; a whitespace string and any non-string object
        /// return false.
        /// </summary>
        public static bool IsNullOrEmpty(object obj)
        {
            if (obj == null)
            {
                return true;
            }

            if (obj is string && string.IsNullOrEmpty(obj as string))
            {
                return true;
            }

            return false;
        }
    }
}
