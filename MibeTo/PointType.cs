/*
 * Enumerates three point roles: start, end and normal.
 */
namespace MibeTo
{
    public enum PointType
    {
        Start,
        End,
        Normal
    }
}
