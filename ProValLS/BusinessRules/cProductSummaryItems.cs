/*
 * A thread-safe collection of cUnitSummaryData that can raise a Changed event on the dispatcher
 * thread and reports true from saxIgnoreMe.
 */
using DRABETRO.BL.Core;
using System;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cProductSummaryItems : ThreadSafeCollection<cUnitSummaryData>
    {
        public event EventHandler Changed;
        /// <summary>
        /// With no subscribers nothing happens. On the dispatcher thread the handlers run at once;
        /// on any other thread they are queued with BeginInvoke and run later, after NotifyChanged
        /// has returned.
        /// </summary>
        public void NotifyChanged()
        {
            if (Changed != null)
            {
                if (CalculatorBase.IsDispatcherThread)
                {
                    Changed(this, new EventArgs());
                }
                else
                {
                    CalculatorBase.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Changed(this, new EventArgs());
                    }));
                }
            }
        }

        #region Constructors
        /// <summary>
        /// Unlike the sibling collections, these constructors fill in the missing base argument
        /// themselves: null for the parent property here and in the next constructor, and -1 for
        /// the id in the one after.
        /// </summary>
        public cProductSummaryItems(ICalculator parent)
            : base(parent, null)
        {
        }

        public cProductSummaryItems(ICalculator parent, int myID)
            : base(parent, null, myID)
        {
        }

        public cProductSummaryItems(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty, -1)
        {
        }

        public cProductSummaryItems(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
        #endregion //Constructors

        public override bool saxIgnoreMe()
        {
            return true;
        }

        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            base.Serialize(writer);
        }
    }
}
