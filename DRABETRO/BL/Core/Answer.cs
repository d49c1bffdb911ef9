/*
 * Wraps one typed value of type T for a calculator, held in a Bindable<T>, with an optional
 * default in a second Bindable<T>. Reads and writes go through SetValue, SetAnswer, FromDecimal
 * and the implicit conversion to T, while a PropertyChanged handler marks each ancestor calculator
 * as changed and then runs Validate. CheckDefault compares the current value with the default and
 * sets HasWarnings and ValidationText when they differ or the value has been removed. Attribute
 * loading in saxDeserialiseAttribute and the serialization helpers turn both values to and from
 * strings, with special handling for numbers, dates and enums.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Bson;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Policy;

namespace DRABETRO.BL.Core
{
    public class Answer<T> : AnswerBase
    {
        /// <summary>
        /// Factory that passes its arguments straight to the constructor, with propID given
        /// explicitly instead of the constructor's int.MinValue default.
        /// </summary>
        public static Answer<T> Create(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID)
        {
            return new Answer<T>(parent, parentProperty, propID);
        }
        /// <summary>
        /// Cleared only by DisableChanges; while true, each change to Value marks the ancestor
        /// calculators as having changes.
        /// </summary>
        private bool requiresSaving = true;
         public Answer(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID = int.MinValue) : base(parent, parentProperty, propID)
         {
            // The value is bound to the parent calculator under propID, and the handler is
            // attached at once so every later change is tracked until UnRegisterChanges or Dispose
            // detaches it.
            Value = new Bindable<T>(parent, propID, true);
            Value.PropertyChanged +=Value_PropertyChanged;

         }

        public void UnRegisterChanges()
        {
            Value.PropertyChanged -=Value_PropertyChanged;
        }
        public override void Clear()
        {
            // The formula is cleared first, then the value is reset through the notifying path, so
            // the change handler still runs and marks the parents as changed.
            Formula.Value = null;
            SetValue(default(T));
        }

        public override Type GetGenericType()
        {
            return typeof(T);
        }

         public Bindable<T> DefaultValue { get; set; }

         public void TriggerUpdates()
         {
             Value.TriggerUpdates();
         }

         public override void ApplyDefaultValue()
         {
             // An ignored or absent default leaves the current value untouched.
             if (IgnoreDefault == false && DefaultValue != null) SetValue(DefaultValue.Value);
         }

         public override IParseable GetBindable(System.Reflection.PropertyInfo pi)
         {
             // Reads the named Bindable property of this instance by reflection; if it has not
             // been created yet, a fresh Bindable<T> is stored back, so later calls return the
             // same object.
             var value = pi.GetValue(this, null);

             if (value == null)
             {
                 value = new Bindable<T>(ParentElement, int.MinValue);
                 pi.SetValue(this, value, null);
             }

             if (value is IParseable) return value as IParseable;

             return null;
         }

    
        public Bindable<T> Value { get; set; }


         public static implicit operator T(Answer<T> source)
         {
             
             // A null Answer converts to default(T), for example 0 for int, instead of throwing.
             if (source == null) return default(T);
             return (T)source.Value;
         }


         internal override bool CanCheckBenchmark()
         {
             // Dates and strings are kept out of benchmark checks; every other T allows them.
             List<Type> noCheckList = new List<Type>() { typeof(DateTime), typeof(DateTime?), typeof(string) };
             if (noCheckList.Contains(typeof(T)))
                 return false;
             return true;
         }

         internal override object GetFormattedDefaultValue()
         {
             // DefaultValue.Value is read outside the try, so only the formatting below is
             // guarded.
             T value = DefaultValue.Value;

             try
             {
                 string format = Format.Value;
                 // An empty format, or one starting with "=", falls back to fixed formats per
                 // type: dates as dd/MM/yyyy, and decimals or ints grouped with no decimals, so
                 // 1234567 becomes "1,234,567" with the current culture's separator.
                 if (String.IsNullOrEmpty(format) || format.StartsWith("="))
                 {
                     Type type = typeof(T);
                     if (type == typeof(DateTime) || type == typeof(DateTime?))
                         return ((DateTime)(object)value).ToString("dd/MM/yyyy");
                    else if (type == typeof(decimal) || type == typeof(decimal?))
                         return string.Format("{0:#,0}", value);
                    else if (type == typeof(Int32) || type == typeof(Int32?))
                        return string.Format("{0:#,0}", value);
                   else  
                   return value;
                 }
                 else
                     return string.Format(string.Format("{{0:{0}}}", format), value);
             }
             catch (Exception)
             {
             }
             // If formatting throws, the raw default value is returned instead of a string.
             return value;
         }

         public override bool saxDeserialiseAttribute(string name, string value)
         {

            Type type = typeof(T);

            // The default is sanitised and then passed through SetDefaultAnswer, so zero-like
            // defaults end up as no default at all.
            if (name == "DefaultValue")
            {
                 SetDefaultAnswer(HelperFuncs.Sanitise(value, false));
                 return true;
             }

             if(name =="Value")
             {
                // Date values are handled here; a value of any other type, and any other attribute
                // name, falls through to the base class.
                if (type == typeof(DateTime) || type == typeof(DateTime?))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        DateTime dateValue;                    
                        bool parsed = false;
                        // Try each format until one succeeds
                        foreach (var format in AnswerLightBase.dateFormats)
                        {
                            // Each pattern in AnswerLightBase.dateFormats is tried in order with
                            // the invariant culture, and the first that matches wins.
                            if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                parsed = true;
                                SetValue((T)(object)dateValue);
                                break;
                            }
                        }

                        // If all specific formats fail, try to parse using default parsing logic
                        if (!parsed && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                        {
                            SetValue((T)(object)dateValue);
                        }
                    }
                      // Returns true even when no parse succeeded, so the attribute counts as
                      // handled and the value stays as it was.
                      return true;
                 }
             }
             return base.saxDeserialiseAttribute(name, value);
         }

         internal override string GetValueForSerialization()
         {
             return GetSerializationValue(Value);
         }

         internal override string GetDefaultValueForSerialization()
         {
                // Read-only and ignored defaults are never written out.
                if (IsReadOnly == true) return null;
             if (IgnoreDefault == true) return null;
             return GetSerializationValue(this.DefaultValue);
         }

         private string GetSerializationValue(Bindable<T> v)
         {
             // Unless zeros are serialized, a missing or default value is omitted for non-enum
             // types; for example T = decimal with value 0m gives null.
             if (serializeZeros == false && typeof(T).IsEnum == false)
             {
                 if (v == null || v.Value == null || v.Value.Equals(default(T)))
                     return null;
             }
             Type type = typeof(T);

             if (type == typeof(decimal) || type == typeof(decimal?))
             {
                 if (serializeZeros == true)
                 {
                     // With serializeZeros on, a missing numeric value is written as "0" rather
                     // than being omitted.
                     if (v == null || v.Value == null)
                         return "0";
                 }

                 // The value is turned into text with the invariant culture, so the decimal
                 // separator is always a point whatever the machine's culture.
                 return string.Format("{0:#.#######}", ((decimal)(object)v.Value).ToString(CultureInfo.InvariantCulture));
             }

             if (type == typeof(float) || type == typeof(float?))
             {
                 if (serializeZeros == true)
                 {
                     if (v == null || v.Value == null)
                         return "0";
                 }

                 return string.Format("{0:#.#######}", ((float)(object)v.Value).ToString(CultureInfo.InvariantCulture));
             }

             if (type == typeof(double) || type == typeof(double?))
             {
                 if (serializeZeros == true)
                 {
                     if (v == null || v.Value == null)
                         return "0";
                 }

                 return string.Format("{0:#.#######}", ((double)(object)v.Value).ToString(CultureInfo.InvariantCulture));
             }

             if (type == typeof(DateTime) || type == typeof(DateTime?))
             {
                 if (v == null)
                     return null;
                 DateTime? date = (DateTime?)(object)v.Value;
                 if (date != null)
                     return string.Format("{0}", date.Value.ToString(CultureInfo.GetCultureInfoByIetfLanguageTag("ja")));
                 return null;
             }

             if (type.IsEnum)
             {
                 // A missing enum value is written as "0"; enums skip the omission check above, so
                 // an enum at its default value is written too.
                 if (v == null || v.Value == null)
                     return "0";
             }

             if (v != null)
             {
                 // Any other type uses its default ToString form, for example a bool gives "True".
                 return string.Format("{0}", v.Value);
             }
             
             return null;
         }

         public void SetValue(T value)
         {
             SetValue(value, true);
         }

         public void SetValue(T value, bool notify)
         {
             // With notify false the value goes to InternalValue instead of Value.Value.
             if (notify == true)
                 Value.Value = value;
             else
                 Value.InternalValue = value;
         }

         [DebuggerNonUserCode()]
         public T GetValue()
         {
             // Returns default(T) when no Bindable exists yet.
             if (Value == null) return default(T);
             return Value.Value;
         }
         public override void Touch()
         {
             Value.TriggerUpdates();
         }
        public override void SetAnswer(object value)
        {
            // A value that is already a T is assigned directly; anything else, such as a string,
            // is handed to the Bindable's Parse.
            if (value is T)
                Value.Value = (T)value;
            else
                Value.Parse(value);
        }

        public override object GetAnswer()
        {
            return GetValue();
        }



        public override void SetDefaultAnswer(object value)
        {
            T def = default(T);
            // Null, default(T) and zero-like inputs (0m, boxed int 0, 0.0 or the string "0") clear
            // the default instead of storing it; for example SetDefaultAnswer("0") leaves
            // DefaultValue null.
            if (value == null || (def != null && def.Equals(value)) || (value.Equals(decimal.Zero)) || (value.Equals(0)) || (value.Equals(0.0)) || (value.Equals("0")))
            {
                DefaultValue = null;
                return;
            }
            // The default Bindable is created lazily, not bound to any property ID.
            if (DefaultValue == null)
                DefaultValue = new Bindable<T>(ParentElement, int.MinValue);

            if (value is T)
                DefaultValue.Value = (T)value;
            else
                DefaultValue.Parse(value);
        }


        public override bool Equals(object obj)
        {
            try
            {
                Answer<T> qb = obj as Answer<T>;
                if (qb == null)
                    return false;
                // When this answer's own value is null the result is false, whatever the other
                // answer holds.
                if (GetValue() == null)
                    return false;
                return this.GetValue().Equals(qb.GetValue());
            }
            catch (Exception ex)
            {
                // Any exception raised during the comparison is logged and treated as not equal.
                HelperFuncs.Writeline(ex);
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the __ID__ value when one is set, otherwise falls back to the base hash.
            if (__ID__ == null)
                return base.GetHashCode();
            else
            return __ID__.Value.GetHashCode();
        }

        public static bool operator ==(Answer<T> a, Answer<T> b)
        {
            // The same instance, or two null references, are equal; exactly one null reference is
            // not.
            if (Object.ReferenceEquals(a, b))
                return true;
            if (((object)a == null) || ((object)b == null))
                return false;

            T atest = a.GetValue();
            T btest = b.GetValue();

            // Two null values are equal; a single null value is not; otherwise the values' own
            // Equals decides.
            if (atest == null && btest == null)
                return true;
            if (atest == null || btest == null)
                return false;

            return a.GetValue().Equals(b.GetValue());

        }

        public static bool operator !=(Answer<T> a, Answer<T> b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            if (Value != null)
                return string.Format("{0}", Value.Value);
            return string.Empty;
        }

        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (requiresSaving)
            {
                if (this.ParentProperty == null || this.ParentProperty != null)
                {
                    // Walks up the parent chain setting HasChanges, stopping at the first ancestor
                    // that is still instantiating, so that ancestor and those above it are left
                    // unchanged.
                    for (ICalculator obj = this.ParentElement; obj != null; obj = obj.ParentElement)
                    {
                        if (obj.IsInstantiating)
                            break;
                        obj.HasChanges = true;
                    }
                }
            }
            // Validation runs on every change, even after DisableChanges.
            Validate();
        }

        public void DisableChanges()
        {
            requiresSaving = false;
        }

        public override void FromDecimal(decimal? value)
        {
            try
            {
                // Int targets take the floor of the decimal, so 3.7 gives 3 and -3.2 gives -4; a
                // null input is treated as 0.
                if (typeof(T) == typeof(int)) 
                    Value.Value = (T)(object)int.Parse(Math.Floor(value ?? 0m).ToString());
                else if (typeof(T) == typeof(int?))
                    Value.Value = (T)(object)int.Parse(Math.Floor(value ?? 0m).ToString());
                // Decimal and double targets receive the value by round-tripping it through a
                // string in the current culture.
                if (typeof(T) == typeof(decimal))
                    Value.Value = (T)(object)decimal.Parse((value ?? 0m).ToString());
                else if (typeof(T) == typeof(decimal?))
                    Value.Value = (T)(object)decimal.Parse((value ?? 0m).ToString());
                if (typeof(T) == typeof(double))
                    Value.Value = (T)(object)double.Parse((value ?? 0m).ToString());
                else if (typeof(T) == typeof(double?))
                    Value.Value = (T)(object)double.Parse((value ?? 0m).ToString());
            }
            catch (Exception)
            {
            }
        }

       
         internal override bool CanCheckDefault()
         {
             // Guid and bool answers, and answers without a question, are never checked against
             // their default.
             List<Type> noCheckList = new List<Type>() { typeof(Guid), typeof(Guid?), typeof(bool), typeof(bool?) };
             if (__Question == null)
                 return false;
             if (noCheckList.Contains(typeof(T)))
                 return false;
             return true;
         }

         public override void CheckDefault()
         {
             if (CanCheckDefault() == false)
             {
                 HasWarnings.Value = false;
                 return;
             }
            // No default, an ignored default or a zero-like default means there is nothing to warn
            // about.
            if (IgnoreDefault == true || DefaultValue == null || DefaultValue.Value == null || HelperFuncs.isEquivalentTo(DefaultValue.Value, decimal.Zero) || HelperFuncs.isEquivalentTo(DefaultValue.Value, 0) || HelperFuncs.isEquivalentTo(DefaultValue.Value, 0.0))
            {
                HasWarnings.Value = false;
                return;
            }

            if (IsReadOnly == true)
            {
                HasWarnings.Value = false;
                return;
            }
            // A cleared value with a real default raises the "removed" warning and marks the
            // reason as Default.
            if (Value == null || Value.Value == null)
            {
                if (IsReadOnly != true)
                {
                    HasWarnings.Value = true;
                    ValidationText.Value = String.Format("Default value ({0})removed.", GetFormattedDefaultValue());
                    ValidationReason = ValidationReason.Default;
                }
                return;
            }

            // Equality is tried three ways, by the Bindable objects and then by their values
            // through HelperFuncs.isEquivalentTo, and any match clears the warning.
            if (DefaultValue == Value)
            {
                HasWarnings.Value = false;
                return;
            }
            if (HelperFuncs.isEquivalentTo(DefaultValue, Value))
            {
                HasWarnings.Value = false;
                return;
            }
            if (HelperFuncs.isEquivalentTo(DefaultValue.Value, Value.Value))
            {
                HasWarnings.Value = false;
                return;
            }

            if (IsReadOnly != true)
            {
                HasWarnings.Value = true;
                // Reached only when a non-null value differs from a non-zero default; the message
                // shows the default formatted by GetFormattedDefaultValue.
                ValidationText.Value = String.Format(International.LocalisedWithComment("Value has changed from default ({0}).", "{0} is replaced with the default value"), GetFormattedDefaultValue());
                ValidationReason = ValidationReason.Default;
            }
         }

         public override void Dispose()
         {
             // A repeated Dispose call returns early, so the handler is detached and base.Dispose
             // runs only once.
             if (IsDisposed)
                 return;
             if (Value != null && IsDisposed == false)
             {
                 Value.PropertyChanged -=

Value_PropertyChanged;
             }
             base.Dispose();
         }
     }
}
