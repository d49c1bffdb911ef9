using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// The program's button.
    /// </summary>
    public class DRABETROButton : Button
    {
    }
}
