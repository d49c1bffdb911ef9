/*
 * Declares one method that takes an untyped source object and returns a bool.
 */
namespace DRABETRO.BL.Core
{
    public interface IParseable
    {
        bool Parse(object source);
    }
}
