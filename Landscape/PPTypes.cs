namespace Landscape
{
    /// <summary>
    /// What a PPMain page shows.
    /// </summary>
    public enum PPTypes
    {
        /// <summary>
        /// None is 0, the value a PPTypes field holds until it is set.
        /// </summary>
        None,
        CategoryAndAccountCodes,
        UserDefinedQuestions,
        OrganisationAndSites
    }
}
