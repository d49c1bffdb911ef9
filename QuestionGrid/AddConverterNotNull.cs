using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace QuestionGrid
{
    /// <summary>
    /// The sum of the values that are given (a rate and the margin over it): values that are missing count for
    /// nothing; no value at all gives none.
    /// </summary>
    public class AddConverterNotNull : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, unset and blank values are dropped before summing; for example 2.5, null and
            // "1" give 3.5.
            var given = values.Where(v => v != null && v != DependencyProperty.UnsetValue && !(v is string && string.IsNullOrWhiteSpace((string)v))).ToList();
            if (given.Count == 0)
                return null;
            return given.Sum(v => System.Convert.ToDecimal(v, culture));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Nothing is written back: DoNothing for every target leaves each source as it is.
            return targetTypes.Select(t => Binding.DoNothing).ToArray();
        }
    }
}
