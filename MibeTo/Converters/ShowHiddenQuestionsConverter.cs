/*
 * Builds the label "Show hidden questions (n)" from the bound value through string interpolation,
 * which uses the value's ToString(). A count of 3 gives "Show hidden questions (3)". ConvertBack
 * returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LandscapeHelper.International;

namespace MibeTo.Converters
{
    public class ShowHiddenQuestionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                // A null value gives empty text rather than a label with empty parentheses.
                if (value == null)
                    return String.Empty;
                return $@"Show hidden questions ({value})";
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
                return "Unknown Format";
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
