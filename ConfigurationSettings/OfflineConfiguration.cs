/*
 * Supplies settings with no backing store: every lookup returns its default, and SetGlobal
 * overrides a setting by property name, parsing text into bool, int or decimal.
 */
using System.Reflection;

namespace ConfigurationSettings {
    public class OfflineConfiguration : ConfigurationBase {
        protected override T GetGlobal<T>(string key, T defaultValue, bool setIfMissing) {
            return defaultValue;
        }

        public bool SetGlobal(string key, object value) {
            // Matches a public property name case-insensitively, not a GetGlobal key. A null value
            // or a failed parse is caught and returns false.
            PropertyInfo prop = GetType().GetProperty(key,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase
            );
            if (prop == null) return false;
            try {
                if (prop.PropertyType == typeof(bool))
                    value = bool.Parse(value.ToString());
                else if (prop.PropertyType == typeof(int))
                    value = int.Parse(value.ToString());
                else if (prop.PropertyType == typeof(decimal))
                    value = decimal.Parse(value.ToString());
                prop.SetValue(this, value);
                return true;
            } catch {
                return false;
            }
        }
    }
}
