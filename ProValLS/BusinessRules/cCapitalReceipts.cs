/*
 * Declares a thread-safe collection of cCapitalReceipt items. Its constructors cover each mix of
 * optional parent property and id and forward them unchanged to ThreadSafeCollection, because the
 * class has no other members.
 */
using DRABETRO.BL.Core;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cCapitalReceipts : ThreadSafeCollection<cCapitalReceipt>
    {
        #region Constructors
        public cCapitalReceipts(ICalculator parent)
            : base(parent)
        {
        }

        public cCapitalReceipts(ICalculator parent, int myID)
            : base(parent, myID)
        {
        }

        public cCapitalReceipts(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cCapitalReceipts(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
        #endregion //Constructors
    }
}
