namespace Landscape.ProVal
{
    /// <summary>
    /// The report types (IReport.rType) that the tree treats apart.
    /// </summary>
    public static class EReportType
    {
        /// <summary>
        /// A report run over every appraisal of a consolidation (see DRABETRO.UI.Controls.DrabetroTree.ReportTypes for 0 to 2).
        /// </summary>
        public const byte ERT_Batch = 3;
    }
}
