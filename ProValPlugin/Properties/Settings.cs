using System.Configuration;

namespace ProValPlugin.Properties
{
    /// <summary>
    /// The plug-in's settings that each user keeps between runs (user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the settings so that access to them is locked. Every caller shares
        /// this one instance through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Where the last appraisal file was opened from.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OpenFileDialogLastPath
        {
            // The indexer key must match the property name, because the settings provider stores
            // and loads the value under that name.
            get { return (string)this["OpenFileDialogLastPath"]; }
            set { this["OpenFileDialogLastPath"] = value; }
        }

        /// <summary>
        /// The text last written to support with an appraisal.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SupportEmailBodyText
        {
            get { return (string)this["SupportEmailBodyText"]; }
            set { this["SupportEmailBodyText"] = value; }
        }
    }
}
