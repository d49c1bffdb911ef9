/*
 * String extensions that escape and unescape backslashes, CR, LF and double quotes, matching how
 * keys appear in language files.
 */
using System;

namespace SelleRia
{
	public static class Injections
    {
		public static string escape(this String str) {
			return str.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\"", "\\\"");
		}

		public static string unescape(this String str) {
			return str.Replace("\\\\", "\\").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\\"", "\"");
		}
	}
}
