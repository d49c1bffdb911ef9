using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// A class that contains an individual work cost item in a LTCF
    /// </summary>
    public class cWorkCost : cCostBase
    {
        #region constructors

        public cWorkCost(ICalculator parent, int propID)
            : this(parent, null, propID) { }

        public cWorkCost(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID) { }

        /// <summary>
        /// Every cWorkCost returns the same cache ID whatever its propID, because the ID is built
        /// from the type name alone.
        /// </summary>
        public override string GetCacheID()
        {
            return typeof(cWorkCost).FullName;
        }
        #endregion constructors
    }
}
