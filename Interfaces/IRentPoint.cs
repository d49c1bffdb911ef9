/*
 * A rent point in a group Guid, with separate internal and official point values, a category, a
 * name and a key.
 */
using System;

namespace Interfaces
{
    public interface IRentPoint
    {
        Guid pID { get; }
        Guid pGroup { get; }
        string pPer { get; }
        string pName { get; }
        string pCategory { get; }

        double pInternalPoints { get; }
        double pOfficialPoints { get; }

        // ========================

        string Key { get; }
    }
}
