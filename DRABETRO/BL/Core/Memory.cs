/*
 * Frees memory on demand: it forces a full garbage collection, waits for finalizers, and on
 * Windows NT asks the OS to trim the process working set.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace DRABETRO.BL.Core
{
    public class Memory
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        public static void ReleaseMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both sizes tells Windows to remove as many pages as it can
                    // from the working set. Any exception in the whole sequence is swallowed.
                    SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }


            }
            catch (Exception)
            {
            }
        }
    }
}
