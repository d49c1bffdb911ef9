/*
 * Chooses the browser engine and records it in AppGlobal.Browsers.BrowserType. Init checks that no
 * ChromeBrowser assembly built for the other bitness is loaded, then initializes the DRABETRO
 * Chrome browser. Any exception along the way selects CoreChromeBrowser instead. ShutDown acts
 * only when BrowserType names the DRABETRO engine, so Init should run before it.
 */
using System;

namespace DRABETRO
{
    public static class Browser
    {
        [STAThread]
        private static void Main()
        {
            Init();
        }

        public static AppGlobal.BrowserTypes Init()
        {
            try
            {
                // A 64-bit process must not have the ".32" assembly loaded, and a 32-bit process
                // must not have the ".64" one; throwing sends control to the fallback.
                if (Environment.Is64BitProcess)
                {
                    foreach (System.Reflection.Assembly assemblyItem in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assemblyItem.GetName().Name == "DRABETRO.ChromeBrowser.32")
                        {
                            throw new Exception();
                        }
                    }
                }
                else
                {
                    foreach (System.Reflection.Assembly assemblyItem in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assemblyItem.GetName().Name == "DRABETRO.ChromeBrowser.64")
                        {
                            throw new Exception();
                        }
                    }
                }
                DRABETRO.ChromeBrowser.Init.Now();

                // Reached only if Init.Now returned without throwing.
                AppGlobal.Browsers.BrowserType = AppGlobal.BrowserTypes.DRABETROChromeBrowser;
            }
            catch
            {
                //Something failed
                AppGlobal.Browsers.BrowserType = AppGlobal.BrowserTypes.CoreChromeBrowser;
            }
            return AppGlobal.Browsers.BrowserType;
        }

        public static void ShutDown()
        {
            if (AppGlobal.Browsers.BrowserType == AppGlobal.BrowserTypes.DRABETROChromeBrowser)
                DRABETRO.ChromeBrowser.Init.ShutDown();
        }
    }
}
