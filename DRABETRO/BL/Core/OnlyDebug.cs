/*
 * Debug-only hooks. Conditional("DEBUG") removes every call to these methods when the calling code
 * is compiled without DEBUG, so NotImplemented throws only in debug builds.
 */
using System;
using System.Diagnostics;

namespace DRABETRO.BL.Core
{
    public class OnlyDebug
    {
        [Conditional("DEBUG"), DebuggerNonUserCode]
        public static void Break()
        {
        }

        [Conditional("DEBUG")]
        public static void NotImplemented()
        {
            throw new NotImplementedException();
        }


        [Conditional("DEBUG"), DebuggerNonUserCode]
        static void Pause()
        {
            Debugger.Break();
        }
    }
}
