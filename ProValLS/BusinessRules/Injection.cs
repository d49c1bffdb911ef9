using DRABETRO.BL.Core;
using System;
using System.Runtime.CompilerServices;

namespace ProValLS.BusinessRules
{
    public static class Injection
    {

        /// <summary>
        /// Returns the number of months between the two date values.
        /// The time component is ignored.
        /// </summary>
        /// <remarks>
        /// https://stackoverflow.com/questions/702595/get-the-number-of-years-and-months-between-two-dates-in-c-sharp
        /// </remarks>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        /// <returns></returns>
        public static int MonthsDifference(this DateTime dt1, DateTime dt2)
        {
            DateTime dtLow;
            DateTime dtHigh;

            // The order of the arguments does not matter, so the result is never negative.
            if (dt1 > dt2)
            {
                dtLow = dt2;
                dtHigh = dt1;
            }
            else
            {
                dtLow = dt1;
                dtHigh = dt2;
            }

            // Only year and month count, not the day: 31 January to 1 February gives 1, and 1 to
            // 31 January gives 0.
            return (
                  dtHigh.Year * 12 + dtHigh.Month
                - (dtLow.Year * 12 + dtLow.Month)
                );
        }

        /// <summary>
        /// Returns a hash code for this indexed dwelling.
        /// </summary>
        /// <param name="index">One based index.</param>
        /// <returns></returns>
        public static int GetHashCodeDwelling(this BusinessRules.cUnitType unit, int index)
        {
            var uid = unit.ID.GetValue();
            // Joins the ID and the index, so "{id}-1" and "{id}-2" hash apart. String hash codes
            // can differ between processes and runtime versions, and different dwellings can still
            // collide.
            var dwellID = $"{uid}-{index}".GetHashCode();
            return dwellID;
        }

    }




}
