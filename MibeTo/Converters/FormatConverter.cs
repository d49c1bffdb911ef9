using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace MibeTo.Converters
{
    public class FormatConverter : IValueConverter
    {
        /// <summary>
        /// Most formatting rules need a seven-part parameter. Shorter parameters only get the
        /// null-section and same-type handling.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter only the final string fallback applies.
            if (parameter != null)
            {
                // Split always returns at least one element, so parameterArray[0] is safe to read
                // below even with no '@' present.
                string[] parameterArray = parameter.ToString().Split('@');
                // A null value shows the third section of a three-section format. With
                // "0.00;-0.00;None" it shows "None". Any other format lets null fall through and
                // be returned.
                if (value == null)
                {
                    if (parameterArray.Length > 0)
                    {
                        string format = parameterArray[0];
                        if (!string.IsNullOrEmpty(format))
                        {
                            string[] split = format.Split(';');
                            if (split.Length == 3)
                            {
                                return split[2];
                            }
                        }
                    }
                }
                else
                {
                    // When the value already has the target type, typically string to string, text
                    // that looks like money, a boolean or a percentage is turned into a decimal, a
                    // bool or a fraction so the formatting rules below can act on it.
                    if (value.GetType() == targetType)
                    {
                        // The value is returned unformatted only if a culture was passed and none
                        // of the special cases matched. A null culture always continues to the
                        // formatting rules.
                        bool convert = culture != null;
                        string sourceString = value.ToString();
                        if (sourceString.Contains("£"))
                        {
                            decimal testMoney;
                            // For example, "£12.50" becomes 12.50m.
                            if (decimal.TryParse(sourceString.Replace("£", ""), out testMoney))
                            {
                                convert = false;
                                value = testMoney;
                            }
                        }
                        else if (sourceString.ToLower() == "true" || sourceString.ToLower() == "false")
                        {
                            // Text "True" or "FALSE" in any case becomes a real bool, which the
                            // Y/N mapping below can then use.
                            convert = false;
                            value = sourceString.ToLower() == "true";
                        }
                        else if (sourceString.Contains("%") && !string.IsNullOrEmpty(parameterArray[0]))
                        {
                            decimal testDecimal;
                            // This case needs a non-empty format, and "15%" becomes 0.15m.
                            if (decimal.TryParse(sourceString.Replace("%", ""), out testDecimal))
                            {
                                convert = false;
                                value = testDecimal / 100;
                            }
                        }
                        // A same-type value with nothing special about it is shown as it is.
                        if (convert)
                        {
                            return value;
                        }
                    }
                    // The formatting rules below run only for exactly seven parts. Any other count
                    // returns the value unchanged at the end.
                    if (parameterArray.Count() == 7)
                    {
                        string format = parameterArray[0];
                        // When part 4 is "true" and part 2 is "7", any value that converts to a
                        // DateTime is formatted with part 0.
                        if (parameterArray[4].ToLower() == "true" && parameterArray[2] == "7" && !string.IsNullOrEmpty(format))
                        {
                            DateTime? date = Converter.TryConvert<DateTime>(value);
                            if (date != null)
                            {
                                // The inner string.Format builds a composite such as "{0:dd MMM
                                // yyyy}" from the format, and the outer call applies it to the
                                // value.
                                return string.Format(string.Format(@"{{0:{0}}}", format), date.Value);
                            }
                        }
                        // When part 4 is "true" and the format has no '%', the value is neither
                        // scaled nor formatted with part 0. Only DateTime columns are formatted,
                        // as dd/MM/yyyy.
                        if (parameterArray[4].ToLower() == "true" && !format.Contains("%"))
                        {
                            if (parameterArray[1] == "System.DateTime")
                            {
                                return string.Format(string.Format(@"{{0:{0}}}", "dd/MM/yyyy"), value);
                            }
                            return value;
                        }
                        // Boolean columns whose part 2 is 1, 2, 3 or 9 show the Y or N constant. A
                        // bool maps directly, and any other value gives Y only if its text is
                        // "true" in any case.
                        if (parameterArray[1].Contains("System.Boolean"))
                        {
                            if (parameterArray[2] == "1" || parameterArray[2] == "2" || parameterArray[2] == "3" || parameterArray[2] == "9")
                            {
                                if (value is bool)
                                {
                                    if (!(bool)value)
                                    {
                                        return LandscapeHelper.International.Constants.N;
                                    }
                                    else
                                    {
                                        return LandscapeHelper.International.Constants.Y;
                                    }
                                }
                                else
                                {
                                    if (value.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                        return LandscapeHelper.International.Constants.Y;
                                    else
                                        return LandscapeHelper.International.Constants.N;
                                }
                            }
                        }

                        // All date and number formatting below requires a format. Without one, a
                        // string target just gets ToString().
                        if (!string.IsNullOrEmpty(format))
                        {
                            double scaleValue;
                            // In date columns, years of 1000 or less, such as DateTime.MinValue,
                            // display as null (blank) instead of a formatted date.
                            if (parameterArray[1].Contains("System.DateTime") && !string.IsNullOrEmpty(format))
                            {
                                DateTime? date = Converter.TryConvert<DateTime>(value);
                                if (date != null)
                                {
                                    if (date.Value.Year > 1000)
                                    {
                                        return string.Format(string.Format(@"{{0:{0}}}", format), date.Value);
                                    }
                                    return null;
                                }
                            }
                            // A DateTime value is still formatted as a date even when part 1 does
                            // not name a date type.
                            if (value is DateTime || value is DateTime?)
                            {
                                DateTime? theDate = value as DateTime?;
                                if (theDate != null)
                                {
                                    return string.Format(string.Format(@"{{0:{0}}}", format), theDate.Value);
                                }
                            }
                            // Numbers are multiplied by part 6, which falls back to 1 when it will
                            // not convert, before formatting. For example, 0.25 with scale 100 and
                            // format "0.0" shows "25.0".
                            scaleValue = Converter.TryConvert<double>(parameterArray[6], 1);
                            double? newValue = Converter.TryConvert<double>(value);
                            if (newValue != null)
                            {
                                newValue *= scaleValue;

                                if (string.IsNullOrEmpty(format))
                                {
                                    return newValue.ToString();
                                }
                                return string.Format(string.Format(@"{{0:{0}}}", format), newValue);
                            }
                        }
                        else
                        {
                            // Without a format, a string target gets the plain text of the value,
                            // and other targets get the value itself.
                            if (targetType == typeof(string))
                            {
                                return value.ToString();
                            }
                        }
                    }
                }
            }
            else if (value != null && targetType == typeof(string))
            {
                // With no parameter at all, only a string target changes, to the value's
                // ToString().
                return value.ToString();
            }
            return value;
        }

        /// <summary>
        /// Reverses Convert for edited text. Blanks become null or a typed zero, seven-part
        /// parameters parse through Parse with the scale removed, and everything else is returned
        /// as entered.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null target type, or text starting with '=' after trimming, is returned as entered
            // without parsing.
            if (targetType == null)
            {
                return value;
            }
            else if (value != null && value.ToString().Trim().StartsWith("="))
            {
                return value;
            }
            // An empty array keeps the length checks below valid when there is no parameter.
            string[] parameterArray = new List<string>().ToArray();
            if (parameter != null)
            {
                parameterArray = parameter.ToString().Split('@');
            }
            // Blank or null input: for numeric types it becomes null when part 5 is true, and a
            // typed zero otherwise. Other types get the input back.
            if (value == null || string.IsNullOrEmpty(value.ToString().Trim()))
            {
                bool getIsEditable = false;
                if (parameterArray.Length > 5)
                {
                    // Part 5 must read "true" or "false" in any case, or bool.Parse throws.
                    getIsEditable = bool.Parse(parameterArray[5]);
                }
                string checkNumerical = string.Empty;
                if (parameter != null)
                {
                    // The numeric type is found by substring search in the whole lowercased
                    // parameter. "System.Decimal" matches "decimal" and "System.Int32" matches
                    // "int", and the checks run in the order decimal, double, int, float.
                    checkNumerical = parameter.ToString().ToLower();
                }
                if (getIsEditable)
                {
                    if (checkNumerical.Contains("decimal"))
                    {
                        return null;
                    }
                    else if (checkNumerical.Contains("double"))
                    {
                        return null;
                    }
                    else if (checkNumerical.Contains("int"))
                    {
                        return null;
                    }
                    else if (checkNumerical.Contains("float"))
                    {
                        return null;
                    }
                    return value;
                }
                else
                {
                    // Fields whose part 5 is false get 0m, 0d, 0 or 0f instead of null, so a blank
                    // entry stores zero.
                    if (checkNumerical.Contains("decimal"))
                    {
                        return new decimal();
                    }
                    else if (checkNumerical.Contains("double"))
                    {
                        return (double)0;
                    }
                    else if (checkNumerical.Contains("int"))
                    {
                        return (int)0;
                    }
                    else if (checkNumerical.Contains("float"))
                    {
                        return (float)0;
                    }
                    return value;
                }
            }
            else if (parameter != null && value != null)
            {
                // The trimmed text feeds every parse step below. The untrimmed value is what gets
                // returned when nothing parses.
                string stringValue = value.ToString().Trim();

                // Only seven-part parameters are parsed. Any other count returns the input
                // unchanged.
                if (parameterArray.Count() == 7)
                {
                    double scaleValue = Converter.TryConvert<double>(parameterArray[6], 1);

                    string format = parameterArray[0];
                    if (format.Contains("%"))
                    {
                        stringValue = stringValue.Replace("%", string.Empty);
                    }
                    // Type.GetType resolves the name in part 1. An unknown name yields null and is
                    // handled like string.
                    Type targetSourceType = Type.GetType(parameterArray[1]);
                    // For string or unresolved columns, the text is tried first as a decimal and
                    // then as a date.
                    if (targetSourceType == null || targetSourceType == typeof(string))
                    {
                        if (string.IsNullOrEmpty(format))
                        {
                            return value;
                        }
                        // Parse returns the original text when it fails, so the is-decimal test
                        // below tells a successful parse from a failed one.
                        object decimalValue = Parse(stringValue, typeof(decimal), format);
                        // Text containing '/' skips the number path even if it parsed, so that
                        // slashed dates reach the date attempt.
                        if (decimalValue is decimal && !stringValue.Contains("/"))
                        {
                            // The parsed decimal and the part 6 scale are passed to
                            // Converter.Divide.
                            return Converter.Divide((decimal)decimalValue, (decimal)scaleValue);
                        }
                        else
                        {
                            decimalValue = Parse(stringValue, typeof(DateTime), format);
                            if (decimalValue is DateTime)
                            {
                                // A parsed date is kept only if its year is above 1. ToDate gives
                                // year 1 when no year was read, and then the raw input is
                                // returned.
                                if (((DateTime)decimalValue).Year > 1)
                                {
                                    return decimalValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Typed columns parse straight to their own type. A failed parse returns
                        // the trimmed text, not the original value.
                        return Parse(stringValue, targetSourceType, format);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Turns text into targetType. Any exception in the steps is logged and the source string,
        /// trimmed or cleaned as far as it got, is returned instead.
        /// </summary>
        private static object Parse(string source, Type targetType, string format)
        {
            // A null format becomes empty so the Contains calls below cannot throw.
            if (string.IsNullOrEmpty(format))
            {
                format = string.Empty;
            }
            try
            {
                // Text starting with '=' skips all cleanup and goes to ChangeType, which throws
                // for numeric targets, so the text comes back unchanged.
                if (!source.Trim().StartsWith("="))
                {
                    if (targetType == typeof(string))
                    {
                        return source;
                    }
                    source = source.Trim();
                    if(source == "-")
                    {
                        source = string.Empty;
                    }
                    if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
                    {
                        // Text with '/' is read against the current culture's full date-time
                        // pattern, not against the column format.
                        if(source.Contains("/"))
                        {
                            return ToDate(source, System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern);
                        }
                        return ToDate(source, format);
                    }
                    // With a multi-section format containing ';', the word "before" makes the
                    // number negative, and everything except digits, '.' and '-' is removed. For
                    // example, "5 days before" becomes "-5".
                    if(format.Contains(';'))
                    {
                        if(source.ToLower().Contains("before"))
                        {
                            source = "-" + source;
                        }
                        source = Regex.Replace(source, @"[^-.0-9]", "");
                    }

                    if (targetType == typeof(double) || targetType == typeof(double?))
                    {
                        return ToDouble(source, format);
                    }
                    if (targetType == typeof(decimal) || targetType == typeof(decimal?))
                    {
                        return (decimal)ToDouble(source, format);
                    }
                    if (targetType == typeof(float) || targetType == typeof(float?))
                    {
                        return (float)ToDouble(source, format);
                    }
                    if (targetType == typeof(int) || targetType == typeof(int?))
                    {
                        return (int)ToDouble(source, format);
                    }
                    if (targetType == typeof(short) || targetType == typeof(short?))
                    {
                        return (short)ToDouble(source, format);
                    }
                    if (targetType == typeof(float) || targetType == typeof(float?))
                    {
                        return (float)ToDouble(source, format);
                    }
                    if (targetType == typeof(byte) || targetType == typeof(byte?))
                    {
                        return (byte)ToDouble(source, format);
                    }
                    if (targetType == typeof(short) || targetType == typeof(short?))
                    {
                        return (short)ToDouble(source, format);
                    }
                }
                // Types not matched above, and '='-prefixed text, go through Convert.ChangeType.
                return System.Convert.ChangeType(source, targetType);
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.Debug.WriteToLog(() => $"Error in {nameof(FormatConverter)}.{nameof(Parse)}(): {ex}");
                return source;
            }
        }

        /// <summary>
        /// Reads a number from loose text. It keeps digits and the culture's decimal and negative
        /// characters, drops everything else, and lets k, m and o scale the result.
        /// </summary>
        private static double ToDouble(string source, string format)
        {
            // Null or empty text gives 0 without parsing.
            if (!string.IsNullOrEmpty(source))
            {
                source = source.Trim().ToLower();
            }
            else
            {
                return 0;
            }

            // Separators come from the current thread culture. Under a comma-decimal culture "1,5"
            // reads as 1.5, while under a dot culture the comma is dropped and it reads as 15.
            char decimalMarker = System.Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            char negetive = System.Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign);
            double modifier = 1;

            // A '%' in the format or in the text divides by 100, so "15%" gives 0.15.
            if ((!string.IsNullOrEmpty(format) && format.Contains("%")) || (!string.IsNullOrEmpty(source) && source.Contains("%")))
            {
                modifier /= 100;
            }
            
            string parsedNumber = "";
            // Every k multiplies by 1000, every m by 1,000,000 and every o divides by 1,000,000,
            // wherever they appear. So "2.5k" gives 2500, and letters inside words scale too.
            foreach (char character in source)
            {
                if ((character >= '0' && character <= '9') || character == decimalMarker || character == negetive)
                {
                    parsedNumber += character;
                }
                else if (character == 'k' || character == 'K')
                {
                    modifier *= 1000;
                }
                else if (character == 'm' || character == 'M')
                {
                    modifier *= 1000000;
                }
                else if (character == 'o' || character == 'O')
                {
                    modifier /= 1000000;
                }
            }
            // Text with no digits leaves parsedNumber empty. double.Parse then throws, and Parse
            // returns the source.
            return double.Parse(parsedNumber, System.Threading.Thread.CurrentThread.CurrentCulture) * modifier;
        }

        /// <summary>
        /// Reads a date without DateTime.Parse. The first loop turns the format into an ordered
        /// list of field letters (d, M, y, h, m, s, f). The second loop walks the text, filling the
        /// current field from its digits and moving to the next field at each separator that
        /// follows a started field.
        /// </summary>
        private static DateTime ToDate(string source, string format)
        {
            List<char> letters = new List<char>();
            char currentLetter = ' ';
            int letterCount = 0;
            // Each new run of a format character adds its field once. For example, "dd/MM/yyyy
            // HH:mm" yields d, M, y, h, m.
            foreach (char character in format)
            {
                if (character == currentLetter)
                {
                    letterCount++;
                    // The third repeat of a character while the last field is 'd', as in "ddd" or
                    // "dddd", blanks that slot. The word at that position then fills no field.
                    if (letterCount >= 2 && letters.Count > 0 && letters[letters.Count - 1] == 'd')
                    {
                        letters[letters.Count - 1] = ' ';
                    }
                }
                else
                {
                    currentLetter = character;
                    letterCount = 0;
                    switch (character)
                    {
                        case 'D':
                        case 'd':
                            if (!letters.Contains('d'))
                            {
                                letters.Add('d');
                            }
                            break;
                        case 'M':
                        case 'm':
                            // 'M' and 'm' are told apart by position, not case. The first one is
                            // the month unless it follows an hour field, and once either exists
                            // the next one is the other.
                            if (letters.Contains('M'))
                            {
                                letters.Add('m');
                            }
                            else if (letters.Contains('m'))
                            {
                                letters.Add('M');
                            }
                            else if (letters.Count > 0 && letters[letters.Count - 1] == 'h')
                            {
                                letters.Add('m');
                            }
                            else
                            {
                                letters.Add('M');
                            }
                            break;
                        case 'Y':
                        case 'y':
                            if (!letters.Contains('y'))
                            {
                                letters.Add('y');
                            }
                            break;
                        case 'H':
                        case 'h':
                            if (!letters.Contains('h'))
                            {
                                letters.Add('h');
                            }
                            break;
                        case 'S':
                        case 's':
                            if (!letters.Contains('s'))
                            {
                                letters.Add('s');
                            }
                            break;
                        case 'f':
                        case 'F':
                            if (!letters.Contains('f'))
                            {
                                letters.Add('f');
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            int parsedYear = 0;
            int parsedMonth = 0;
            int parsedDay = 0;
            int parsedHour = 0;
            int parsedMinute = 0;
            int parsedSecond = 0;
            double parsedFraction = 0;

            // currentPosition indexes letters. inNumber is true while no field has started since
            // the last separator, so consecutive separators advance only once.
            int currentPosition = 0;
            bool inNumber = true;
            string currentWord = string.Empty;
            double placeValue = 10;
            foreach (char character in source)
            {
                // Digits are appended to the current field. "07" gives 7, and fraction digits add
                // 0.1, 0.01 and so on, so "25" becomes 0.25. An empty letter list makes this index
                // throw, and Parse catches it.
                if (character >= '0' && character <= '9')
                {
                    inNumber = false;
                    switch (letters[currentPosition])
                    {
                        case 'd':
                            parsedDay = parsedDay * 10 + (character - '0');
                            break;
                        case 'M':
                            parsedMonth = parsedMonth * 10 + (character - '0');
                            break;
                        case 'y':
                            parsedYear = parsedYear * 10 + (character - '0');
                            break;
                        case 'h':
                            parsedHour = parsedHour * 10 + (character - '0');
                            break;
                        case 'm':
                            parsedMinute = parsedMinute * 10 + (character - '0');
                            break;
                        case 's':
                            parsedSecond = parsedSecond * 10 + (character - '0');
                            break;
                        case 'f':
                            parsedFraction += ((double)(character - '0')) / placeValue;
                            placeValue *= 10;
                            break;
                        default:
                            break;
                    }
                }
                else if ((character >= 'A' && character <= 'Z') || (character >= 'a' && character <= 'z'))
                {
                    // Letters collect into a word. The word is only examined when a separator
                    // follows it, so a month name at the very end of the text is never read.
                    if (inNumber)
                    {
                        currentWord = character.ToString();
                        inNumber = false;
                    }
                    else
                    {
                        currentWord += character.ToString();
                    }
                }
                else if (!inNumber)
                {
                    // A separator closes the current field. A word sitting in a month slot sets
                    // the month by prefix.
                    if (currentWord.Length > 0)
                    {
                        if (letters[currentPosition] == 'M')
                        {
                            currentWord = currentWord.ToLower();
                            // Only prefixes are checked, so "Sept" and "September" both give 9. A
                            // word matching none leaves the month at 0, which later becomes 1.
                            if (currentWord.StartsWith("ja"))
                            {
                                parsedMonth = 1;
                            }
                            else if (currentWord.StartsWith("f"))
                            {
                                parsedMonth = 2;
                            }
                            else if (currentWord.StartsWith("mar"))
                            {
                                parsedMonth = 3;
                            }
                            else if (currentWord.StartsWith("ap"))
                            {
                                parsedMonth = 4;
                            }
                            else if (currentWord.StartsWith("may"))
                            {
                                parsedMonth = 5;
                            }
                            else if (currentWord.StartsWith("jun"))
                            {
                                parsedMonth = 6;
                            }
                            else if (currentWord.StartsWith("jul"))
                            {
                                parsedMonth = 7;
                            }
                            else if (currentWord.StartsWith("au"))
                            {
                                parsedMonth = 8;
                            }
                            else if (currentWord.StartsWith("s"))
                            {
                                parsedMonth = 9;
                            }
                            else if (currentWord.StartsWith("o"))
                            {
                                parsedMonth = 10;
                            }
                            else if (currentWord.StartsWith("n"))
                            {
                                parsedMonth = 11;
                            }
                            else if (currentWord.StartsWith("d"))
                            {
                                parsedMonth = 12;
                            }
                        }
                        currentWord = string.Empty;
                    }
                    // Parsing stops once every field in letters has been consumed. Any remaining
                    // text is ignored.
                    currentPosition++;
                    if (currentPosition >= letters.Count)
                    {
                        break;
                    }
                    inNumber = true;
                }
            }
            // Out-of-order fields are repaired by swaps. A month above 31 trades places with the
            // year.
            if (parsedMonth > 31)
            {
                int pasedValue = parsedYear;
                parsedYear = parsedMonth;
                parsedMonth = pasedValue;
            }
            // A month of 13 to 31 with a day of 12 or less is taken as day-month reversed, so
            // month 13 and day 5 become month 5 and day 13.
            if (parsedMonth > 12 && parsedMonth <= 31 && parsedDay <= 12)
            {
                int pasedValue = parsedDay;
                parsedDay = parsedMonth;
                parsedMonth = pasedValue;
            }
            // A day above 31 is taken to be the year. With a valid month, day and year swap, so
            // day 1999, month 4, year 7 become year 1999, month 4, day 7.
            if (parsedDay > 31)
            {
                int pasedDay = parsedDay;
                int pasedMonth = parsedMonth;
                int pasedYear = parsedYear;
                if (parsedMonth > 12)
                {
                    parsedYear = pasedDay;
                    parsedDay = pasedMonth;
                    parsedMonth = pasedYear;
                }
                else
                {
                    parsedYear = pasedDay;
                    parsedDay = pasedYear;
                }
            }
            // Hours above 24, and minutes or seconds above 59, reset to 0.
            if (parsedHour > 24)
            {
                parsedHour = 0;
            }
            if (parsedMinute > 59)
            {
                parsedMinute = 0;
            }
            if (parsedSecond > 59)
            {
                parsedSecond = 0;
            }
            // Missing or zero months and days default to 1.
            if (parsedMonth < 1)
            {
                parsedMonth = 1;
            }
            if (parsedDay < 1)
            {
                parsedDay = 1;
            }
            // Two-digit years are placed in the 2000s when the format has a year field, so "24"
            // gives 2024.
            if (letters.Contains('y') && parsedYear < 100)
            {
                parsedYear += 2000;
            }
            // The fraction is rounded up to whole milliseconds, so 0.1234 gives 124.
            int milisecond = (int)Math.Ceiling(parsedFraction * 1000);
            // A year still at 0 becomes year 1, which ConvertBack treats as no date.
            if (parsedYear == 0)
            {
                parsedYear = DateTime.MinValue.Year;
            }
            // A day past the month's end, or a month still above 12, makes this constructor throw.
            // Parse then returns the original text.
            return new DateTime(parsedYear, parsedMonth, parsedDay, parsedHour, parsedMinute, parsedSecond, milisecond);
        }
    }
}
