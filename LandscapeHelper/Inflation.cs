using System;

namespace LandscapeHelper
{
	public static class Inflation
	{
		/// <summary>
		/// value grown by rate (0.025 = 2.5 %) a year, compounded over years (negative years deflate).
		/// </summary>
		public static decimal Inflate(decimal value, decimal rate, int years)
		{
			decimal factor = 1m + rate;
			decimal result = value;
			// Example: 100 at 0.025 over 2 years gives 105.0625, and over -1 year about 97.56.
			for (int i = 0; i < Math.Abs(years); i++)
				result = years > 0 ? result * factor : result / factor;
			return result;
		}

		public static double Inflate(double value, double rate, int years)
		{
			return value * Math.Pow(1d + rate, years);
		}
	}
}
