/*
 * Behaves exactly like the add-one converter: Convert returns an int-convertible value plus 1 and
 * ConvertBack returns it minus 1, so 4 displays as 5 and an edited 5 goes back as 4. Null, and
 * values that cannot be read as an int, are returned as they are.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MibeTo.Converters
{
    public class DisplayAddOneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }
            // A null result from TryConvert means the value is not an int, for example free text,
            // and it is handed back untouched.
            int? tryConvert = System.Converter.TryConvert<int>(value);
            if (tryConvert != null)
            {
                return tryConvert + 1;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }
            int? tryConvert = System.Converter.TryConvert<int>(value);
            if (tryConvert != null)
            {
                return tryConvert - 1;
            }
            return value;
        }
    }
}
