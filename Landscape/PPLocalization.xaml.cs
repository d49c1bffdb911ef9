/*
 * A settings panel that lists the language folders found in a Localization directory beside the
 * executable and applies the chosen one. Load runs from the constructor and fills both the combo
 * box and the _Paths map from the folder names. ApplyChanges looks up the selected name in that
 * map and runs the matching SQL scripts against the database. It then switches the UI and thread
 * cultures and saves the choice. Both the OK button and Close apply the current selection, while
 * Cancel only closes the tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Globalization;
using System.Threading;
using System.Windows.Input;
using System.Collections.Generic;
using LandscapeHelper.Localization;

using LandscapeHelper;
using Landscape.Plugin;
using Mouse = System.Windows.Input.Mouse;
using Landscape.Properties;
using Landscape.Data;
using static System.Converter;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for PPLocalization.
    /// </summary>
    public partial class PPLocalization : UserControl, IClose
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PPLocalization"/> class.
        /// </summary>
        public PPLocalization()
        {
            // Must come before Load, which fills cbLanguage.
            InitializeComponent();
            Load();
        }

        #endregion

        #region Members

        /// <summary>
        /// Maps each language folder name to its full path; ApplyChanges only accepts names found
        /// here.
        /// </summary>
        private Dictionary<string, string> _Paths { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the localizations.
        /// </summary>
        private void Load()
        {
            // The map is created before the directory check, so with no Localization folder it
            // stays empty and ApplyChanges returns false instead of failing on null.
            _Paths = new Dictionary<string, string>();

            var translations = new ObservableCollection<string>();
            var basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization");
            if (!Directory.Exists(basePath))
                return;

            // Each immediate subfolder counts as one language, and its name (for example "de-DE")
            // serves as both the list entry and the map key.
            foreach (var f in Directory.GetDirectories(basePath))
            {
                var fi = new DirectoryInfo(f);
                var lang = fi.Name;
                translations.Add(lang);
                _Paths.Add(lang, f);
            }

            cbLanguage.ItemsSource = translations;

            // The saved language is preselected only if its folder still exists; otherwise nothing
            // is selected and OK does nothing.
            if(translations.Contains(Settings.Default.Language))
                cbLanguage.Value = Settings.Default.Language;
        }

        /// <summary>
        /// Handles the Click event of the btnOK control. Applies the
        /// selected localization.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // With no selection, nothing is applied and no message is shown.
            if (cbLanguage.Value != null)
            {
                string opt = cbLanguage.Value.ToString();
                if (ApplyChanges(opt))
                {
                    LandscapeHelper.International.MessageBox.Show("Language updated succesfully.");
                }
                else
                {
                    LandscapeHelper.International.MessageBox.Show("Language could not be changed. Please check log file.");
                }
            }
        }

        /// <summary>
        /// Applies the changes of the localization file to database.
        /// </summary>
        /// <param name="opt">The localization settings.</param>
        /// <returns><c>true</c> if updated; otherwise <c>false</c>.</returns>
        private bool ApplyChanges(string opt)
        {
            return ApplyChanges(opt, true);
        }

        /// <summary>
        /// Applies the changes of the localization file to database.
        /// </summary>
        /// <param name="opt">The localization settings.</param>
        /// <returns><c>true</c> if updated; otherwise <c>false</c>.</returns>
        public bool ApplyChanges(string opt, bool recreateLocalAuthorities)
        {
            var basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization");
            if (!Directory.Exists(basePath))
                return false;

            // Dictionary lookup uses the default case-sensitive comparer, so "de-de" does not
            // match a folder named "de-DE"; an unknown name returns false without logging.
            if (_Paths.ContainsKey(opt))
            {
                var p = _Paths[opt];
                if (Directory.Exists(p))
                {
                    try
                    {
                        // The finally block restores the cursor on success and on failure.
                        Mouse.OverrideCursor = Cursors.Wait;

                        foreach (var f in Directory.GetFiles(p))
                        {
                            var fi = new FileInfo(f);
                            // Only files with a .sql extension in any case whose name contains the
                            // language text are run. For "de-DE", "update_de-DE.SQL" runs, but
                            // "update.sql" does not.
                            if (fi.Extension.ToLower() != ".sql" || !fi.Name.Contains(opt))
                            {
                                continue;
                            }

                            string query;

                            using (var reader = new StreamReader(f))
                            {
                                query = reader.ReadToEnd().Trim();
                            }

                            // A backslash directly before a line break is removed together with
                            // the break, joining the lines: "SET \\\r\nX" becomes "SET X".
                            query = query.Replace("\\\r\n", "").Replace("\\\n", "");

                            // Files that are empty or contain only whitespace become empty after
                            // Trim and are skipped.
                            if (!string.IsNullOrEmpty(query))
                                LandscapeDBDataContext.Default.ExecuteCommand(query);
                        }

                        // The culture and the saved setting change only after every script has
                        // run; a failing script stops the loop, but scripts already executed stay
                        // applied.
                        LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(opt);
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(opt);
                        Settings.Default.Language = opt;
                        Settings.Default.Save();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        DebugOnlyBase.Break();
                        // The exception text is logged and false is returned, which makes the
                        // caller show the "check log file" message.
                        WriteToLog(() => ex.ToString());

                        return false;
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            // Closes the tab without applying the selection.
            WriteToLog(() => $"{this}.btnCancel clicked");
            Application.App.CloseCurrentTab(false);
        }

        /// <summary>
        /// Closing the control applies the selected language exactly as the OK button does, with
        /// the same messages.
        /// </summary>
        public void Close()
        {
            if (cbLanguage.Value != null)
            {
                string opt = cbLanguage.Value.ToString();
                if (ApplyChanges(opt))
                {
                    LandscapeHelper.International.MessageBox.Show("Language updated succesfully.");
                }
                else
                {
                    LandscapeHelper.International.MessageBox.Show("Language could not be changed. Please check log file.");
                }
            }
        }

        #endregion
        }
}
