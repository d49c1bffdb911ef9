/*
 * WPF binding converter that finds the summary item whose Display equals the converter parameter
 * and renders its value as text, optionally through the item's format pattern; it converts one way
 * only.
 */
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ProValPlugin.Sections
{
    public class SectionEConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var es = value as IEnumerable<cSummaryBaseItem>;
            // Input that is not a summary-item sequence yields an empty string, while a missing
            // match below yields null.
            if (es == null)
                return "";

            // The parameter is cast to string, and among duplicate Display values the first one
            // wins.
            var result = es.FirstOrDefault(i => i.Display == (string)parameter);

            if (result == null)
                return null;

            if (string.IsNullOrEmpty(result.Format))
            {
                return string.Format("{0}", (AnswerLight<object>)result.Value);
            }
            else
            {
                // A returned pattern of "N2" builds "{0:N2}", which is applied to the unwrapped
                // value.
                return string.Format(string.Format("{{0:{0}}}", result.Format.GetValue()), ((AnswerLight<object>)result.Value).GetValue());
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("We do not need to convert back");
        }

    }
}
