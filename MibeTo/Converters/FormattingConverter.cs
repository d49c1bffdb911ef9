/*
 * When a string parameter is given, the bound value is used as a .NET format string and the sample
 * number 1234567.89 is formatted with it under the current UI culture. Only the parameter's type
 * matters, not its content. Without a string parameter, the value's own text is shown. ConvertBack
 * returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LandscapeHelper.International;

namespace MibeTo.Converters
{
    public class FormattingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (parameter is string)
            {
                try
                {
                    if (value == null)
                        return String.Empty;
                    // The interpolation builds "{0:N2}" from a value of "N2", which gives
                    // "1,234,567.89" in an English culture. Null gives empty text, and a format
                    // that string.Format rejects gives the fixed fallback message.
                    return String.Format(CultureInfo.CurrentUICulture, $@"{{0:{value}}}", 1234567.89);
                }
                catch (ArgumentNullException ex)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                    LandscapeHelper.Debug.WriteToLog(() => $"Error in {GetType()}: {ex}");

                    return String.Empty;
                }
                catch (FormatException formatException)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                    LandscapeHelper.Debug.WriteToLog(()=> $"Error in {GetType()}: {formatException}");
                    return "Unknown Format (try c}";
                }
            }
            else
            {
                return value?.ToString() ?? String.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
