/*
 * An ordered multiplier group for a unit type, with a key and a multi-select flag that can be
 * changed.
 */
using System;

namespace Interfaces
{
    public interface IMultiplierGroup
    {
        Guid mgID { get; }

        int mgOrder { get; }

        bool mgMultiSelect { get; set; }

        string mgName { get; }

        string mgUnitType { get; }

        string Key { get; }
    }
}
