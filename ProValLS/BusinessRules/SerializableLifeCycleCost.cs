using System.Reflection;
using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// An answer holding a life cycle cost: it is written as the cost's key, and read back as the life
    /// cycle cost of that key among those loaded (cProValBase.AllLifeCycleCostData).
    /// </summary>
    public class SerializableLifeCycleCost : Answer<ILifeCycleCost>
    {
        public SerializableLifeCycleCost(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public override bool saxDeserialiseAttribute(string name, string value)
        {
            if (name != "Value")
                return base.saxDeserialiseAttribute(name, value);
            // Only the Value attribute is read here. A null or empty value clears the answer; any
            // other value is used as a key into AllLifeCycleCostData.
            SetValue(string.IsNullOrEmpty(value) ? null : cProValBase.AllLifeCycleCostData[value]);
            return true;
        }
    }
}
