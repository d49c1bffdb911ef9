using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System
{
	/// <summary>
	/// The program's conversions and its log. The callers name it System.Converter (the generic
	/// delegate System.Converter&lt;TInput, TOutput&gt; is another type).
	/// </summary>
	public static partial class Converter
	{
		/// <summary>
		/// One lock for every write and for clearing, so lines from several threads never
		/// interleave and clearing never cuts a line in half.
		/// </summary>
		private static readonly object _logLock = new object();

		#region log
		/// <summary>
		/// The log file: Landscape.log in the user's temporary folder.
		/// </summary>
		private static string LogFile
		{
			get { return Path.Combine(Path.GetTempPath(), "Landscape.log"); }
		}

		/// <summary>
		/// Appends a time-stamped line to the log; the text is only built when it is written.
		/// </summary>
		public static void WriteToLog(Func<string> message)
		{
			string text;
			// The message is built outside the lock, so a slow message doesn't hold up other
			// writers. If building it throws, the failure text is logged in its place.
			try
			{
				text = message == null ? null : message();
			}
			catch (Exception ex)
			{
				text = "(message failed: " + ex.Message + ")";
			}
			lock (_logLock)
			{
				try
				{
					// Each line holds the local time to the millisecond, then the managed thread
					// ID in brackets, then the text. A null text leaves that part empty.
					File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, Threading.Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine), Encoding.UTF8);
				}
				catch (IOException)
				{
					// a log that can't be written must not stop the program
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		public static void WriteToLog(this Exception exception)
		{
			// A null exception gives a line with no text rather than a throw.
			WriteToLog(() => exception == null ? null : exception.ToString());
		}

		public static void WriteToLog(this string message)
		{
			WriteToLog(() => message);
		}

		/// <summary>
		/// Logs an exception caught by source.
		/// </summary>
		public static void WriteToLog(this object source, Exception exception)
		{
			// A null source or a null exception is formatted as empty text.
			WriteToLog(() => string.Format("{0}: {1}", source, exception));
		}

		/// <summary>
		/// Empties the log (at each log-in).
		/// </summary>
		public static void ClearLogs()
		{
			lock (_logLock)
			{
				try
				{
					// Only an existing log is emptied; this never creates the file.
					if (File.Exists(LogFile))
						File.WriteAllText(LogFile, string.Empty);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
		#endregion

		#region comparisons
		/// <summary>
		/// True when both values are equivalent, by the rules of DRABETRO.BL.Core.HelperFuncs.isEquivalentTo
		/// (decimals and doubles within 0.00001, strings trimmed, both null; null and a value never); a setter uses it to skip a value
		/// that did not change.
		/// </summary>
		public static bool IsEquivalentTo<T>(this T value1, T value2)
		{
			// Boxing once lets the null test and the type tests below work for any T, whether
			// value type or reference type.
			object o1 = value1, o2 = value2;
			if ((o1 == null) != (o2 == null))
				return false; // a value put in place of null (or taken away) is a change, even 0
			// After the test above, both sides are null or both are values. This branch is taken
			// only when both values are decimals.
			if ((o1 is decimal || o2 is decimal) && (o1 == null || o1 is decimal) && (o2 == null || o2 is decimal))
				return DRABETRO.BL.Core.HelperFuncs.isEquivalentTo((decimal?)o1, (decimal?)o2);
			if ((o1 is double || o2 is double) && (o1 == null || o1 is double) && (o2 == null || o2 is double))
				return DRABETRO.BL.Core.HelperFuncs.isEquivalentTo((double?)o1, (double?)o2);
			return DRABETRO.BL.Core.HelperFuncs.isEquivalentTo(o1, o2);
		}

		public static bool IsEquivalentTo(this string value1, string value2, StringComparison comparison)
		{
			return string.Equals(value1, value2, comparison);
		}

		/// <summary>
		/// Equal by the invariant culture's rules (case counts).
		/// </summary>
		public static bool EqualsInvariant(this string value1, string value2)
		{
			return string.Equals(value1, value2, StringComparison.InvariantCulture);
		}
		#endregion

		#region conversions
		/// <summary>
		/// The value as a T, or null when it is null or can't be converted.
		/// </summary>
		public static T? TryConvert<T>(object value) where T : struct
		{
			object result;
			// TryChangeType returns a value of the underlying type, which unboxes to T.
			return TryChangeType(value, typeof(T), out result) ? (T?)result : null;
		}

		/// <summary>
		/// The value as a T, or defaultValue when it is null or can't be converted.
		/// </summary>
		public static T TryConvert<T>(this object value, T defaultValue)
		{
			object result;
			// For a nullable T, result holds the underlying type, and that unboxes to T as well.
			return TryChangeType(value, typeof(T), out result) ? (T)result : defaultValue;
		}

		/// <summary>
		/// The value converted to type (a nullable type takes the value of its underlying type), or null.
		/// </summary>
		public static object Convert(object value, Type type)
		{
			object result;
			return TryChangeType(value, type, out result) ? result : null;
		}

		public static decimal ConvertToDecimal(this object value, decimal defaultValue)
		{
			return TryConvert(value, defaultValue);
		}

		/// <summary>
		/// The value as a decimal, or null when it is null or can't be converted.
		/// </summary>
		public static decimal? ConvertToDecimal(object value)
		{
			return TryConvert<decimal>(value);
		}

		/// <summary>
		/// A double as a decimal; null, NaN, infinities and values out of the decimal range give defaultValue.
		/// </summary>
		public static decimal AsDecimal(this double? value, decimal defaultValue = 0m)
		{
			// The double nearest decimal.MaxValue lies just above it, so an equal value must also
			// be turned away before the cast.
			if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value)
				|| value.Value >= (double)decimal.MaxValue || value.Value <= (double)decimal.MinValue)
				return defaultValue;
			return (decimal)value.Value;
		}

		/// <summary>
		/// The same, called on a double.
		/// </summary>
		public static decimal AsDecimal(this double value)
		{
			return AsDecimal((double?)value);
		}

		/// <summary>
		/// A float as a decimal (to the float's 7 significant digits).
		/// </summary>
		public static decimal AsDecimal(this float value)
		{
			// NaN and infinities give 0 here; this overload has no default to choose.
			if (float.IsNaN(value) || float.IsInfinity(value))
				return 0m;
			return (decimal)value;
		}

		public static string AsString(object value, bool emptyWhenNull)
		{
			if (value == null)
				return emptyWhenNull ? string.Empty : null;
			return value.ToString();
		}

		public static int? TryParseInt(string text)
		{
			int result;
			// Invariant culture with NumberStyles.Integer allows white space and a sign but no
			// group separators, so "1,000" gives null.
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
		}

		private static bool TryChangeType(object value, Type type, out object result)
		{
			result = null;
			// Null and DBNull count as not convertible, so callers get their default.
			if (value == null || value == DBNull.Value)
				return false;
			// For int?, the target is int. A value already of the target type is returned as it
			// is.
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			try
			{
				string text = value as string;
				if (text != null)
				{
					// Text is trimmed first, so " 5 " converts.
					text = text.Trim();
					if (target.IsEnum)
					{
						// Case is ignored. A name the enum lacks throws, and the outer catch turns
						// that into false.
						result = Enum.Parse(target, text, true);
						return true;
					}
					if (target == typeof(bool))
					{
						// Only "1" and "0" are handled here. Other text such as "true" goes to the
						// type converter.
						if (text == "1" || text == "0")
						{
							result = text == "1";
							return true;
						}
					}
					TypeConverter converter = TypeDescriptor.GetConverter(target);
					if (converter.CanConvertFrom(typeof(string)))
					{
						try
						{
							// The current culture is tried first, then the invariant one, so a
							// decimal written as "1.5" still parses where the comma is the decimal
							// separator.
							result = converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
						}
						catch (Exception)
						{
							result = converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
						}
						// A converter that returns null counts as a failure.
						return result != null;
					}
				}
				// A number becomes the enum value with that number, even one that no member names.
				if (target.IsEnum)
				{
					result = Enum.ToObject(target, value);
					return true;
				}
				// Anything else goes through IConvertible in the current culture. A value out of
				// the target's range throws and gives false.
				result = System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
				return true;
			}
			catch (Exception)
			{
				result = null;
				return false;
			}
		}
		#endregion

		#region arithmetic
		/// <summary>
		/// dividend / divisor, or null when either is null or the divisor is 0.
		/// </summary>
		public static decimal? Divide(this decimal? dividend, decimal? divisor)
		{
			if (!dividend.HasValue || !divisor.HasValue || divisor.Value == 0m)
				return null;
			return dividend.Value / divisor.Value;
		}

		/// <summary>
		/// The same, called on a decimal (an extension's receiver takes no conversion to decimal?).
		/// </summary>
		public static decimal? Divide(this decimal dividend, decimal? divisor)
		{
			return Divide((decimal?)dividend, divisor);
		}

		/// <summary>
		/// Divide, rounded to precision decimal places.
		/// </summary>
		public static decimal? DivideWithPrecision(decimal? dividend, decimal? divisor, int precision = 2)
		{
			decimal? result = Divide(dividend, divisor);
			// Example: 10 / 3 at precision 2 gives 3.33, and 0.125 gives 0.13 (a midpoint rounds
			// away from zero).
			return result.HasValue ? Math.Round(result.Value, precision, MidpointRounding.AwayFromZero) : (decimal?)null;
		}

		/// <summary>
		/// Rounds to the given number of significant digits (drops the residue of long sums).
		/// </summary>
		public static decimal RoundToSignificantDigits(decimal value, int digits = 15)
		{
			if (value == 0m)
				return 0m;
			// This is the count of digits before the point. For 1234.5 it is floor(3.09) + 1 = 4.
			int magnitude = (int)Math.Floor(Math.Log10((double)Math.Abs(value))) + 1;
			int decimals = digits - magnitude;
			if (decimals < 0)
			{
				// The value has more integer digits than asked for. Example: 123456 at 3 digits is
				// scaled by 1000 and gives 123000.
				decimal scale = (decimal)Math.Pow(10, -decimals);
				return Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale;
			}
			// Math.Round takes at most 28 decimals. Example: 0.000123456 at 3 digits has magnitude
			// -3, so 6 decimals, giving 0.000123.
			return Math.Round(value, Math.Min(decimals, 28), MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// The number of calendar months from start to end (the days of the month are not counted).
		/// </summary>
		public static int MonthsDifferenceStrict(this DateTime? start, DateTime? end)
		{
			if (!start.HasValue || !end.HasValue)
				return 0;
			// Example: 31 January to 1 February gives 1, and 1 to 31 January gives 0. An end
			// before the start gives a negative count.
			return (end.Value.Year - start.Value.Year) * 12 + end.Value.Month - start.Value.Month;
		}

		/// <summary>
		/// The same, called on a DateTime.
		/// </summary>
		public static int MonthsDifferenceStrict(this DateTime start, DateTime? end)
		{
			return MonthsDifferenceStrict((DateTime?)start, end);
		}
		#endregion

		#region text
		/// <summary>
		/// A path or file name with the characters that Windows refuses in file names replaced by '_'
		/// (the folder separators stay).
		/// </summary>
		public static string SanitizePath(string path)
		{
			if (path == null)
				return null;
			// The invalid list holds the folder separators too, and the loop keeps them. A drive
			// colon is replaced, so "C:\a" gives "C_\a".
			char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '*', '?', '"', '<', '>', '|' }).ToArray();
			StringBuilder sb = new StringBuilder(path.Length);
			foreach (char c in path)
				sb.Append(c != '\\' && c != '/' && invalid.Contains(c) ? '_' : c);
			// The trim comes after replacing, so leading and trailing spaces are dropped.
			return sb.ToString().Trim();
		}

		/// <summary>
		/// A name usable as an identifier: letters, digits and '_' (others become '_'), not starting with a digit.
		/// </summary>
		public static string MakeName(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return "_";
			StringBuilder sb = new StringBuilder(text.Length + 1);
			// Example: "1st item" gives "_1st_item".
			if (char.IsDigit(text[0]))
				sb.Append('_');
			foreach (char c in text.Trim())
				sb.Append(char.IsLetterOrDigit(c) ? c : '_');
			return sb.ToString();
		}

		/// <summary>
		/// Splits a CSV line on separator; a field in double quotes may hold the separator, and "" inside it stands for ".
		/// </summary>
		public static string[] SplitCSV(string line, char separator)
		{
			List<string> fields = new List<string>();
			if (line == null)
				return fields.ToArray();
			StringBuilder field = new StringBuilder();
			// Quotes only switch the mode and are never kept. Example: a,"b,c",d gives a | b,c |
			// d.
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c == '"')
					{
						// Inside quotes, a doubled quote is one literal quote, and its second
						// character is skipped.
						if (i + 1 < line.Length && line[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
							quoted = false;
					}
					else
						field.Append(c);
				}
				else if (c == '"')
					quoted = true;
				else if (c == separator)
				{
					fields.Add(field.ToString());
					field.Clear();
				}
				else
					field.Append(c);
			}
			// The last field is always added: an empty line gives one empty field, and "a," gives
			// "a" and "".
			fields.Add(field.ToString());
			return fields.ToArray();
		}
		#endregion
	}
}
