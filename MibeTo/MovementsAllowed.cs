/*
 * Enumerates allowed movement: unrestricted, vertical only or horizontal only.
 */
namespace MibeTo
{
    public enum MovementsAllowed
    {
        All,
        Vertical,
        Horizontal
    }
}
