using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// The scroll bar under the columns of a cLightCashflow.
    /// </summary>
    public class DRABETROScrollViewerExtended : ScrollViewer
    {
    }

    /// <summary>
    /// The list of the column headers of a cLightCashflow.
    /// </summary>
    public class ExtentWidthListBox : ListBox
    {
    }

    /// <summary>
    /// The fixed column headers left and right of a cLightCashflow.
    /// </summary>
    public class cColumnHeadersControl : ItemsControl
    {
    }
}
