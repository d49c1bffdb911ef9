using Landscape.Data;

namespace ConfigurationSettings.Strongly_Typed_Helpers
{
    /// <summary>
    /// The global settings of the database, by name and type.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Whether the long term cashflows of the units are calculated to the end, however long it takes,
        /// instead of being cancelled after their time limit (the global "Never Stop Cashflow Calculations").
        /// </summary>
        public static bool NeverStopCashflowCalculations
        {
            // A missing global reads as false. The call has the same shape as the read in
            // DatabaseConfiguration.GetGlobal.
            get { return Connection.GetGlobal("Never Stop Cashflow Calculations", false, true); }
        }
    }
}
