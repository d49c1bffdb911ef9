namespace Landscape.Plugin
{
    /// <summary>
    /// Keyboard commands that the host passes on to the open document.
    /// </summary>
    public enum KeyDownCombinations
    {
        /// <summary>
        /// This is the one command passed on to the open document.
        /// </summary>
        ExpandAll,
    }
}
