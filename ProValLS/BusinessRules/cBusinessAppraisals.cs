/*
 * A thread-safe collection of cBusinessAppraisal items. Its four constructors add nothing of their
 * own; each passes its parent, optional parent property and optional id straight to
 * ThreadSafeCollection.
 */
using DRABETRO.BL.Core;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public class cBusinessAppraisals : ThreadSafeCollection<cBusinessAppraisal>
    {
        public cBusinessAppraisals(ICalculator parent)
            : base(parent)
        {
        }

        public cBusinessAppraisals(ICalculator parent, int myID)
            : base(parent, myID)
        {
        }

        public cBusinessAppraisals(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cBusinessAppraisals(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
    }
}
