/*
 * A collection of cWorkCost items that also reports itself under a fixed source name through
 * IWarningSource. Its constructors only forward their arguments to ThreadSafeCollection.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// A class that holds development costs as a collection in the LTCF
    /// </summary>
    public class cWorkCosts : ThreadSafeCollection<cWorkCost>, IWarningSource
    {
        #region constructors

        public cWorkCosts(ICalculator parent)
            : base(parent) { }

        public cWorkCosts(ICalculator parent, int myID)
            : base(parent, myID) { }

        public cWorkCosts(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty) { }

        public cWorkCosts(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID) { }
        #endregion constructors

        /// <summary>
        /// Reading this always gives "Works costs", and any attempt to set it throws
        /// ApplicationException, so callers must treat it as read-only.
        /// </summary>
        public string SourceName
        {
            get { return "Works costs"; }
            set { throw new ApplicationException("We do not expect to set this here"); }
        }
    }
}
