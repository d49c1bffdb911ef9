/*
 * Returns true when the bound value equals the converter parameter, either by object.Equals or,
 * for an enum value, when its member name matches the parameter's text. ConvertBack always returns
 * false. A lazily created shared instance is exposed through Single.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MibeTo.Converters
{
    public class IsEqualConverter : IValueConverter
    {
        private static IsEqualConverter _singleton;
        public static IsEqualConverter Single
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new IsEqualConverter();
                }
                return _singleton;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equals covers two nulls and same-typed equal values before any name comparison.
            if (Equals(value, parameter))
            {
                return true;
            }
            else if (value == null || parameter == null)
            {
                return false;
            }
            else if (value is Enum)
            {
                // An enum value with no defined name, such as a combination of flags, gives null
                // from GetName and so false.
                return Enum.GetName(value.GetType(), value) == parameter.ToString();
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
