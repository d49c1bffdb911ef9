/*
 * Converts between enum values and display text for WPF bindings. Convert finds the value's enum
 * field and returns its text through FriendlyName, while ConvertBack searches the target enum's
 * public static fields for one whose text or name matches, ignoring case. Both directions use the
 * same FriendlyName, so text shown by Convert converts back to the same value, unless two fields
 * share a description, in which case the first match wins.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using SelleRia;

namespace ProValPlugin
{
    /// <summary>
    /// An enum value to the text of its [Description] (its name where it has none), and that text back to the value.
    /// </summary>
    public class EnumToFriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.GetType().IsEnum)
                return value;
            // A value with no field of that name, such as a number outside the enum or a
            // combination of flags, gives a null field, so its ToString text is shown.
            return FriendlyName(value.GetType().GetField(value.ToString()), value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A nullable target such as MyEnum? is unwrapped so that the enum check and field
            // search work on MyEnum.
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            string text = value as string;
            // Binding.DoNothing leaves the source unchanged instead of writing a wrong value.
            if (text == null || !type.IsEnum)
                return Binding.DoNothing;
            FieldInfo field = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => string.Equals(FriendlyName(f, f.Name), text, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(f.Name, text, StringComparison.InvariantCultureIgnoreCase));
            return field == null ? Binding.DoNothing : field.GetValue(null);
        }

        private static string FriendlyName(FieldInfo field, string name)
        {
            var description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            // Only a [Description] is passed through LocalisedWithComment; a bare field name is
            // returned as it is.
            return description == null ? name : description.Description.LocalisedWithComment("Enum value");
        }
    }
}
