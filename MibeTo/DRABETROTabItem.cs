using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// A document tab of the program; its Content is the window it shows.
    /// </summary>
    public class DRABETROTabItem : TabItem, Landscape.Plugin.IPluginTab
    {
    }
}
