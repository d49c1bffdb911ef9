/*
 * Static extension helpers used across the core layer: a test for a meaningful value, XML entity
 * escaping and unescaping of text, reflection lookups for an element's generic type and a type's
 * properties, array and string trimming, and a family of isEquivalentTo overloads. The equivalence
 * overloads compare strings after trimming, dates by day only, and decimals or doubles within a
 * small tolerance. The plain numeric overloads route through the tolerance versions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRABETRO.BL.Core
{
    public static class HelperFuncs
    {
        /// <summary>
        /// A value counts as defined only if it is non-null, its text is non-empty and, for value
        /// types, it differs from the type's default. So 0, false and DateTime.MinValue all give
        /// false, while 5 gives true. A boxed nullable holds its underlying type, so an int? of 0
        /// is also undefined.
        /// </summary>
        public static bool IsDefined(this Object value)
        {
            if (value == null || String.IsNullOrEmpty(value.ToString()))
            {
                return false;
            }
            var t = value.GetType();

            if (!t.IsValueType)
            {
                return true;
            }

            else if (value.Equals(Activator.CreateInstance(t)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the value's text, or null for null; it writes nothing anywhere.
        /// </summary>
        public static string Writeline(this object p)
        {
            if (p == null)
            {
                return null;
            }

            return p.ToString();
        }
        /// <summary>
        /// Replace the following 7 reserved XML characters by their corresponding XML entities.
        /// Avoid double-conversion by replacing the '&' first. 
        /// All algorithms must proceed in this order.
        /// </summary>
        public static string Sanitise(this string text, bool isSerializing)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (isSerializing)
            {
                text = text.Replace("&", "&amp;");
                text = text.Replace("<", "&lt;");
                text = text.Replace(">", "&gt;");
                text = text.Replace("'", "&apos;");
                text = text.Replace("\"", "&quot;");

                //combination of £ and ² with XML characters will not be understood by XML during deserialisation
                text = text.Replace("£", "&#163;");
                text = text.Replace("²", "&#178;");
            }
            else
            {
                //Reverse sanitisation
                text = text.Replace("&amp;", "&");
                text = text.Replace("&lt;", "<");
                text = text.Replace("&gt;", ">");
                text = text.Replace("&apos;", "'");
                text = text.Replace("&quot;", "\"");

                text = text.Replace("&#163;", "£");
                text = text.Replace("&#178;", "²");

                // Strips every remaining occurrence of the text "amp;" wherever it appears, then
                // turns encoded carriage return and line feed pairs back into a real line break.
                text = text.Replace("amp;", "");
                text = text.Replace("&#xD;&#xA;", "\r\n");

                // A '?' in the text triggers two specific repairs. "? per week" becomes "£ per
                // week", and the lookbehind turns "m?" into "m²" only when no letter comes before
                // the m, so "20m?" becomes "20m²" while "farm?" is left alone.
                if (text.Contains("?"))
                {
                    text = text.Replace("? per week", "£ per week");
                    text = Regex.Replace(text, @"(?<![A-Za-z])m\?", "m²");
                }

            }

            return text;
        }


        /// <summary>
        /// Shortcut used by the recursive walk below; it passes no property or parent type, so only
        /// the target type and its ancestors are consulted.
        /// </summary>
        static Type GetGenericType(Type targetType)
        {
            return GetGenericType(null, targetType, null);
        }

        /// <summary>
        /// Resolves an element type in a fixed priority. It checks a DefaultGenericTypeAttribute on
        /// the property, then on the target type, then on the parent type, then takes the target's
        /// first generic argument, then repeats the search on the base type. For
        /// AnswerLight&lt;String&gt; with no attributes the result is String. Reaching object,
        /// whose base type is null, yields null.
        /// </summary>
        public static Type GetGenericType(PropertyInfo parentProperty, Type targetType, Type parentType)
        {
            if (targetType == null)
            {
                return null;
            }

            object[] objArray = null;

            if (parentProperty != null)
            {
                objArray = parentProperty.GetCustomAttributes(typeof(Attributes.DefaultGenericTypeAttribute), false);
                if (objArray.Length != 0)
                {
                    return (objArray[0] as Attributes.DefaultGenericTypeAttribute).Type;
                }
            }

            // Attributes are read with inherit set to false, which is why base types are searched
            // by the explicit recursion at the end.
            objArray = targetType.GetCustomAttributes(typeof(Attributes.DefaultGenericTypeAttribute), false);
            if (objArray.Length != 0)
            {
                return (objArray[0] as Attributes.DefaultGenericTypeAttribute).Type;
            }

            if (parentType != null)
            {
                objArray = parentType.GetCustomAttributes(typeof(Attributes.DefaultGenericTypeAttribute), false);
                if (objArray.Length != 0)
                {
                    return (objArray[0] as Attributes.DefaultGenericTypeAttribute).Type;
                }
            }

            Type[] generics = targetType.GetGenericArguments();
            if (generics.Length != 0)
            {
                return generics[0];
            }

            return GetGenericType(targetType.BaseType);
        }

        /// <summary>
        /// Maps property names to their PropertyInfo, covering public and non-public instance
        /// properties alike. When a name appears more than once, as with a property hidden by new
        /// in a subclass, only the first one returned by GetProperties is kept.
        /// </summary>
        public static Dictionary<string, PropertyInfo> ExtractDictionaryOfProperties(Type type)
        {
            Dictionary<string, PropertyInfo> outDic = new Dictionary<string, PropertyInfo>();

            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            foreach (var property in properties)
            {
                if (!outDic.ContainsKey(property.Name))
                {
                    outDic.Add(property.Name, property);
                }
            }

            return outDic;
        }

        /// <summary>
        /// Copies length elements starting at index into a new array; {1,2,3,4} with index 1 and
        /// length 2 gives {2,3}. A range past the end of data makes Array.Copy throw.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Drops the last chars characters, so "abcd" with 2 gives "ab". Null, empty, or text
        /// shorter than chars comes back unchanged, and text exactly chars long comes back empty.
        /// </summary>
        public static string RemoveLastCharacters(this string str, int chars)
        {
            if (String.IsNullOrEmpty(str) || str.Length < chars)
            {
                return str;
            }

            return str.Remove(str.Length - chars, chars);
        }

        /// <summary>
        /// Reference equality or both null counts as equivalent. Two strings go to the trimming
        /// string overload, and anything else falls back to Equals.
        /// </summary>
        public static bool isEquivalentTo(this object o1, object o2)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (o1 == null || o2 == null)
            {
                return false;
            }

            if (o1 is string && o2 is string)
            {
                return ((string)o1).isEquivalentTo((string)o2);
            }

            return o1.Equals(o2);
        }

        /// <summary>
        /// Null and empty are not equivalent to each other, though each matches itself through the
        /// first check. Otherwise surrounding whitespace is ignored, so " a " equals "a".
        /// </summary>
        public static bool isEquivalentTo(this string o1, string o2)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (String.IsNullOrEmpty(o1) || String.IsNullOrEmpty(o2))
            {
                return false;
            }

            return o1.Trim().Equals(o2.Trim());
        }

        /// <summary>
        /// Both null is equivalent and one null is not. Two values match when they fall on the same
        /// calendar day, so 09:00 and 18:00 on one day compare equal.
        /// </summary>
        public static bool isEquivalentTo(this DateTime? o1, DateTime? o2)
        {
            bool isEquiv = false;
            if (o1 == o2 ||
                (o1 == null && o2 == null))
            {
                isEquiv = true;
            }

            if (o1 != null && o2 != null)
            {
                isEquiv = o1.Value.Date == o2.Value.Date;
            }

            return isEquiv;
        }

        public static bool isEquivalentTo(this int o1, int o2)
        {
            return o1 == o2;
        }

        public static bool isEquivalentTo(this int? o1, int? o2)
        {
            return o1 == o2;
        }

        public static bool isEquivalentTo(this decimal o1, decimal o2)
        {
            return isEquivalentTo(o1, o2, 0.00001m);
        }

        public static bool isEquivalentTo(this decimal? o1, decimal? o2)
        {
            return isEquivalentTo(o1, o2, 0.00001m);
        }

        public static bool isEquivalentTo(this double o1, double o2)
        {
            return isEquivalentTo(o1, o2, 0.00001);
        }

        public static bool isEquivalentTo(this double? o1, double? o2)
        {
            return isEquivalentTo(o1, o2, 0.00001);
        }

        public static bool isEquivalentTo(this byte? o1, byte? o2)
        {
            return o1 == o2;
        }

        public static bool isEquivalentTo(this byte o1, byte o2)
        {
            return o1 == o2;
        }

        /// <summary>
        /// Exact equality wins first. Otherwise MinValue and MaxValue never match anything but
        /// themselves, which also keeps the subtraction from overflowing, since decimal arithmetic
        /// throws OverflowException when, for example, MaxValue minus a negative number exceeds the
        /// range. Values strictly closer than the tolerance match: 1.000001 and 1.000005 differ by
        /// 0.000004, which is under 0.00001.
        /// </summary>
        public static bool isEquivalentTo(this decimal o1, decimal o2, decimal tolerance)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (o1 == decimal.MinValue || o2 == decimal.MinValue ||
                o1 == decimal.MaxValue || o2 == decimal.MaxValue)
            {
                return false;
            }

            return Math.Abs(o1-o2) < tolerance;
        }

        /// <summary>
        /// A null side becomes 0 through GetValueOrDefault. So null compared with 0, or with any
        /// value within the tolerance of 0, counts as equivalent, while null against 1 does not.
        /// </summary>
        public static bool isEquivalentTo(this decimal? o1, decimal? o2, decimal tolerance)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (o1 == decimal.MinValue || o2 == decimal.MinValue ||
                o1 == decimal.MaxValue || o2 == decimal.MaxValue)
            {
                return false;
            }

            return Math.Abs(o1.GetValueOrDefault() - o2.GetValueOrDefault()) < tolerance;
        }

        /// <summary>
        /// Same rule as the decimal version. With doubles, NaN never matches anything, since it
        /// fails both the equality test and the tolerance comparison.
        /// </summary>
        public static bool isEquivalentTo(this double o1, double o2, double tolerance)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (o1 == double.MinValue || o2 == double.MinValue ||
                o1 == double.MaxValue || o2 == double.MaxValue)
            {
                return false;
            }

            return Math.Abs(o1 - o2) < tolerance;
        }

        public static bool isEquivalentTo(this double? o1, double? o2, double tolerance)
        {
            if (o1 == o2)
            {
                return true;
            }

            if (o1 == double.MinValue || o2 == double.MinValue ||
                o1 == double.MaxValue || o2 == double.MaxValue)
            {
                return false;
            }

            return Math.Abs(o1.GetValueOrDefault() - o2.GetValueOrDefault()) < tolerance;
        }
    }
}
