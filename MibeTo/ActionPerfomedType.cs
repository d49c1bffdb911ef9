/*
 * Enumerates cut and copy, numbered from one, so zero matches neither.
 */
namespace MibeTo
{
    public enum ActionPerfomedType
    {
        Cut = 1,
        Copy = 2
    }
}
