using System;

namespace Interfaces
{
    public interface IMultiplierGroup
    {
        Guid mgID { get; }

        int mgOrder { get; }

        bool mgMultiSelect { get; set; }

        string mgName { get; }

        string Key { get; }
    }
}
