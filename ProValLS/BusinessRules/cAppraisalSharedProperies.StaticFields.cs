/*
 * Declares static state shared by all appraisal instances: a per-thread string builder, a request
 * counter, two lists, serialization and calculation flags, a list of opened calculators and a
 * saver job pool.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using Interfaces;

using ProValCashflow;
using DRABETRO.BL.Core;

#endregion

namespace ProValLS.BusinessRules
{
    [Serializable]
    public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IProVal, IHaveAppraisal, IHasCashflow
    {
        /// <summary>
        /// Thread-static, so each thread has its own builder; the field is null on every thread
        /// until assigned there.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;

        public static int LTCFRequestsCounter = 0;

        private static List<string> _tciBuildTypes = null;
        private static List<string> _tciSupplementaryOnCosts = null;

        public static bool SerializeCashflows = true;

        private static IList<ICalculator> _AppraisalsOpened = new List<ICalculator>();
        protected static JobPool saverPool = null;
        private static bool wasCalculating = false;
    }
}
