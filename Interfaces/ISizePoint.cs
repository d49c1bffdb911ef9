/*
 * A size band set by maximum area and unit type, with separate internal and official point values.
 */
using System;

namespace Interfaces
{
    public interface ISizePoint
    {
        Guid spID { get; }
        double spMaxArea { get; }

        double spInternalPoints { get; }
        double spOfficialPoints { get; }

        string spUnitType { get; }
    }
}
