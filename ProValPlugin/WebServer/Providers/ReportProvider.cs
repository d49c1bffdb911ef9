namespace ProValPlugin.WebServer.Providers
{
    /// <summary>
    /// The kinds of report that the report selector lists (IReport.rType; 2 serves both).
    /// </summary>
    public static class ReportProvider
    {
        /// <summary>
        /// Do not give 2 to a new member: the summary keeps 2 for both kinds.
        /// </summary>
        public enum ReportType : byte
        {
            Standard = 0,
            Combine = 1,
        }
    }
}
