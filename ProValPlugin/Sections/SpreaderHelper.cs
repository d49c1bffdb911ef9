using System.Windows;
using System.Windows.Controls;
using SelleRia;
using ProValLS.BusinessRules;

namespace ProValPlugin.Sections
{
    public static class SpreaderHelper
    {
        /// <summary>
        /// The content of a spread button: "Spread" and the spread method of the spreader, which follows its changes.
        /// </summary>
        public static FrameworkElement createSpreadButton(SpreadableBase spreader)
        {
            // Without a spreader the text stays the plain localised "Spread".
            var text = new TextBlock
            {
                Text = "Spread".LocalisedWithComment("Spread costs"),
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 10.0
            };
            // With a spreader, the binding replaces the text and follows SpreadMethod. A method
            // displayed as M shows "Spread (M)" in English.
            var method = spreader == null ? null : BindingHelper.CreateBinding("SpreadMethod", spreader);
            if (method != null)
            {
                method.StringFormat = "Spread".LocalisedWithComment("Spread costs") + " ({0})";
                text.SetBinding(TextBlock.TextProperty, method);
            }
            return text;
        }
    }
}
