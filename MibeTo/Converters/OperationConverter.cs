/*
 * When the parameter text is "Divide", starts from 1 and divides it by each bound value in turn.
 * Values 4 and 5 give 1/4 = 0.25 and then 0.25/5 = 0.05. Any null or zero value makes the result
 * null. Values that will not convert to decimal are skipped.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MibeTo.Converters
{
    public class OperationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int baseValue = 1;
            decimal? returnDecimal = null;
            try
            {
                // Any other parameter, or an empty values array, leaves the result null. A null
                // parameter throws here, and the exception is logged with null returned.
                if (parameter.ToString() == "Divide")
                    foreach (object value in values)
                    {
                        if (value == null)
                            return null;
                        decimal? baseDecimal = System.Converter.TryConvert<decimal>(value);

                        if (baseDecimal != null)
                        {
                            if (baseDecimal.Value == 0)
                            {
                                return null;
                            }
                            else
                            {
                                // On the first convertible value the running result is still null,
                                // so baseValue 1 becomes the dividend.
                                returnDecimal = (returnDecimal ?? baseValue) / baseDecimal.Value;
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.Debug.WriteToLog(()=> $"Error in {GetType()}: {ex}");
            }
            return returnDecimal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
