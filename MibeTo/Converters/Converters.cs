using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MibeTo.Converters
{
    /// <summary>
    /// true shows, false collapses.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a true bool collapses, null included; a collapsed element takes
            // no space in the layout.
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both read back as false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>
    /// true collapses, false shows.
    /// </summary>
    public class BoolToVisibilityInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a true bool is shown, null included.
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both read back as true.
            return !(value is Visibility && (Visibility)value == Visibility.Visible);
        }
    }

    /// <summary>
    /// Adds the parameter to an integer value (a year "from" is the year "to" before it plus one).
    /// </summary>
    public class AddIntegersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // Null stays null, and a missing parameter adds 0. Both are read with the binding's
            // culture, e.g. 2019 with parameter "1" gives 2020; text that isn't a number throws.
            return System.Convert.ToInt32(value, culture) + System.Convert.ToInt32(parameter ?? 0, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return System.Convert.ToInt32(value, culture) - System.Convert.ToInt32(parameter ?? 0, culture);
        }
    }

    /// <summary>
    /// The first number less all the others (a width less the widths beside it).
    /// </summary>
    public class MinusConverter2 : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any value isn't a double (null or unset included), UnsetValue is returned so that
            // the binding falls back to its fallback value.
            if (values.Length == 0 || values.Any(v => !(v is double)))
                return DependencyProperty.UnsetValue;
            // Never below zero: 300 less 80 and 40 gives 180, and 100 less 150 gives 0.
            return Math.Max(0, (double)values[0] - values.Skip(1).Sum(v => (double)v));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // For one-way bindings only.
            return null;
        }
    }

    /// <summary>
    /// An organisation's logo (oLogo) as an image source: a serialised ImageStruct, the form the report web server reads too.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both a LINQ Binary and a plain byte array are accepted; null, empty or any other
            // value gives no image.
            byte[] bytes = value is System.Data.Linq.Binary ? ((System.Data.Linq.Binary)value).ToArray() : value as byte[];
            if (bytes == null || bytes.Length == 0)
                return null;

            return Landscape.Data.Helper.Formatter<ProValPlugin.WebServer.ImageStruct>.Deserialize(bytes).CreateSource();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
