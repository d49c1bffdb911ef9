/*
 * A unit cost up to a maximum area; here the cost group is a non-nullable char.
 */
using System;

namespace Interfaces
{
    public interface ITCIUnitCost
    {
        Guid tucID { get; }
        double tucCost { get; }
        char tucCostGroup { get; }
        double tucMaxArea { get; }
    }
}
