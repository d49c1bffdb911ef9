/*
 * Formats a bound value for display: null gives empty text, an IFormattable with a non-empty
 * string parameter uses that format and the binding's culture, and anything else gives its plain
 * ToString. ConvertBack leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProValPlugin
{
    /// <summary>
    /// A value to its text in the format given as the parameter ("c0", "#,0.00 %", ...).
    /// </summary>
    public class SimpleFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string format = parameter as string;
            if (!string.IsNullOrEmpty(format) && value is IFormattable)
                return ((IFormattable)value).ToString(format, culture);
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
