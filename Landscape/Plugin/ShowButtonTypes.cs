namespace Landscape.Plugin
{
    /// <summary>
    /// The buttons shown by the question popup of a tree node.
    /// </summary>
    public enum ShowButtonTypes
    {
        Close,
        OK,
        OKCancel,
    }
}
