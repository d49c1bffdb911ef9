/*
 * Declares NPV over a SortedList of dated amounts, with one overload also returning per-date HCalc
 * results through a ref list, and IRR from a present date.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FinancialCalculations
{
    public interface ICashflow
    {
        decimal NPV(decimal discountRate, DateTime date, SortedList<DateTime, decimal> futureCashflow, ref SortedList<DateTime, HCalc> calcResults);
        decimal NPV(decimal discountRate, DateTime date, SortedList<DateTime, decimal> futureCashflow);
        decimal IRR(DateTime present, SortedList<DateTime, decimal> futureCashflow);
    }
}
