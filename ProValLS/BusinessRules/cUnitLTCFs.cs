/*
 * Defines a typed collection of cUnitLTCF items with no behaviour of its own; its four
 * constructors just pass the parent calculator, plus an optional parent property and an optional
 * ID, to the base collection.
 */
using System.Reflection;
using System.Xml.Serialization;

using DRABETRO.BL.Core;


namespace ProValLS.BusinessRules
{
    public class cUnitLTCFs : ThreadSafeCollection<cUnitLTCF>
    {
        public cUnitLTCFs(ICalculator parent) 
            : base(parent)
        {
        }

        public cUnitLTCFs(ICalculator parent, int myID) 
            : base(parent, myID)
        { }

        public cUnitLTCFs(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty)
        {

        }

        public cUnitLTCFs(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID)
        { }
    }
}
