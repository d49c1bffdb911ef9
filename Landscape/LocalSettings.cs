/*
 * Keeps per-user application preferences as an XML file in isolated storage and exposes them
 * through static properties. UserSettings is the serialized shape. ReadSettings loads it once into
 * the shared usrSettings cache, or builds defaults and writes them when loading fails. Every
 * static getter reads through that cache and adds its own fallbacks and range checks. Static
 * setters change only the cached object, so WriteSettings must be called to persist them;
 * ShowReleaseNotes is the one setter that writes at once. Most UserSettings getters let an
 * App.Parameters entry replace the stored value.
 */
using System;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using Landscape;
using System.Windows;
using System.Windows.Forms;
using LandscapeHelper;

namespace Landscape
{
    public class LocalSettings
    {
        /// <summary>
        /// Backing field for the isolated store; it stays null until the settings property first
        /// runs.
        /// </summary>
        static IsolatedStorageFile _settings = null;
        static IsolatedStorageFile settings
        {
            // The store is opened on first use and then reused by every read and write of the
            // settings file. GetUserStoreForAssembly scopes it to the current user and this
            // assembly's identity.
            get // lazy initialize
            {
                if (_settings == null)
                    _settings = IsolatedStorageFile.GetUserStoreForAssembly();

                return _settings;
            }
        }
        /// <summary>
        /// XmlSerializer reads and writes this shape through its public fields and public
        /// read/write properties. The parameterless constructor and the field initialisers supply
        /// the defaults used when no file can be read.
        /// </summary>
        public class UserSettings
        {
            #region test

            private WindowState? _windowState = null;
            /// <summary>
            /// Each overridable getter in this class works the same way. If App.Parameters holds
            /// the lowercase key, the parsed value is stored in the backing field and returned. It
            /// therefore wins over the file, and it is also what a later WriteSettings serializes.
            /// </summary>
            public WindowState? WindowState
            {
                get
                {
                    try
                    {
                        // Enum.Parse here is case-sensitive and also accepts numeric text, so
                        // "maximized" throws. The exception is caught and logged, and the previous
                        // backing value is returned.
                        if (App.Parameters.ContainsKey("windowstate"))
                            _windowState = (WindowState)Enum.Parse(typeof(WindowState), App.Parameters["windowstate"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _windowState;
                }
                set
                {
                    _windowState = value;
                }
            }
            #endregion
            /// <summary>
            /// These are plain public fields with no parameter override. Null means the value was
            /// never saved, and the static facade supplies the fallbacks.
            /// </summary>
            public Size? WindowSize = null;
            public Point? WindowPosition = null;
            public System.Version LastUsedVersion = null;
            public double? _zoom = null;
            public double? Zoom 
            {
                get
                {
                    try
                    {
                        // double.Parse uses the current culture, so whether "1.5" or "1,5" parses
                        // depends on the machine's regional settings. A failure leaves the earlier
                        // zoom in place.
                        if (App.Parameters.ContainsKey("zoom"))
                            _zoom = double.Parse(App.Parameters["zoom"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _zoom;
                }
                set
                {
                    _zoom = value;
                }
            }
            private bool _showBackground = false;
            /// <summary>
            /// bool.Parse accepts only "true" or "false", in any letter case and with surrounding
            /// whitespace. Values such as "1" or "yes" throw and are logged, and the current flag
            /// is kept.
            /// </summary>
            public bool ShowBackground
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("showbackground"))
                            _showBackground = bool.Parse(App.Parameters["showbackground"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _showBackground;
                }
                set
                {
                    _showBackground = value;
                }
            }
            private bool _showReleaseNotes = false;
            public bool ShowReleaseNotes
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("showreleasenotes"))
                            _showReleaseNotes = bool.Parse(App.Parameters["showreleasenotes"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _showReleaseNotes;
                }
                set
                {
                    _showReleaseNotes = value;
                }
            }
            private bool _enableAnimations = false;
            public bool EnableAnimations
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("enableanimations"))
                            _enableAnimations = bool.Parse(App.Parameters["enableanimations"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _enableAnimations;
                }
                set
                {
                    _enableAnimations = value;
                }
            }
            private bool _EnableLogging = false;
            public bool EnableLogging
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("enablelogging"))
                            _EnableLogging = bool.Parse(App.Parameters["enablelogging"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _EnableLogging;
                }
                set
                {
                    _EnableLogging = value;
                }
            }
            private bool _NeverStopCashflowCalculations = false;
            public bool NeverStopCashflowCalculations
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("neverstopcashflowcalculations"))
                            _NeverStopCashflowCalculations = bool.Parse(App.Parameters["neverstopcashflowcalculations"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _NeverStopCashflowCalculations;
                }
                set
                {
                    _NeverStopCashflowCalculations = value;
                }
            }
            private bool _EnableTooltips = false;
            public bool EnableTooltips
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("enabletooltips"))
                            _EnableTooltips = bool.Parse(App.Parameters["enabletooltips"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _EnableTooltips;
                }
                set
                {
                    _EnableTooltips = value;
                }
            }
            /// <summary>
            /// Unlike most flags here, this one defaults to true when neither the file nor a
            /// parameter sets it.
            /// </summary>
            private bool _isTabbedMode = true;
            public bool IsTabbedMode
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("istabbedmode"))
                            _isTabbedMode = bool.Parse(App.Parameters["istabbedmode"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _isTabbedMode;
                }
                set
                {
                    _isTabbedMode = value;
                }
            }
            /// <summary>
            /// This flag also defaults to true.
            /// </summary>
            private bool _showInflationQuestions = true;
            public bool ShowInflationQuestions
            {
                get
                {
                    try
                    {
                        if (App.Parameters.ContainsKey("showinflationquestions"))
                            _showInflationQuestions = bool.Parse(App.Parameters["showinflationquestions"]);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _showInflationQuestions;
                }
                set
                {
                    _showInflationQuestions = value;
                }
            }
            /// <summary>
            /// No parameter can override this field; it holds only the stored value or null.
            /// </summary>
            public string InitialDirectory;
            private string _locale = null;
            public string Locale
            {
                get
                {
                    try
                    {
                        // The parameter is taken as raw text with no parsing, so any string in it
                        // is returned unchecked.
                        if (App.Parameters.ContainsKey("locale"))
                            _locale = App.Parameters["locale"];                        
                    }
                    catch (Exception ex)
                    {
                        DebugOnly.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }
                    return _locale;
                }
                set
                {
                    _locale = value;
                }
            }
        }
        /// <summary>
        /// Shared cache of the loaded settings. It is null until ReadSettings first succeeds or
        /// falls back, and after that every static property reads and writes this same instance.
        /// </summary>
        static UserSettings usrSettings = null;

        /// <summary>
        /// Returns the cached settings and touches the file only on the first call. Later calls
        /// return usrSettings without rereading, so later changes to the file on disk are not
        /// picked up.
        /// </summary>
        static UserSettings ReadSettings()
        {
            if (usrSettings == null)
            {
                try
                {
                    // OpenOrCreate turns a missing file into an empty one instead of throwing.
                    // Deserializing that empty stream then fails and takes the default path below.
                    using (var isoStream = new IsolatedStorageFileStream("ProValLSSettings.set", System.IO.FileMode.OpenOrCreate, settings))
                    {
                        var xmlser = new XmlSerializer(typeof(UserSettings));
                        usrSettings = (UserSettings)xmlser.Deserialize(isoStream);
                    }
                }
                catch (Exception ex)
                {
                    DebugOnly.Break();
                    Converter.WriteToLog(() => string.Format("No setting file found {0}:{1}", "ReadSettings()", ex));
                    // Any load failure, including a corrupt or empty file, replaces the settings
                    // with defaults. WriteSettings then immediately overwrites the file with them.
                    usrSettings = new UserSettings();
                    WriteSettings();
                }
            }
            return usrSettings;
        }


        /// <summary>
        /// Serializes the cached usrSettings over the whole settings file. Call it after any static
        /// setter whose change must survive a restart.
        /// </summary>
        public static void WriteSettings()
        {
            try
            {
                using (var isoStream = new IsolatedStorageFileStream("ProValLSSettings.set", System.IO.FileMode.OpenOrCreate, settings))
                {
                    // Truncating first matters because OpenOrCreate keeps the old content. Without
                    // it, a shorter new document would leave trailing bytes of the old one, and
                    // the next read would fail and reset to defaults.
                    isoStream.SetLength(0);
                    var xmlser = new XmlSerializer(typeof(UserSettings));
                    xmlser.Serialize(isoStream,usrSettings);
                }
            }
            catch (Exception ex)
            {
                // Write failures are neither logged nor rethrown. A failed save leaves the file as
                // it was, and callers are not told.
                DebugOnly.Break(ex);
            }
        }

        /// <summary>
        /// Reads a UserSettings property through reflection by its exact, case-sensitive name. For
        /// an unknown name GetProperty returns null and the call throws; the error is logged and
        /// null is returned.
        /// </summary>
        static object GetSetting(string name)
        {
            object value;
            try
            {
                value = typeof(UserSettings).GetProperty(name).GetValue(ReadSettings(), null);
            }
            catch (Exception ex)
            {
                DebugOnly.Break();
                Converter.WriteToLog(() => string.Format("Error in {0}: {1}","GetSetting", ex));
                value = null;
            }
            return value;
        }

        /// <summary>
        /// Sets a UserSettings property by name, in memory only, after making sure the cache is
        /// loaded. A failed lookup or a value of the wrong type is logged and ignored, and nothing
        /// is written to disk.
        /// </summary>
        static void SetSetting(string name, object value)
        {
            try
            {
                usrSettings = ReadSettings();
                var pi = typeof(UserSettings).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                pi.SetValue(usrSettings, value,null);
            }
            catch (Exception ex)
            {
                DebugOnly.Break();
                Converter.WriteToLog(() => string.Format("Error in {0}: {1}", "SetSetting", ex));
            }
        }

        #region user settings

        #region for action set
        /// <summary>
        /// Each static getter below calls ReadSettings first, so usrSettings is loaded before it is
        /// dereferenced. The setters use usrSettings directly and do not load it themselves.
        /// </summary>
        public static string InitialDirectory
        {
            get
            {
                ReadSettings();
                return usrSettings.InitialDirectory;
            }
            set
            {
                usrSettings.InitialDirectory = value;
            }
        }
        public static string Locale
        {
            get
            {
                ReadSettings();
                return usrSettings.Locale;
            }
            set
            {
                usrSettings.Locale = value;
            }
        }
        public static Version LastUsedVersion
        {
            get
            {
                ReadSettings();
                return usrSettings.LastUsedVersion;
            }
            set
            {
                usrSettings.LastUsedVersion = value;
            }
        }
        #endregion
        /// <summary>
        /// A zoom that was never saved or overridden falls back to 1.00.
        /// </summary>
        public static double Zoom
        {
            get
            {
                ReadSettings();
                return usrSettings.Zoom ?? 1.00;
            }
            set
            {
                usrSettings.Zoom = value;
            }
        }

        /// <summary>
        /// Returns the saved size with each side raised to at least 100, or 1024 x 768 when nothing
        /// was saved. Example: a saved 1280.7 x 60 truncates the width to 1280 and raises the
        /// height to 100, giving 1280 x 100.
        /// </summary>
        public static Size WindowSize
        {
            get
            {
                ReadSettings();
                int height = 100;
                int width = 100;

                if (usrSettings.WindowSize != null)
                {
                    height = Math.Max(height, (int)usrSettings.WindowSize.Value.Height);
                    width = Math.Max(width, (int)usrSettings.WindowSize.Value.Width);
                }
                else
                {                    
                    width = 1024;                
                    height = 768;
                }
                return new Size(width, height);
            }
            set
            {
                usrSettings.WindowSize = value;
            }
        }
        /// <summary>
        /// Only Normal and Maximized pass through. A saved or parameter value of Minimized, or no
        /// value at all, yields Normal.
        /// </summary>
        public static WindowState WindowState
        {
            get
            {
                ReadSettings();
                if (!usrSettings.WindowState.HasValue)
                    return WindowState.Normal;

                switch (usrSettings.WindowState.Value)
                {
                    case WindowState.Normal:
                    case WindowState.Maximized:
                        return usrSettings.WindowState.Value;
                    default:
                        return WindowState.Normal;
                }
            }
            set
            {
                usrSettings.WindowState = value;
            }
        }
        /// <summary>
        /// Returns the saved top-left position, checking each axis on its own against the working
        /// area of the screen that contains point (0,0). An axis that is negative, or beyond that
        /// area's right or bottom edge, resets to 0. Example: a saved (-20, 300) becomes (0, 300),
        /// and no saved position gives (0, 0).
        /// </summary>
        public static Point WindowPosition
        {
            get
            {
                ReadSettings();
                var temp = usrSettings.WindowPosition ?? new Point(0, 0);
                if (Screen.GetWorkingArea(new System.Drawing.Point(0, 0)).Right < temp.X ||
                    temp.X < 0)
                    temp.X = 0;

                if (Screen.GetWorkingArea(new System.Drawing.Point(0, 0)).Bottom < temp.Y ||
                    temp.Y < 0)
                    temp.Y = 0;

                return temp;
            }
            set
            {
                usrSettings.WindowPosition = value;
            }
        }
        public static bool ShowBackground
        {
            get
            {
                ReadSettings();
                return usrSettings.ShowBackground;
            }
            set
            {
                usrSettings.ShowBackground = value;
            }
        }

        public static bool EnableLogging
        {
            get
            {
                ReadSettings();
                return usrSettings.EnableLogging;
            }
            set
            {
                usrSettings.EnableLogging = value;
            }
        }

        public static bool NeverStopCashflowCalculations
        {
            get
            {
                ReadSettings();
                return usrSettings.NeverStopCashflowCalculations;
            }
            set
            {
                usrSettings.NeverStopCashflowCalculations = value;
            }
        }
        public static bool EnableTooltips
        {
            get
            {
                ReadSettings();
                return usrSettings.EnableTooltips;
            }
            set
            {
                usrSettings.EnableTooltips = value;
            }
        }

        public static bool ShowInflationQuestions
        {
            get
            {
                ReadSettings();
                return usrSettings.ShowInflationQuestions;
            }
            set
            {
                usrSettings.ShowInflationQuestions = value;
            }
        }

        public static bool EnableAnimations
        {
            get
            {
                ReadSettings();
                return usrSettings.EnableAnimations;
            }
            set
            {
                usrSettings.EnableAnimations = value;
            }
        }

        public static bool IsTabbedMode
        {
            get
            {
                ReadSettings();
                return usrSettings.IsTabbedMode;
            }
            set
            {
                usrSettings.IsTabbedMode = value;
            }
        }
        /// <summary>
        /// Unlike the other setters, this one persists immediately by calling WriteSettings.
        /// </summary>
        public static bool ShowReleaseNotes
        {
            get
            {
                ReadSettings();
                return usrSettings.ShowReleaseNotes;
            }
            set
            {
                usrSettings.ShowReleaseNotes = value;
                LocalSettings.WriteSettings();
            }
        }
        /// <summary>
        /// Records the running assembly's version as the last used one, in memory only. It reaches
        /// disk only at the next WriteSettings.
        /// </summary>
        public static void SaveCurrentVersion()
        {
            LastUsedVersion = CurrentVersion;
        }
        /// <summary>
        /// The version comes from the executing assembly's AssemblyName, not from its file version
        /// information.
        /// </summary>
        public static System.Version CurrentVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
        public static bool IsCurrentVersion
        {
            get
            {
                if (LastUsedVersion == null || 
                    (LastUsedVersion.Major == 0 && 
                    LastUsedVersion.Minor == 0))
                    SaveCurrentVersion();

                return LastUsedVersion == CurrentVersion;
            }
        }
        #endregion
    }
}
