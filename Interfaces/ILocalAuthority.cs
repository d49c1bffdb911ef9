using System;

namespace Interfaces
{
    public interface ILocalAuthority
    {
        Guid laID { get; }
        string laName { get; }
        string laTCI { get; }
        short laCode { get; }
        string laCounty { get; }
        string laRegion { get; }
        string laInvRegion { get; }
        double laEarnings { get; }
        bool laDisplay { get; }

        /// <summary>
        /// The first year the LA is valid for reporting purposes
        /// </summary>
        short laStartYear { get; }

        /// <summary>
        /// The final year the LA is valid for reporting purposes
        /// </summary>
        short? laEndYear { get; }
    }
}
