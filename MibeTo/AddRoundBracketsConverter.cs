/*
 * WPF value converter that wraps a bound value in round brackets, so 5 displays as "(5)";
 * converting back returns the input unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MibeTo
{
    public class AddRoundBracketsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The string form is checked too, so a value that prints as empty yields an empty
            // string and not a bare "()".
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return string.Empty;

            return string.Format("({0})", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

}
