/*
 * A named depreciation set that gives a total for one year; the byte year limits lookups to 0–255.
 */
using System;

namespace Interfaces
{
    public interface IDepreciationSet
    {
        Guid dsID { get; }
        string dsName { get; }

        decimal GetTotalByYear(byte year, bool isFreehold, decimal grant, decimal tsc, decimal acq);
    }
}
