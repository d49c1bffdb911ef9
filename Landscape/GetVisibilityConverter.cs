using System;
using System.Windows;
using System.Windows.Data;

namespace Landscape
{
    /// <summary>
    /// Shows a scroll bar only when the content (the first value, ExtentHeight) is higher than its view (the second, ActualHeight).
    /// </summary>
    public class GetVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Missing or non-double values, such as DependencyProperty.UnsetValue before layout,
            // keep the bar visible.
            if (values.Length < 2 || !(values[0] is double) || !(values[1] is double))
                return Visibility.Visible;
            // The test is strictly greater: 500 over 400 shows the bar, 400 over 400 collapses it.
            return (double)values[0] > (double)values[1] ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
