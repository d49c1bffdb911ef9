/*
 * A nullable rent cap looked up by extra-bedroom count and a short year.
 */
namespace Interfaces
{
    public interface IRentCaps
    {
        double? GetRentCap(byte extraBedrooms, short year);
    }
}
