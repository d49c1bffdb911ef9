/*
 * An inflation rate paired with the integer year from which it starts.
 */
namespace Interfaces
{
    public interface ILHAInflation
    {
        int liYearStart { get; }
        double liRate { get; }
    }
}
