/*
 * Date helpers that move a date to the end of its week, month or year and count whole months or
 * years between two dates, plus powers computed in double through Math.Pow.
 */
using System;

namespace FinancialCalculations
{
    public static class ExtensionMethods
    {
        public static DateTime ToEndMonthDate(this DateTime date)
        {
            var retVal = date;
            retVal = retVal.AddMonths(1);
            // AddMonths clamps the day to the shorter month, so stepping back by the new day
            // number always lands on the last day of the original month, with the time of day
            // kept.
            retVal = retVal.AddDays(-retVal.Day); //day before the start of the next month
            return retVal;
        }
        //Extension methods must be defined in a static class
        public static int YearsDifference(this DateTime y1, DateTime y2)
        {
            var res = y2.Year - y1.Year;
            // One is taken off while the anniversary is not yet reached, so the 15th to the 14th
            // of that month three years later gives 2.
            if (y2.Month < y1.Month || (y2.Month == y1.Month && y2.Day < y1.Day)) res --;
            return res;
        }
        public static int MonthsDifference(this DateTime m1, DateTime m2)
        {
            var res = (m2.Year * 12 + m2.Month) - (m1.Year * 12 + m1.Month);
            if (m2.Day < m1.Day) res--;
            return res;
        }

        public static DateTime ToEndYearDate(this DateTime date)
        {
            var retVal = date.ToEndMonthDate();
            retVal = retVal.AddYears(1);
            retVal = retVal.AddMonths(-retVal.Month);
            retVal = retVal.ToEndMonthDate();
            return retVal;
        }

        public static DateTime ToEndWeekDate(this DateTime date)
        {
            var retVal = date;
            // DayOfWeek counts Sunday as 0, so each day moves to the Friday of its Sunday-started
            // week; Saturday goes back one day.
            retVal = retVal.AddDays(5- (int)retVal.DayOfWeek);
            return retVal;
        }

        public static decimal Pow(this decimal num, decimal power)
        {
            return (decimal)Pow((double)num,(double)power);
        }
        public static decimal Pow(this decimal num, int power)
        {
            return (decimal)Pow((double)num,(double)power);
        }
        public static double Pow(this double num, double power)
        {
            return Math.Pow(num, power);
        }
    }
}
