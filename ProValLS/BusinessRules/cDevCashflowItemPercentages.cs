/*
 * A thread-safe collection of cDevCashflowItemPercentage items. Its four constructors differ only
 * in whether a parent property and an id are supplied, and each hands its arguments unchanged to
 * the ThreadSafeCollection base.
 */
using DRABETRO.BL.Core;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cDevCashflowItemPercentages : ThreadSafeCollection<cDevCashflowItemPercentage>
    {
        #region Constructors
        public cDevCashflowItemPercentages(ICalculator parent)
            : base(parent)
        {
        }

        public cDevCashflowItemPercentages(ICalculator parent, int myID)
            : base(parent, myID)
        {
        }

        public cDevCashflowItemPercentages(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cDevCashflowItemPercentages(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
        #endregion //Constructors
    }
}
