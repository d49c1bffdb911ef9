/*
 * Converts a byte to a bool for binding. Any non-zero byte gives true, and anything else,
 * including null, gives false. Converting back gives 1 for true and 0 otherwise.
 */
using System;
using System.Windows.Data;

namespace Landscape
{
    public class ByteToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                
            if (value is byte && (byte)value > 0)
                return true;

            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && ((bool)value))
                return (byte)1;
            return (byte)0;
        }
    }
}
