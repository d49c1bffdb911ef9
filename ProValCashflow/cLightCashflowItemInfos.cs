/*
 * Declares a typed thread-safe collection of cashflow item infos; its constructors only forward
 * the parent, an optional parent property and an optional ID to the base.
 */
using DRABETRO.BL.Core;
using System.Reflection;

namespace ProValCashflow
{
    /// <summary>
    /// Serves as the base of cLightCashflowInfo and as the type of its top, main and bottom
    /// partitions.
    /// </summary>
    public class cLightCashflowItemInfos : ThreadSafeCollection<cLightCashflowItemInfo>
    {
        #region Constructors
        public cLightCashflowItemInfos(ICalculator parent) : base(parent) { }
        public cLightCashflowItemInfos(ICalculator parent, int myID) : base(parent, myID) { }
        public cLightCashflowItemInfos(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
        public cLightCashflowItemInfos(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID) { }
        #endregion
    }
}
