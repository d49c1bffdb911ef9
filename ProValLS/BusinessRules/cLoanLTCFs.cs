/*
 * A typed collection of cLoanLTCF items whose constructors pass the parent calculator, optional
 * parent property and optional ID straight to ThreadSafeCollection.
 */
using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;

namespace ProValLS.BusinessRules
{
    public class cLoanLTCFs : ThreadSafeCollection<cLoanLTCF>
    {
        #region constructors

        /// <summary>
        /// The overloads differ only in which of the property and ID arguments they supply.
        /// </summary>
        public cLoanLTCFs(ICalculator parent)
            : base(parent) { }

        public cLoanLTCFs(ICalculator parent, int myID)
            : base(parent, myID) { }

        public cLoanLTCFs(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty) { }

        public cLoanLTCFs(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID) { }
        #endregion constructors
    }
}
