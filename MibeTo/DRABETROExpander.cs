using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// The program's expander (the collapsible panels of the sections).
    /// </summary>
    public class DRABETROExpander : Expander
    {
    }
}
