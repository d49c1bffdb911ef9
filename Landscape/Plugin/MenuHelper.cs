/*
 * Finds the ContextMenu that applies to a clicked element by walking the WPF visual tree.
 * GetContextMenu starts a search that climbs from the element through its ancestors. At each
 * ancestor, that ancestor's descendants are searched depth-first before the climb goes on, so a
 * menu on a nearby sibling can win over one further up. Each element is checked by reflecting on a
 * property named ContextMenu and testing whether its current value is a ContextMenu.
 */
namespace Landscape.Plugin
{
    using System.Windows.Controls;
    using System.Reflection;
    using LandscapeHelper;
    using System.Windows;
using System.Windows.Media;

    public class MenuHelper
    {
        /// <summary>
        /// Returns the element whose ContextMenu property holds a menu, or null once the climb runs
        /// out of parents.
        /// </summary>
        private static object GetFirstParentElementWithContextMenu(object child)
        {
            if (child == null) return child;

            if (child is DependencyObject)
            {
                // Check - this one has the ContextMenu property
                var pi = child.GetType().GetProperty("ContextMenu");
                if (pi == null) return null;
                
                // Get the actual value of the property
                if (pi.GetValue(child, null) is ContextMenu)
                    return child;
            }

            // An object that is not a FrameworkElement is passed on as null here.
            var parent = VisualTreeHelperEx.GetParent(child as FrameworkElement);

            // Descendants of the parent are searched before climbing further, so a menu on a
            // sibling of the starting element is preferred to one on a higher ancestor.
            var success = GetFirstChildElementWithContextMenu(parent);
            if (success != null) return success;

            return GetFirstParentElementWithContextMenu(parent);
        }

        public static ContextMenu GetContextMenu(object originalSource)
        {
            var parent = GetFirstParentElementWithContextMenu(originalSource);
            if (parent == null) return null;

            var pi = parent.GetType().GetProperty("ContextMenu");
            if (pi == null) return null;

            var original = pi.GetValue(parent, null) as ContextMenu;
            if (original == null) return null;

            return original;
        }

        /// <summary>
        /// Pre-order depth-first search: each FrameworkElement child is tested itself and then its
        /// whole subtree, before the next child. Children that are not FrameworkElements are
        /// skipped.
        /// </summary>
        private static object GetFirstChildElementWithContextMenu(object parent)
        {
            // check for grids children...
            if (parent == null) return parent;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent as DependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(parent as DependencyObject, i) as FrameworkElement;
                if (child != null)
                {
                    var pi = child.GetType().GetProperty("ContextMenu");
                    if (pi == null) return null;

                    if (pi.GetValue(child, null) is ContextMenu)
                        return child;

                    child = GetFirstChildElementWithContextMenu(child) as FrameworkElement;
                    if (child != null) return child;
                }
            }

            return null;
        }
    }
}
