/*
 * Starts the CefSharp Chromium runtime process-wide with default settings, and shuts it down while
 * ignoring any exception from shutdown.
 */
using CefSharp;
using System;

namespace DRABETRO.ChromeBrowser
{
    public class Init
    {
        public static void Now()
        {
            // init globally
            Cef.Initialize(new CefSettings());
        }

        public static void ShutDown()
        {
            try
            {
                // shutdown globally
                Cef.Shutdown();
            }
            catch (Exception)
            {
            }
        }
    }
}
