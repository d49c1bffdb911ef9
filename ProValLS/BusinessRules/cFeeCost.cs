/*
 * Defines fee costs and their thread-safe collection, whose warning source name is fixed as
 * "Fees"; setting that name throws. A fee cost behaves like any other cCostBase item, except that
 * its total is only calculated when the appraisal analyses fees.
 */
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cFeeCosts : DRABETRO.BL.Core.ThreadSafeCollection<cFeeCost>, DRABETRO.BL.Core.IWarningSource
    {
        public cFeeCosts(DRABETRO.BL.Core.ICalculator parent) : base(parent)
        { }

        public cFeeCosts(DRABETRO.BL.Core.ICalculator parent, int myID) : base(parent, myID)
        { }

        public cFeeCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty)
        { }

        public cFeeCosts(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID)
        { }

        public string SourceName
        {
            get { return "Fees"; }
            set { throw new System.ApplicationException("We do not expect to set this here"); }
        }
    }

    public class cFeeCost : cCostBase
    {
        public cFeeCost(DRABETRO.BL.Core.ICalculator parent, int propID) : this(parent, null, propID) { }

        public cFeeCost(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {            
        }

        [DRABETRO.BL.Core.DependsOnAttribute(5408)]
        [DRABETRO.BL.Core.DependsOnAttribute(5407)]
        [DRABETRO.BL.Core.DependsOnAttribute(5394)]
        [DRABETRO.BL.Core.AffectsAttribute(5409)]
        public override void CalculateTotal()
        {
            // AnalyseFees is compared with true, so when it is false or null the base calculation
            // does not run and Total is set to 0 instead.
            if (Appraisal.AnalyseFees.GetValue() == true)
            {
                base.CalculateTotal();
            }
            else
            {
                Total.SetValue(0m);
            }
        }

        /// <summary>
        /// Every fee cost returns the same cache ID, its type's full name.
        /// </summary>
        public override string GetCacheID() { return typeof(cFeeCost).FullName; }
    }
}
