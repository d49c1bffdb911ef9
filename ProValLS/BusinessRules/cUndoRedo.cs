using System;
using System.Collections.Specialized;
using System.Reflection;

using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Undo/redo recorder that checks the enclosing appraisal before each change is logged.
    /// </summary>
    public class cUndoRedo : UndoRedo
    {
        public cUndoRedo(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public int Do(AnswerLightBase target, Object oldvalue, Object newvalue)
        {
            // When no cBusinessAppraisal is found above, the check is skipped and the change is
            // still recorded.
            var appraisal = search(); // The parent is not yet set - so try and find the appraisal by going up.
            appraisal?.CheckSensitivity();

            // Stamped with the current user and local time.
            return base.Do(target, oldvalue, newvalue, DRABETRO.BL.Core.CalculatorBase.CurrentUsername, DateTime.Now);
        }

        public int Do(IThreadSafeCollection target, Type childType, PropertyInfo childParentProperty, 
                      int childPropID, String data, int pos, NotifyCollectionChangedAction collectionAction)
        {
            // The parent is not yet set - so try and find the appraisal by going up.
            var appraisal = search();
            appraisal?.CheckSensitivity();

            return base.Do(target, childType, childParentProperty, childPropID, data, pos, collectionAction,
                           DRABETRO.BL.Core.CalculatorBase.CurrentUsername, DateTime.Now);
        }

        /// <summary>
        /// Walks up from ParentElement and stops at the first cBusinessAppraisal; null if the chain
        /// ends first.
        /// </summary>
        private cBusinessAppraisal search()
        {
            ICalculator tmp = ParentElement;
            while (tmp != null && !(tmp is cBusinessAppraisal)) tmp = tmp.ParentElement;
            return tmp as cBusinessAppraisal;
        }

    } // end class cUndoRedo
}
