/*
 * A read-only multiplier within a group Guid for a build category and a nullable cost group, with
 * feature and group names, cost group text and a key.
 */
using System;

namespace Interfaces
{
    public interface ITCIMultiplier
    {
        Guid tmID { get; }
        Guid tmGroup { get; }
        double tmMultiplier { get; }
        string tmBuildCategory { get; }

        // ========================

        string FeatureName { get; }

        string Key { get; }

        char? tmCostGroup { get; }

        string CostGroupString { get; }

        string mtMultiplierGroup { get; }
    }
}
