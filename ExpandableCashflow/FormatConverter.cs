/*
 * WPF value converter that formats bound decimals for display with one of two named format
 * strings, and turns edited text back into a decimal. On the way back it strips everything except
 * digits, minus signs and the current culture's decimal separator before parsing.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Interfaces;
using DRABETRO.BL.Core;
using MibeTo;
using static System.FormattableString;

namespace ExpandableCashflow
{
    public class FormatConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-decimal values, including null, and parameters that are not strings pass through
            // unchanged.
            if (((value is decimal) || (value is decimal?)) == false || (parameter is string) == false)
            {
                return value;
            }

            decimal? decValue = (decimal?)value;

            //Get the FormatString;
            string format = null;

            if ((string)parameter == "SingleCashflowPercentageFormat")
            {
                format = ExpandableCashflowHelper.SingleCashflowPercentageFormat;
            }
            else if ((string)parameter == "SingleCashflowFormat")
            {
                format = ExpandableCashflowHelper.SingleCashflowFormat;
            }

            // A parameter matching neither name leaves format null, so the value is returned as
            // is.
            if (string.IsNullOrEmpty(format))
            {
                return value;
            }

            // The format is wrapped in braces to build the composite placeholder. The culture
            // argument is not used, so output follows the current culture.
            return string.Format("{" + format + "}", decValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 0m;
            }
            
            // Only append numerics and decimals
            string sValue = "";
            string strValue = String.Format("{0}", value);
            foreach (char i in strValue)
            {
                if ((i >= '0' && i <= '9') || i == '-' || CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.IndexOf(i) >= 0)
                {
                    sValue += i;
                }
            }

            decimal iResult;
            // A failed parse leaves iResult at 0, so "--5" or empty text returns 0; in en-US
            // "1,234.50 %" becomes 1234.50.
            decimal.TryParse(sValue, out iResult);
            
            return iResult;
        }

        #endregion
    }
}
