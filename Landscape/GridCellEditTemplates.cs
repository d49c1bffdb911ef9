/*
 * Supplies WPF binding converters that keep no state: one narrows a numeric width, three turn a
 * nullable byte code into Visible or Collapsed, one merges a section's items and two more values
 * into one list, and one strips hyphens from text on its way back to the source. The three
 * byte-code converters accept separate sets of codes, so at most one returns Visible for a given
 * code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Landscape.Helper.ThreadedCollections;
using Landscape.Business.Data;
using Landscape.Data;
using System.Windows.Markup;

namespace Landscape
{
    /// <summary>
    /// Adjusts the width of a control
    /// </summary>
    public class AdjustWidthConverter : IValueConverter
    {
        /// <summary>
        /// Takes a fixed 25 off the value once it converts to double, so 200 becomes 175; when the
        /// conversion yields no value the result is a fixed 10.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = Converter.TryConvert<double>(value);

            return v != null ? v.Value - 25 : 10;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged; the 25 taken off in Convert is not added back.
            return value;
        }
    }



    /// <summary>
    /// Converts an aggregation type number
    /// </summary>
    public class AggregationTypeNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed byte or null; any other type, such as a boxed int,
            // makes this cast throw.
            var v = (byte?)value;

            // Only codes 1, 2, 4, 5 and 10 give Visible; null and every other code, such as 3,
            // give Collapsed.
            if (v != null && (v == 1 || v == 2 || v == 4 || v == 5 || v == 10))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("We do not need to convert back");
        }
    }

    /// <summary>
    /// Converts an aggregation type date
    /// </summary>
    public class AggregationTypeDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = (byte?)value;

            // Visible only for codes 22 and 23.
            if (v != null && (v == 22 || v == 23))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("We do not need to convert back");
        }
    }

    /// <summary>
    /// Converts an aggregation type text
    /// </summary>
    public class AggregationTypeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = (byte?)value;

            // Code 0 is distinct from null here: 0 shows, while null collapses.
            if (v != null && (v == 0))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("We do not need to convert back");
        }
    }

    public class UDQMergerConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any count other than three returns null instead of a list.
            if (values.Length != 3)
                return null;

            var returnObject = new List<object>();

            // values[0] must be a UDQAppraisalSection, or the cast throws. Its items come first in
            // order, then values[1] and values[2], so a section yielding two items gives a
            // four-element list.
            foreach (var item in (UDQAppraisalSection)values[0])
                returnObject.Add(item);

            returnObject.Add(values[1]);
            returnObject.Add(values[2]);

            return returnObject;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot perform reverse-conversion");
        }
    }

    public class CheckFqNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Removes every hyphen before the text reaches the source, so "ab-12-c" becomes
            // "ab12c". Null and empty strings pass through unchanged, and a non-string value makes
            // the cast throw.
            var v = (string)value;
            if (string.IsNullOrEmpty(v))
                return v;
            v = v.Replace("-", "");
            return v;
        }
    }
}
