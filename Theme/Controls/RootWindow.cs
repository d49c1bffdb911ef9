using System.Windows;

namespace Theme.Controls
{
    /// <summary>
    /// The base of the program's dialog windows.
    /// </summary>
    public class RootWindow : Window
    {
    }
}
