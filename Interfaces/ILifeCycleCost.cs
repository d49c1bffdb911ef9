/*
 * A life-cycle cost with a per-year cost lookup, a string serialisation and a key.
 */
namespace Interfaces
{
    public interface ILifeCycleCost
    {
        string Serialize();

        decimal GetCostByYear(byte year);

        // ========================

        string Key { get; }
    }
}
