/*
 * A thread-safe collection of sensitivity scenarios. Its two constructors take a parent property,
 * with or without an id, and forward them to the base.
 */
using DRABETRO.BL.Core;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cSensitivityScenarios : ThreadSafeCollection<cSensitivityScenario>
    {
        public cSensitivityScenarios(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {

        }

        public cSensitivityScenarios(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {

        }
    }
}
