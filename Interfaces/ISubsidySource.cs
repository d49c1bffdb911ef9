/*
 * An ordered, named subsidy source with flags for requiring a set-aside and for inflating it.
 */
using System;

namespace Interfaces
{
    public interface ISubsidySource
    {
        Guid ssID { get; }
        string ssName { get; }
        int ssOrder { get; }

        bool ssRequiresSetAside { get; }
        bool ssInflateSetAside { get; }
    }
}
