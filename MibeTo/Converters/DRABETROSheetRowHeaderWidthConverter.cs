/*
 * Computes a width as the first of two bound values minus the second, each read as a double, with
 * a null entry counting as zero. Any input count other than two returns the input array itself.
 * ConvertBack returns null.
 */
using LandscapeHelper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MibeTo.Converters
{
    public class DRABETROSheetRowHeaderWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double NewWidth = 0;

            // With the wrong number of bindings the caller receives the object array, not a
            // number.
            if (values.Length != 2) return values;

            try
            {
                if (values[0] != null)
                {
                    NewWidth += Converter.TryConvert<Double>(values[0], 0);
                }

                if (values[1] != null)
                {
                    NewWidth -= Converter.TryConvert<Double>(values[1], 0);
                }

                // For example, 300 and 45 give 255, and a null first value with 45 gives -45.
                return NewWidth;
            }
            catch (Exception ex)
            {
                // On an exception the debug break helper and the log run, and the width
                // accumulated so far is returned, possibly just the first value.
                DebugOnlyBase.Break();
                Debug.WriteToLog(() => $"Error in {GetType()}: {ex}");
            }
            return NewWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
