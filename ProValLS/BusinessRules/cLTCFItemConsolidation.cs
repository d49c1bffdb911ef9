using LandscapeHelper;
using DRABETRO.BL.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Class to contain a consolidation long-term cashflow - working out the LTCF for the appraisal given its schemes' LTCFs.
    /// </summary>
    public class cLTCFItemConsolidation : cLTCFItemBase
    {
        #region constructors

        /// <summary>
        /// Consolidation line items add no state; every constructor passes straight to
        /// cLTCFItemBase.
        /// </summary>
        public cLTCFItemConsolidation(ICalculator parent, int propID)
            : this(parent, null, propID) { }

        public cLTCFItemConsolidation(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID) { }
        #endregion constructors
    }
}
