/*
 * Defines acquisition costs as cost items built on cCostBase, held in a thread-safe collection.
 * The collection reports "Acquisition costs" as its warning source name and throws an
 * ApplicationException on any attempt to set it. Each cost reports its type's full name as its
 * cache ID, so all acquisition costs share one cache ID.
 */
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cAcquisitionCosts : DRABETRO.BL.Core.ThreadSafeCollection<cAcquisitionCost>, DRABETRO.BL.Core.IWarningSource
    {
        public cAcquisitionCosts(DRABETRO.BL.Core.ICalculator parent) : base(parent)
        { }

        public cAcquisitionCosts(DRABETRO.BL.Core.ICalculator parent, int myID) : base(parent, myID)
        { }

        public cAcquisitionCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty)
        { }

        public cAcquisitionCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID)
        { }

        public string SourceName
        {
            get { return "Acquisition costs"; }
            set { throw new System.ApplicationException("We do not expect to set this here"); }
        }
    }

    public class cAcquisitionCost : cCostBase
    {
        /// <summary>
        /// Passes a null parent property through to the fuller constructor.
        /// </summary>
        public cAcquisitionCost(DRABETRO.BL.Core.ICalculator parent, int propID) : this(parent, null, propID) { }

        public cAcquisitionCost(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {            
        }

        public override string GetCacheID() { return typeof(cAcquisitionCost).FullName; }

    }
}
