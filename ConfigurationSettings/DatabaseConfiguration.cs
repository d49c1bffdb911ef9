using Landscape.Data;

namespace ConfigurationSettings {
    /// <summary>
    /// The settings of the rules as the global settings of the session's database hold them (dbo.Globals);
    /// one that is missing is added with its default where the setting asks for that.
    /// </summary>
    public class DatabaseConfiguration : ConfigurationBase {
        protected override T GetGlobal<T>(string key, T defaultValue, bool setIfMissing) {
            // The default is written before the read, so a missing setting gets stored and every
            // later read returns the stored value.
            if (setIfMissing && Connection.GetGlobal(key) == null)
                Connection.SetGlobal(key, defaultValue);
            return Connection.GetGlobal(key, defaultValue, true);
        }
    }
}
