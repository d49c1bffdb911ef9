/*
 * Converts a number to percentage text for WPF binding and parses it back. NumberOfDecimals is
 * static, so all instances share it; it starts at the current culture's percent digits and sets
 * the decimals Convert shows.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Landscape
{

	public class PercentConverter2 : IValueConverter
	{
		private static int numberOfDecimals = CultureInfo.CurrentCulture.NumberFormat.PercentDecimalDigits;
		public static int NumberOfDecimals
		{
			get => numberOfDecimals;
			set
			{
				if (value != numberOfDecimals)
				{
					numberOfDecimals = value;
				}
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			decimal decimalValue = System.Convert.ToDecimal(value);
			// A new, writable copy of the current culture lets the digit count change without
			// altering the shared one; 0.125 at two decimals gives 12.50 with the percent symbol.
			var cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
			cultureInfo.NumberFormat.PercentDecimalDigits = NumberOfDecimals;
			return string.Format(cultureInfo, "{0:P}", decimalValue);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string input = value as string;
			string valueWithoutSymbol = input.TrimEnd(culture.NumberFormat.PercentSymbol.ToCharArray());
			double percentageValue = Double.Parse(valueWithoutSymbol, NumberStyles.Any);

			// Only text carrying the percent symbol is divided by 100: 12.5% gives 0.125, while
			// 0.2 stays 0.2.
			if (IsExplicitPercentage(input, culture))
			{
				percentageValue = percentageValue / 100.0;
			}

			return percentageValue;
		}

		private bool IsExplicitPercentage(string percentString, CultureInfo culture)
		{
			return percentString.Contains(culture.NumberFormat.PercentSymbol);
		}
	}
}
