/*
 * A cap for a bedroom count; both its start date and its value may be null.
 */
using System;

namespace Interfaces
{
    public interface ILHACap
    {
        DateTime? lcAppliesFrom { get; }
        int lcBedrooms { get; }
        double? lcCap { get; }
    }
}
