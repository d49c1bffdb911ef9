/*
 * Supplies WPF binding converters that turn bound values into display text or brushes, plus one
 * that parses edited money text back into a number. FormatRangeHeaderConverter receives
 * alternating value/format pairs from a multi-binding and joins the formatted results into a
 * single "first ... second" string. The boolean converters read a bool or bool? and pick a brush
 * from system colours, fixed brushes or an application resource. MoneyConverter shows numbers as
 * whole currency amounts and parses edited text, such as "12k" or "£1,500", back to a decimal.
 * None of the converters keeps state, so the binding engine may call them in any order.
 */
using LandscapeHelper;
using SelleRia;
using System;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MibeTo.Converters
{
    /// <summary>
    /// Values come as pairs of (value, format string), so only two or four entries are handled; any
    /// other count returns an empty string. For example, {5, "N2", 10, "N2"} gives "5.00 ...
    /// 10.00", with the exact text depending on the thread's current culture, because the culture
    /// argument is not passed to string.Format.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(object))]
    public class FormatRangeHeaderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;

            try
            {
                if (values.Count() == 2 || values.Count() == 4)
                {
                    object firstvalue = values[0];
                    object param = values[1];

                    // A null value that still has a format becomes decimal zero, so a missing
                    // number is shown as a formatted zero rather than dropped.
                    if (firstvalue == null && param != null)
                    {
                        firstvalue = 0M;
                    }

                    string first = string.Empty;
                    string second = string.Empty;

                    if (firstvalue != null)
                    {
                        first = firstvalue.ToString();

                        if (param != null)
                        {
                            // The number parse is tried before the date parse, so text that reads
                            // both ways is formatted as a number.
                            double? f = Converter.TryConvert<double>(first);

                            if (f.HasValue)
                            {
                                // The inner Format escapes the braces to build a composite format
                                // from the parameter, and the outer Format applies it; for
                                // example, "N2" becomes "{0:N2}".
                                first = string.Format(string.Format("{{0:{0}}}", param), f.Value);
                            }
                            else
                            {
                                DateTime d = DateTime.MinValue;

                                if (DateTime.TryParse(first, out d))
                                {
                                    // If the text parses as neither a number nor a date, first
                                    // keeps the value's plain ToString text without formatting.
                                    first = string.Format(string.Format("{{0:{0}}}", param), d);
                                }
                            }
                        }
                    }

                    // The second pair follows the same rules as the first, except that its number
                    // parse calls double.TryParse directly.
                    if (values.Count() == 4)
                    {
                        object secondvalue = values[2];
                        object param2 = values[3];

                        if (secondvalue == null && param2 != null)
                        {
                            secondvalue = 0M;
                        }

                        if (secondvalue != null)
                        {
                            second = secondvalue.ToString();

                            if (param2 != null)
                            {
                                double f = double.NaN;

                                if (double.TryParse(second, out f))
                                {
                                    second = string.Format(string.Format("{{0:{0}}}", param2), f);
                                }
                                else
                                {
                                    DateTime d = DateTime.MinValue;

                                    if (DateTime.TryParse(second, out d))
                                    {
                                        second = string.Format(string.Format("{{0:{0}}}", param2), d);
                                    }
                                }
                            }
                        }
                    }

                    result = first;

                    // The " ... " separator is added only when the second part has text, so a
                    // two-value call, or a second pair whose value and format are both null,
                    // yields just the first part.
                    if (second != string.Empty)
                    {
                        result += string.Format(" ... {0}", second);
                    }
                }
            }
            catch (Exception ex)
            {
                //Breakpoint
                DebugOnlyBase.Break();

                //Handle errors here.
                Converter.WriteToLog(() => string.Format("Error in {0}: {1}", GetType(), ex));

                // Any exception is logged and produces an empty header instead of propagating to
                // the binding.
                return string.Empty;
            }

            return result;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool), typeof(object))]
    [ValueConversion(typeof(bool?), typeof(object))]
    public class BitmapEffectConverter : IValueConverter
    {
        public object Convert(object invalue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool value = false;

            if (invalue is bool)
            {
                value = (bool)invalue;
            }
            else if (invalue is bool?)
            {
                bool? v = (bool?)invalue;

                if (v.HasValue)
                {
                    value = v.Value;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool), typeof(Brush))]
    [ValueConversion(typeof(bool?), typeof(Brush))]
    public class ForegroundConverter : IValueConverter
    {
        /// <summary>
        /// A null input or any value that is not a bool counts as false here, giving the window
        /// text brush; true gives the control brush.
        /// </summary>
        public object Convert(object invalue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool value = false;

            if (invalue is bool)
            {
                value = (bool)invalue;
            }
            else if (invalue is bool?)
            {
                bool? v = (bool?)invalue;

                if (v.HasValue)
                {
                    value = v.Value;
                }
            }

            if (value)
            {
                return SystemColors.ControlBrush;
            }
            else
            {
                return SystemColors.WindowTextBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool), typeof(Brush))]
    [ValueConversion(typeof(bool?), typeof(Brush))]
    public class BoolToBackgroundConverter : IValueConverter
    {
        public object Convert(object invalue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool value = false;

            if (invalue is bool)
            {
                value = (bool)invalue;
            }
            else if (invalue is bool?)
            {
                bool? v = (bool?)invalue;

                if (v.HasValue)
                {
                    value = v.Value;
                }
            }

            if (value)
            {
                // The cell background comes from the application resources under the
                // "Default_Cell_Background" key; if that entry is not a Brush, the as cast returns
                // null.
                return Application.Current.Resources["Default_Cell_Background"] as Brush;
            }
            else
            {
                return SystemColors.ControlDarkBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool), typeof(Brush))]
    [ValueConversion(typeof(bool?), typeof(Brush))]
    public class BackgroundConverter : IValueConverter
    {
        public object Convert(object invalue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool value = false;

            if (invalue is bool)
            {
                value = (bool)invalue;
            }
            else if (invalue is bool?)
            {
                bool? v = (bool?)invalue;

                if (v.HasValue)
                {
                    value = v.Value;
                }
            }

            // A true value paints black, while false, null or a non-bool value paints transparent.
            if (value)
            {
                return Brushes.Black;
            }
            else
            {
                return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(object), typeof(object))]
    public class MoneyConverter : IValueConverter
    {
        /// <summary>
        /// A null value is shown as zero currency. Text that does not parse as a double is returned
        /// unchanged, so the user still sees what was bound.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = double.NaN;

            if (value == null)
            {
                val = 0.0;
            }
            else if (!double.TryParse(value.ToString(), out val))
            {
                return value;
            }

            // The "c0" format writes the current culture's currency with no decimals, rounding to
            // whole units; for example, 1234.56 in a pound-sterling culture shows as "£1,235".
            return string.Format("{0:c0}", val);
        }

        /// <summary>
        /// This reverses the display format: null or empty text becomes 0, and a "k" anywhere in
        /// the text multiplies the result by 1000. For example, "£12k" loses the k (factor 1000),
        /// then the "£" is stripped, parsing to 12 and returning 12000.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = "0";

            decimal factor = 1m;

            if (value != null)
            {
                val = value.ToString();

                if (string.IsNullOrEmpty(val))
                {
                    val = "0";
                }
                else if(val.ToLower().Contains("k"))
                {
                    factor = 1000;
                    // Both letter cases are removed because the Contains check above runs on
                    // lower-cased text, while Replace matches case exactly.
                    val = val.Replace("K", "").Replace("k", "");
                }

                // The pound, euro and dollar signs and all commas are removed after trimming, so
                // "$1,500" parses as 1500.
                val = val.Trim().Replace("£", string.Empty).Replace("€", string.Empty).Replace("$", string.Empty).Replace(",", string.Empty);
            }

            decimal v;

            // Text that still fails to parse with the current culture is handed back as the
            // original value rather than as a decimal.
            if (!decimal.TryParse(val, out v))
            {
                return value;
            }

            return v * factor;
        }
    }
}
