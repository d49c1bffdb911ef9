/*
 * Tree view item that adds an IsEditing flag. The flag defaults to false and is stored as a
 * dependency property, so XAML can bind, style or trigger on it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Landscape
{
    public class PPTreeViewItem : TreeViewItem
    {
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool),
    typeof(PPTreeViewItem), new UIPropertyMetadata(false));

        /// <summary>
        /// This wrapper only reads and writes the registered property. WPF bindings bypass it, so
        /// logic added here would not always run.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return (bool)GetValue(IsEditingProperty);
            }
            set
            {
                SetValue(IsEditingProperty, value);
            }
        }
    }
}
