/*
 * A thread-safe collection of input/output entries for a sensitivity scenario. Both constructors
 * require a parent property and forward all their arguments to ThreadSafeCollection.
 */
using System.Reflection;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public class cSensitivityScenarioInputOutputs : ThreadSafeCollection<cSensitivityScenarioInputOutput>
    {
        #region Constructors
        public cSensitivityScenarioInputOutputs(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cSensitivityScenarioInputOutputs(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {

        }
        #endregion //Constructors
    }
}
