/*
 * Turns a loosely formatted funding-year string into the calendar year in which that funding year
 * ends, falling back to the current year when nothing parses. The number of '/'-separated parts
 * picks the branch: a two-part range, a three-part date, or a single integer, serial or date text.
 * Dates from January to March end in their own year, and later months end in the next year.
 */
using System;

namespace ProValLS.BusinessRules
{
    public partial class Helper
    {
        /// <summary>
        /// Threshold for short years: a parsed value below it gets 2000 added, so 23 becomes 2023.
        /// </summary>
        public static int MAX_LTCF_YEARS = 100;
        /// <summary>
        /// Returns the funding year end.
        /// </summary>
        /// <param name="fundingYear">Examples of value that might be passed in: 2022/23, 2023, 42736 (excel number), 2022-12-31 00:00:00.00000</param>
        /// <returns></returns>
        public static int GetFundingYearEnd(string fundingYear)
        {
            // This default is returned when the input is null or no branch manages to parse it.
            int fundingYearEnd = DateTime.Today.Year;
            if (fundingYear != null)
            {
                string[] yearParts = fundingYear.Trim().Split('/');
                // Range form such as "2022/23": only the part after the slash counts, so 23
                // becomes 2023, and a non-numeric second part leaves today's year.
                if (yearParts.Length == 2)
                {
                    int funding;
                    if (int.TryParse(yearParts[1], out funding))
                    {
                        fundingYearEnd = funding;
                    }
                    if (fundingYearEnd < MAX_LTCF_YEARS)
                    {
                        fundingYearEnd += 2000;
                    }
                }
                else if (yearParts.Length == 3)
                {
                    // Three parts are parsed as a whole date under the current culture, so
                    // 31/12/2022 in a day-first culture gives 2023.
                    if(DateTime.TryParse(fundingYear, out DateTime dt))
                    {
                        if (dt.Month < 4)
                        {
                            fundingYearEnd = dt.Year;
                        }
                        else
                        {
                            fundingYearEnd = dt.Year + 1;
                        }
                    }
                }
                else if (yearParts.Length == 1)
                {
                    int funding;
                    if (int.TryParse(yearParts[0], out funding))
                    {
                        fundingYearEnd = funding;
                    }
                    else if (DateTime.TryParse(yearParts[0], out DateTime dateTime))
                    {
                        fundingYearEnd = dateTime.Month < 4 ? dateTime.Year : dateTime.Year + 1;
                    }
                    if (fundingYearEnd < MAX_LTCF_YEARS)
                    {
                        fundingYearEnd += 2000;
                    }
                    else if (fundingYearEnd > 9999) // Some dumb formatted dates like 20151501 (yyyymmdd)
                    {
                        if (yearParts[0].Length < 8 && fundingYearEnd < DateTime.MaxValue.ToOADate())
                        {
                            DateTime serialDate = DateTime.FromOADate(fundingYearEnd);
                            fundingYearEnd = serialDate.Month < 4 ? serialDate.Year : serialDate.Year + 1;
                        }
                        else if (int.TryParse(yearParts[0].Substring(0, 4), out funding))
                        {
                            fundingYearEnd = funding + 1;
                        }
                    }
                }
            }
            return fundingYearEnd;
        }
    }
}
