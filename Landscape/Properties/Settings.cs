/*
 * Gives typed access to user-scoped settings through ApplicationSettingsBase, each property
 * reading and writing the entry of its own name. All callers share the one synchronized instance
 * in Default. The string settings start out empty, while ServersUsed has no default value.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Landscape.Properties
{
    /// <summary>
    /// The user's settings of the program (user.config): the language, the last server, database and user of the log-on
    /// screen and the servers used before.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialised.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastServerUsed
        {
            get { return (string)this["LastServerUsed"]; }
            set { this["LastServerUsed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDatabaseUsed
        {
            get { return (string)this["LastDatabaseUsed"]; }
            set { this["LastDatabaseUsed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastUserLoggedIn
        {
            get { return (string)this["LastUserLoggedIn"]; }
            set { this["LastUserLoggedIn"] = value; }
        }

        /// <summary>
        /// Without a DefaultSettingValue, this getter can return null until a value has been set.
        /// </summary>
        [UserScopedSetting]
        public StringCollection ServersUsed
        {
            get { return (StringCollection)this["ServersUsed"]; }
            set { this["ServersUsed"] = value; }
        }
    }
}
