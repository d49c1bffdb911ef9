/*
 * An ordered on-cost value for a build category and a nullable cost group.
 */
using System;

namespace Interfaces
{
    public interface ITCIOnCost
    {
        Guid tocID { get; }
        string tocName { get; }
        char? tocCostGroup { get; }
        double tocValue { get; }
        string tocBuildCategory { get; }
        int tocOrder { get; }
    }
}
