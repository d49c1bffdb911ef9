/*
 * Each value is the number of such periods per year; Inflate divides exponents by it.
 */
namespace FinancialCalculations
{
    public enum TimeFrame
    {
        Day     = 365,
        Week    =  52,
        Month   =  12,
        Year    =   1
    }

}
