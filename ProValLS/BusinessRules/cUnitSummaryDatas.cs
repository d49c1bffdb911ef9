/*
 * A thread-safe collection of cUnitSummaryData items. Its four constructors only pass the parent,
 * an optional parent property and an optional ID on to the base collection.
 */
using System.Reflection;
using DRABETRO.BL.Core;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cUnitSummaryDatas : ThreadSafeCollection<cUnitSummaryData>
    {
        public cUnitSummaryDatas(ICalculator parent) : base(parent) { }
        public cUnitSummaryDatas(ICalculator parent, int myID) : base(parent, myID) { }

        public cUnitSummaryDatas(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }

        public cUnitSummaryDatas(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID) { }
    }
}
