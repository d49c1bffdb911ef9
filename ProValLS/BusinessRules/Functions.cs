namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Holds only the enum, which is named as Functions.KindOfUnits.
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// The kinds of units that an amount is shared out among.
        /// </summary>
        public enum KindOfUnits
        {
            Residential,
            Commercial
        }
    }
}
