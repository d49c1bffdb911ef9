using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Class to contain a line item of a long-term cashflow - the sum of an item's (scheme or project) line items.
    /// </summary>
    public class cLTCFItemLoan : cLTCFItemBase
    {
        #region constructors

        /// <summary>
        /// Loan line items add no state of their own; construction is entirely handled by
        /// cLTCFItemBase.
        /// </summary>
        public cLTCFItemLoan(ICalculator parent, int propID)
            : this(parent, null, propID) { }

        public cLTCFItemLoan(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID) { }
        #endregion constructors
    }
}
