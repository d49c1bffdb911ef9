/*
 * Formats a bound value as a whole number followed by " %" using the current culture. The value is
 * not multiplied by 100, so 12.6 shows "13 %" and 0.25 shows "0 %". Null shows empty text. Values
 * that are not formattable, such as strings, show their own text followed by " %". ConvertBack
 * returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LandscapeHelper.International;

namespace MibeTo.Converters
{
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return String.Empty;
                // The "0" custom format rounds to an integer. A format error returns the fixed
                // fallback text instead.
                return String.Format(@"{0:0} %", value);
            }
            catch (ArgumentNullException ex)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.Debug.WriteToLog(() => String.Format("Error in {0}: {1}", GetType(), ex));

                return String.Empty;
            }
            catch (FormatException formatException)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.Debug.WriteToLog(() => String.Format("Error in {0}: {1}", GetType(), formatException));
                return "Unknown Format (try c}";
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
