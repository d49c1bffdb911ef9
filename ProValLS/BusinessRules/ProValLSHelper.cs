using System;
using System.Collections.Generic;

namespace ProValLS.BusinessRules
{
	/// <summary>
	/// The helper members that the business rules call through their own Helper class (which their
	/// namespace finds before LandscapeHelper.Helper); each one is the helper library's.
	/// </summary>
	public partial class Helper
	{
		/// <summary>
		/// Each member only forwards, so null, zero and empty inputs behave exactly as the helper
		/// library's own method does.
		/// </summary>
		public static decimal? Divide(decimal? dividend, decimal? divisor)
		{
			return Converter.Divide(dividend, divisor);
		}

		public static T GetFirst<T>(IEnumerable<T> items)
		{
			return LandscapeHelper.Helper.GetFirst(items);
		}

		public static void WriteToLog(Func<string> message)
		{
			Converter.WriteToLog(message);
		}

		public static void Clear<T>(T[] array)
		{
			LandscapeHelper.Helper.Clear(array);
		}
	}
}
