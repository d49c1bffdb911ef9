using System.Windows;
using System.Windows.Media;
using Landscape.Plugin;

namespace Landscape
{
    public static class Extenders
    {
        /// <summary>
        /// The host (main window) that shows the element: the first IHost2 above it, else the program's main window.
        /// </summary>
        public static IHost2 GetHost(DependencyObject element)
        {
            // Follows the visual parent where there is one and otherwise the logical parent. The
            // logical parent also reaches past the end of a popup's visual tree.
            for (var e = element; e != null; e = (e is Visual || e is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(e) : null) ?? LogicalTreeHelper.GetParent(e))
                if (e is IHost2)
                    return (IHost2)e;
            // Null when the main window is not an IHost2.
            return System.Windows.Application.Current.MainWindow as IHost2;
        }
    }
}
