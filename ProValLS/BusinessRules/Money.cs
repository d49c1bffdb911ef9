using System;

namespace ProValLS.BusinessRules
{
    public static class Money
    {
        /// <summary>
        /// Inflate the given amount up (or down) by the given interest rate for the number of years - compounded monthly.
        /// </summary>
        /// <param name="amount">(-ve to deflate)</param>
        /// <param name="duration">The number of years</param>
        /// <param name="year1InterestRate">the rate for year 1 - we assume compounding inflation.</param>
        /// <returns></returns>
        public static double Inflate(double amount, TimeSpan duration, double year1InterestRate)
        {
            double rtnValue = amount;
            // This is the monthly rate that compounds to the yearly rate over 12 months, so 12
            // monthly steps equal one yearly step; 0.10 gives about 0.00797.
            double monthlyRate = MonthlyCompoundRate(year1InterestRate);
            // 30.436666... is the average number of days in a month, and the int cast truncates
            // toward zero, so partial months are dropped: 45 days gives 1 month and -45 days gives
            // -1.
            double months = ((int)(duration.Days / 30.436666666666667));
            // A negative duration deflates by dividing once per month instead of multiplying.
            if (months < 0)
            {
                months = -months;
                for (int i = 0; i < months; ++i)
                {
                    rtnValue /= (1 + monthlyRate);
                }
            }
            else
            {
                for (int i = 0; i < months; ++i)
                {
                    rtnValue *= (1 + monthlyRate);
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Inflate the given amount up (or down) by the given interest rate for the number of years - compounded monthly.
        /// </summary>
        /// <param name="amount">(-ve to deflate)</param>
        /// <param name="numYears">The number of years</param>
        /// <param name="year1InterestRate">the rate for year 1 - we assume compounding inflation.</param>
        /// <returns></returns>
        public static double Inflate(double amount, int numYears, double year1InterestRate)
        {
            double rtnValue = amount;
            double yearlyCompoundRate = year1InterestRate;
            // A negative year count deflates by dividing once per year, mirroring the TimeSpan
            // overload.
            if (numYears < 0)
            {
                numYears = -numYears;
                for (int i = 0; i < numYears; ++i)
                {
                    rtnValue /= (1+yearlyCompoundRate);
                }
            }
            else
            {
                for (int i = 0; i < numYears; ++i)
                {
                    rtnValue *= (1 + yearlyCompoundRate);
                }
            }
            return rtnValue;
        }


        /// <summary>
        /// What is the maximum loan that a client can afford at the current interest rate (at binary-selection)...
        /// </summary>
        /// <param name="year1Income"></param>
        /// <param name="year1InterestRate"></param>
        /// <returns></returns>
        public static double AffordableLoan1(double year1Income, double year1InterestRate)
        {
            double MonthlyRate = MonthlyCompoundRate(year1InterestRate);

            double guess;
            if (year1InterestRate != 0)
            {
                // The starting estimate is income divided by rate plus half a year's income, so
                // 10000 at 0.05 gives 205000. A zero rate would divide by zero, so the income
                // itself is used instead.
                guess = year1Income * ((1 / year1InterestRate) + 0.5);
            }
            else
            {
                guess = year1Income;
            }
            // The bisection stays inside plus or minus 20% of the first estimate; an answer
            // outside that window cannot be reached.
            double lowGuess = guess * 0.80;
            double highGuess = guess * 1.20;


            int i = 0;
            while (true)
            {
                i = i + 1;
                // The search stops after at most 20 halvings and returns the last midpoint, even
                // if it is not yet within tolerance.
                if (i > 20)
                {
                    break;
                }
                guess = (lowGuess + highGuess) / 2;
                double balance = guess;
                // One year is simulated with monthly interest added and a twelfth of the yearly
                // income paid off each month.
                for (int j = 1; j <= 12; ++j)
                {
                    double monthlyPayment = balance * MonthlyRate;
                    balance = balance + monthlyPayment - (year1Income / 12);
                }
                // The loan is accepted when the year-end balance is within 1 of the starting loan,
                // meaning the income covers just the interest.
                if (balance > (guess + 1))
                {
                    // loan estimate is high
                    highGuess = guess;
                    continue;
                }
                if (balance < (guess - 1))
                {
                    // loan estimate is low
                    lowGuess = guess;
                    continue;
                }
                // loan estimate is about right
                break;
            }
            return guess;
        }

        /// <summary>
        /// Calculate the monthly compound rate for a given annual rate.
        /// </summary>
        /// <param name="yearlyRate"></param>
        /// <returns>the rate is expressed as a multiplier to convert the value of a month's interest into the next month's amount</returns>
        public static double MonthlyCompoundRate(double yearlyRate)
        {
            // 1 + rate = a ^ 12 where a is the required value
            // therefore...
            return Math.Pow(1 + yearlyRate, 1.0 / 12.0) - 1;
        }

        /// <summary>
        /// Calculate the monthly compound rate for a given annual rate.
        /// </summary>
        /// <param name="yearlyRate"></param>
        /// <returns>the rate is expressed as a multiplier to convert the value of a month's interest into the next month's amount</returns>
        public static decimal MonthlyCompoundRate(decimal yearlyRate)
        {
            // The value goes through double, so the result carries only double precision.
            return (decimal)MonthlyCompoundRate((double)yearlyRate);
        }

    } // end class Money
}
