using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Landscape
{
    /// <summary>
    /// Converts the duplicate status of a BSRow into a Brush, to use as a background on duplicate rows.
    /// </summary>
    public class BSRowBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-bool value gives Transparent, so only an explicit true is coloured.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isDuplicate = (value is bool) && (bool)value;
            return isDuplicate ? Brushes.LightCoral : Brushes.Transparent;

        }

        /// <summary>
        /// Throws on any call, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("We do not need to convert back");
        }
    }
}
