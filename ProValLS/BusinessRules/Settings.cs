using Landscape.Data;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// The global settings that the business rules read.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Whether schemes are valued on secondary land (the global "Secondary Land").
        /// </summary>
        public static bool SecondaryLand
        {
            // Not cached, so every read goes back to Connection; false is the default value passed
            // in.
            get { return Connection.GetGlobal("Secondary Land", false, true); }
        }
    }
}
