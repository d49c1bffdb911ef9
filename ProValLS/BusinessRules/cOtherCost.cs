/*
 * Defines other costs as plain cCostBase items with no added behaviour, held in a thread-safe
 * collection. The collection's warning source name is fixed as "Other costs", and setting it
 * throws an ApplicationException.
 */
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cOtherCosts : DRABETRO.BL.Core.ThreadSafeCollection<cOtherCost>, DRABETRO.BL.Core.IWarningSource
    {
        public cOtherCosts(DRABETRO.BL.Core.ICalculator parent) : base(parent)
        { }

        public cOtherCosts(DRABETRO.BL.Core.ICalculator parent, int myID) : base(parent, myID)
        { }

        public cOtherCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty)
        { }

        public cOtherCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID)
        { }

        public string SourceName
        {
            get { return "Other costs"; }
            set { throw new System.ApplicationException("We do not expect to set this here"); }
        }
    }

    public class cOtherCost : cCostBase
    {
        /// <summary>
        /// Chains to the fuller constructor with a null parent property.
        /// </summary>
        public cOtherCost(DRABETRO.BL.Core.ICalculator parent, int propID) : this(parent, null, propID) { }

        public cOtherCost(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {            
        }


        /// <summary>
        /// Each other cost reports its type's full name as the cache ID, shared by all instances.
        /// </summary>
        public override string GetCacheID() { return typeof(cOtherCost).FullName; }

    }
}
