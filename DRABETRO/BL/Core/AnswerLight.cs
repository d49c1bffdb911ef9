/*
 * Wraps one typed answer in a Bindable<T> tied to a parent calculator and property ID. Values come
 * in through SetValue, SetAnswer or attribute deserialisation, and go out through GetValue, the
 * implicit conversion to T or GetValueForSerialization. Dates get their own parsing, and numbers
 * and dates get their own text formatting. Equality and hashing compare the wrapped value, not the
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    public class AnswerLight<T> : AnswerLightBase
    {
        public static AnswerLight<T> Create(ICalculator parent, PropertyInfo parentProperty, int propID)
        {
            return new AnswerLight<T>(parent, parentProperty, propID);
        }

        public AnswerLight(ICalculator parent, PropertyInfo parentProperty, int propID): base(parent, parentProperty, propID) {
            // The value holder is created here, so Value is non-null after construction and the
            // getters and setters below can use it directly.
            Value = new Bindable<T>(parent, propID, true);
        }

        public override void Clear() {
            SetValue(default(T));
        }

        /// <summary>
        /// Reads property pi on this instance by reflection. If it is null, a new Bindable&lt;T&gt;
        /// with ID int.MinValue is created and stored back, so later calls reuse it. The result is
        /// null only when the property holds something that is not IParseable.
        /// </summary>
        public override IParseable GetBindable(PropertyInfo pi)
        {
            object value = pi.GetValue(this, null);
            if (value == null)
            {
                value = new Bindable<T>(ParentElement, int.MinValue);
                pi.SetValue(this, value, null);
            }
            if (value is IParseable)
                return value as IParseable;
            return null;
        }

        public Bindable<T> Value { get; set; }

        /// <summary>
        /// A null wrapper converts to default(T), such as 0 for int or null for DateTime?, instead
        /// of throwing.
        /// </summary>
        public static implicit operator T(AnswerLight<T> source)
        {
            if (source == null)
                return default(T);
            return (T)source.Value;
        }

        public bool debug = false;

        /// <summary>
        /// For a DateTime or DateTime? answer, the Value attribute is handled entirely here. True
        /// is returned even when the text is empty or unparseable, and the current value is then
        /// left unchanged. Other attributes and types go to the base class.
        /// </summary>
        public override bool saxDeserialiseAttribute(string name, string value)
        {
            var theType = typeof(T);
            if (name == "Value")
            {
                // This section is required because the built in behaviour of 'DateTime.Parse' is not full ISO 8601 standard, as it treats the Z at the end of 'Zulu' time as meaning 'local time'
                if (theType == typeof(DateTime) || theType == typeof(DateTime?)) // == Nullable<DateTime>
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        DateTime outdt = DateTime.MinValue;
                        bool success = false;
                        // Exact formats are tried in list order and the first match wins. The
                        // looser invariant-culture parse runs only when none matches.
                        foreach (var format in dateFormats)
                        {
                            if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                            {
                                success = true;
                                SetValue((T)(object)outdt);
                                break;
                            }
                        }
                        if (!success)
                        {
                            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                            {
                                SetValue((T)(object)outdt);
                            }
                        }
                    }

                    return true;
                }
            }
            return base.saxDeserialiseAttribute(name, value);
        }

        internal override string GetValueForSerialization()
        {
            return GetSerializationValue(Value);
        }

        private string GetSerializationValue(Bindable<T> v)
        {
            if (v == null) return null;
            // Unless serializeZeros is set, null and default values serialise as null, so an int
            // answer of 0 writes nothing.
            if (!serializeZeros && (v.Value == null || v.Value.Equals(default(T)))) // ignore zero values and nulls
                return null;
            var theType = typeof(T);
            if (theType == typeof(decimal) || theType == typeof(decimal?) || theType == typeof(float) || theType == typeof(float?) || theType == typeof(double) || theType == typeof(double?))
            {
                // The pattern drops trailing zeros and keeps at most seven decimals: 2.50 gives
                // "2.5", 0.5 gives ".5", 3.123456789 gives "3.1234568" and zero gives an empty
                // string. With serializeZeros set, that empty string becomes "0". The current
                // culture supplies the decimal separator.
                var formatted = string.Format("{0:#.#######}", v.Value);
                return string.Format("{0}", (v.Value == null || formatted.Length == 0) && serializeZeros ? "0" : formatted);
            }
            else
            {
                if (theType == typeof(DateTime) || theType == typeof(DateTime?))
                {
                    DateTime? theDate = (DateTime?)(object)v.Value;
                    if (theDate.HasValue)
                    {
                        // Dates are formatted with the fixed "ja" culture rather than the current
                        // one, so the text does not vary with machine settings.
                        return theDate.Value.ToString(CultureInfo.GetCultureInfoByIetfLanguageTag("ja"));
                    }
                }
                return string.Format("{0}", v.Value);
            }
        }

        public void SetValue(T value)
        {
            if (debug) HelperFuncs.Writeline(string.Format("{0}", value));
            Value.Value = value;
        }

        /// <summary>
        /// With notify false, the value goes to InternalValue instead of through the Value setter
        /// that the other setters use.
        /// </summary>
        public void SetValue(T value, bool notify)
        {
            if (notify)
            {
                Value.Value = value;
            }
            else
            {
                Value.InternalValue = value;
            }
        }

        public T GetValue()
        {
            return (T)Value.Value;
        }


        public override void Touch()
        {
            // Re-triggers updates for the current value without changing it.
            Value.TriggerUpdates();
        }


        /// <summary>
        /// A value already of type T is assigned directly. Anything else, such as a string, is
        /// passed to the holder's Parse.
        /// </summary>
        public override void SetAnswer(object value)
        {
            if (value is T)
                Value.Value = (T)value;
            else
                Value.Parse(value);
        }

        public override object GetAnswer()
        {
            return GetValue();
        }

        /// <summary>
        /// Wrappers are equal only when both are AnswerLight&lt;T&gt; and their values match. A
        /// null value on this side always compares unequal, even to another null. Exceptions are
        /// logged and treated as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                var a2 = obj as AnswerLight<T>;
                if (a2 == null) return false;
                if (GetValue() == null) return false;
                return GetValue().Equals(a2.GetValue());
            }
            catch(Exception e)
            {
                HelperFuncs.Writeline(e);
                return false;
            }
        }

        /// <summary>
        /// Hashing by value puts equal non-default values in the same bucket. Default values and
        /// disposed instances fall back to the base hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsDisposed) return base.GetHashCode();

            // Overridden to make Dictionary lookups faster
            var obj = GetValue();
            if (!EqualityComparer<T>.Default.Equals(obj, default(T)))
                return obj.GetHashCode();
            else
                return base.GetHashCode();
        }

        public static bool operator ==(AnswerLight<T> a, AnswerLight<T> b)
        {
            // Unlike Equals, this treats two references to the same wrapper as equal before
            // looking at their values.
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;
            return a.GetValue().Equals(b.GetValue());
        }

        public static bool operator !=(AnswerLight<T> a, AnswerLight<T> b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Value.Value, typeof(T).Name);
        }
    }
}
