namespace Landscape.Plugin
{
    /// <summary>
    /// A document (property page) that must be told before its tab closes, to save or warn.
    /// </summary>
    public interface IClose
    {
        /// <summary>
        /// Called before the tab closes, while the document can still save or warn.
        /// </summary>
        void Close();
    }
}
