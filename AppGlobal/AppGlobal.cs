namespace AppGlobal
{
    /// <summary>
    /// The browsers that can show the reports.
    /// </summary>
    public enum BrowserTypes
    {
        IE,
        /// <summary>
        /// Alias with the same underlying value as IE, so the two names cannot both be case labels
        /// in one switch.
        /// </summary>
        BT_InternetExplorer = IE,
        DRABETROChromeBrowser,
        CoreChromeBrowser
    }

    /// <summary>
    /// What the program knows of its report browser: which one runs, where reports are written, and the PDF converter.
    /// </summary>
    public static class Browsers
    {
        public static BrowserTypes BrowserType { get; set; }

        public static string TempReportPath { get; set; }

        public static string Html2PdfConverter { get; set; }

        public static string Html2PdfConverterFixer { get; set; }
    }
}
