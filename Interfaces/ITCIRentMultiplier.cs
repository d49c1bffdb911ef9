/*
 * Internal and official rent multipliers for one year end, held separately.
 */
using System;

namespace Interfaces
{
    public interface ITCIRentMultiplier
    {
        Guid trmID { get; }
        int trmYearEnd { get; }
        double trmInternalRentMultiplier { get; }
        double trmOfficialRentMultiplier { get; }
    }
}
