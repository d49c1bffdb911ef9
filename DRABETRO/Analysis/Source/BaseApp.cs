using System;
using DRABETRO.BL.Core;

namespace DRABETRO.Analysis.Source
{
    /// <summary>
    /// The name of the assembly that holds the calculation core, as the error log quotes it ("{BaseAppName.Core}.dll").
    /// </summary>
    public static class BaseAppName
    {
        /// <summary>
        /// Read from the assembly that defines HelperFuncs, so it names whichever core build is
        /// actually loaded.
        /// </summary>
        public static string Core => typeof(HelperFuncs).Assembly.GetName().Name;
    }

    /// <summary>
    /// The version of the assembly that holds the calculation core.
    /// </summary>
    public static class BaseAppVersion
    {
        public static Version Core => typeof(HelperFuncs).Assembly.GetName().Version;
    }
}
