/*
 * A settable inflation rate for the year that ends in a short-typed year.
 */
namespace Interfaces
{
    public interface IInflation
    {
        short iYearEnd { get; set; }
        double iInflation { get; set; }
    }
}
