namespace Landscape.Plugin
{
    /// <summary>
    /// The edit commands of the main menu, passed on to the control that has the focus.
    /// </summary>
    public interface IMenus
    {
        void Clear();

        void Cut();

        void Copy();

        void Paste();

        void CopyAcross(bool copyLeft, bool copyRight);
    }
}
