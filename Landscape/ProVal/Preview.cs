using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Landscape.ProVal
{
    /// <summary>
    /// The tooltip of a tree node: the key/value pairs that the node's item gives for its preview, one a line.
    /// </summary>
    public class Preview : ItemsControl
    {
        public Preview()
        {
            // Each item shows as "Key: Value", so items need readable Key and Value properties for
            // both bindings to resolve.
            var line = new FrameworkElementFactory(typeof(TextBlock));
            line.SetBinding(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0}: {1}",
                Bindings = { new Binding("Key"), new Binding("Value") }
            });
            ItemTemplate = new DataTemplate { VisualTree = line };
        }
    }
}
