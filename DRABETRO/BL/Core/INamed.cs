/*
 * Declares one method that returns a name string.
 */
namespace DRABETRO.BL.Core
{
    public interface INamed
    {
        string GetName();
    }
}
