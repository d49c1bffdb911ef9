using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ProValPlugin
{
    /// <summary>
    /// Whether the mouse is over an element to its background: a light highlight, else none.
    /// </summary>
    public class HighlightConverter : IValueConverter
    {
        /// <summary>
        /// An alpha of 0x40 out of 0xFF is about a quarter opaque, so the element's content still
        /// shows through.
        /// </summary>
        private static readonly Brush Highlight = new SolidColorBrush(Color.FromArgb(0x40, 0x33, 0x99, 0xFF));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value counts as not hovered.
            return value is bool && (bool)value ? Highlight : Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; nothing is written back.
            return Binding.DoNothing;
        }
    }
}
