/*
 * A MenuItem that can optionally swap in a ControlTemplate resource named MenuItemNoHighlight.
 */
namespace Landscape.Plugin
{
    using System.Windows.Controls;
    using System.Windows;

    public class PermissionMenuItem : MenuItem
    {
        public PermissionMenuItem(bool overrideTemplate)
        {
            // override with the nohighlight template?

            if (overrideTemplate)
            {
                // If no resource with that key is found, or it is not a ControlTemplate, the
                // default MenuItem template stays.
                if (TryFindResource("MenuItemNoHighlight") is ControlTemplate template)
                    Template = template;
            }
        }
    }
}
