/*
 * Declares one read-only integer property, SafeUnits.
 */
namespace DRABETRO.BL.Core
{
    public interface IUnits
    {
        int SafeUnits { get; }
    }
}
