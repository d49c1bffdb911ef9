/*
 * Drives the login screen: it holds the chosen language, server, database and user as bindable
 * properties, saves those choices to application settings, and runs the logon checks. The
 * constructor reads the saved settings. Setting the server fires a callback that lists the
 * server's databases, and later changes to the database, server or user are saved the same way. A
 * click on OK queues work on the thread pool, which switches back to the UI thread and then either
 * changes the password or calls LogOn. LogOn checks the user's password, status, site and licence
 * in that order, then raises LoginChanged. A separate Google path listens on a loopback address
 * and fills State.Token and CurrentUser. The methods share the fields loggedIn, changingPassword,
 * loginFailedReason, userSite and State.
 */
using Landscape.Business.Data;
using Landscape.Data;
using Landscape.Data.Helper;
using LandscapeHelper;
using DRABETRO.BL.Core;
using MibeTo;
using Action = System.Action;
using BrasaZa;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static LandscapeHelper.DebugOnlyBase;
using MessageBox = LandscapeHelper.International.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using System.Runtime.Remoting.Messaging;
using System.Text;
using Task = System.Threading.Tasks.Task;

namespace Landscape
{
    // A GUI component for logging in a user to the system
    public partial class Login : UserControl
    {
        /// <summary>
        /// Set by LogOn only after every check passes. It comes from the Users object's connection
        /// string, or, when the app was given its own connection string, that string with MARS and
        /// the current credentials appended.
        /// </summary>
        internal string ConnectionString { get; set; }

        #region Login Setup block

        /// <summary>
        /// True while the change-password fields are shown. okay_clicked uses it to choose the
        /// change-password branch, and cancel_Click uses it to leave that mode instead of closing
        /// the window.
        /// </summary>
        bool changingPassword = false;
        /// <summary>
        /// Raised directly, with no null check, so a handler must be attached before a logon can
        /// succeed, before LogOff is called and before cancel is clicked while logged in.
        /// </summary>
        public event LoginEventHandler LoginChanged;

        /// <summary>
        /// Flag to indicate a successful login
        /// </summary>
        public bool LoggedIn => loggedIn;

        /// <summary>
        /// lic carries the licence chosen by CheckLicense on a successful logon. LogOff and
        /// cancel_Click pass null.
        /// </summary>
        public delegate void LoginEventHandler(bool loggedIn, Landscape.Data.User usr, Landscape.Business.Data.DRABETROCustomerLicence lic);

        /// <summary>
        /// InitializeComponent must run first because ReadSettings reads and writes named controls.
        /// ReadSettings sets CurrentServer, which runs OnCurrentServerChange, so databases are
        /// listed during construction. State is created only after these steps, so callbacks that
        /// run during ReadSettings see State as null.
        /// </summary>
        public Login()
        {
            InitializeComponent();
            // Replaces the default text from the property metadata with a localised version.
            LoadingText = SelleRia.International.LocalisedWithComment("Loading. Please wait..", "application is starting");
            ReadSettings();
            ChangeRequestID();
            try
            {
                // The callback adds each reported language to the bound collection. If the
                // localisation assembly cannot load, the error is logged and construction carries
                // on with no languages.
                SelleRia.International.GetAvailableLanguages((languages, error) =>
                {
                    foreach (var language in languages)
                        AvailableLanguages.Add(language);
                });
            }
            catch (System.IO.FileLoadException ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                Break($"SelleRia failed to load. {ex}");
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                Break(ex.ToString());
            }
            // Must exist before the Google handlers or LogOn read State.Token. ShowRequestResponse
            // checks it for null because it can run before this line.
            State = new OAuthState();
            // Lets the XAML bindings resolve against the dependency properties declared below.
            DataContext = this;
        }

        /// <summary>
        /// Also serves as the progress log: Log appends a line here for each message that passes
        /// the level filter, and each logon attempt sets it back to null.
        /// </summary>
        public static readonly DependencyProperty LoadingTextProperty =
            DependencyProperty.Register("LoadingText", typeof(string), typeof(Login),
                new PropertyMetadata("Loading. Please wait.."));

        public string LoadingText
        {
            get { return (string)GetValue(LoadingTextProperty); }
            set { SetValue(LoadingTextProperty, value); }
        }

        /// <summary>
        /// There is no default value. Every change reinitialises the localisation and saves the
        /// locale to local settings.
        /// </summary>
        public static readonly DependencyProperty CurrentLanguageProperty =
            DependencyProperty.Register("CurrentLanguage", typeof(string), typeof(Login),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnCurrentLanguageChanged), null));

        public string CurrentLanguage
        {
            get { return (string)GetValue(CurrentLanguageProperty); }
            set { SetValue(CurrentLanguageProperty, value); }
        }

        private static void OnCurrentLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Login).OnCurrentLanguageChange(e);
        }

        /// <summary>
        /// The locale is written to LocalSettings straight away, so the next start uses the
        /// language last picked, even if the logon never completes.
        /// </summary>
        public void OnCurrentLanguageChange(DependencyPropertyChangedEventArgs e)
        {
            Converter.WriteToLog(() => CurrentLanguage);
            SelleRia.International.Init(SelleRia.DRABETROProductIdentifier.Unknown, CurrentLanguage);
            LocalSettings.Locale = CurrentLanguage;
            LocalSettings.WriteSettings();
        }

        /// <summary>
        /// Each change to this property either clears the database list or lists the new server's
        /// databases and saves the server. See OnCurrentServerChange.
        /// </summary>
        public static readonly DependencyProperty CurrentServerProperty =
            DependencyProperty.Register("CurrentServer", typeof(string), typeof(Login),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnCurrentServerChanged), null));

        public string CurrentServer
        {
            get { return (string)GetValue(CurrentServerProperty); }
            set { SetValue(CurrentServerProperty, value); }
        }

        private static void OnCurrentServerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Login).OnCurrentServerChange(e);
        }

        /// <summary>
        /// Holds the database name that was selected before a server change, so it can be selected
        /// again if the new server also has a database with that name.
        /// </summary>
        string _PreviousCurrentDatabase = null;
        /// <summary>
        /// An empty server drops both the database list and the remembered name. Otherwise the
        /// current database is remembered and then cleared. Clearing it fires
        /// OnCurrentDatabaseChange, which saves null as the last database.
        /// AvailableDatabases_CollectionChanged puts the name back once it appears in the new list.
        /// </summary>
        public void OnCurrentServerChange(DependencyPropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(CurrentServer))
            {
                AvailableDatabases = null;
                _PreviousCurrentDatabase = null;
            }
            else
            {
                _PreviousCurrentDatabase = CurrentDatabase;
                CurrentDatabase = null;
                GetDatabases();
                if (!string.IsNullOrEmpty(CurrentServer))
                    SaveServers();
            }
        }

        /// <summary>
        /// Filled by the language callback in the constructor and bound to the language picker.
        /// </summary>
        public static readonly DependencyProperty AvailableLanguagesProperty =
            DependencyProperty.Register("AvailableLanguages", typeof(ThreadSafeBasicCollection<string>), typeof(Login),
                new PropertyMetadata(new ThreadSafeBasicCollection<string>()));

        public ThreadSafeBasicCollection<string> AvailableLanguages
        {
            get { return (ThreadSafeBasicCollection<string>)GetValue(AvailableLanguagesProperty); }
            set { SetValue(AvailableLanguagesProperty, value); }
        }

        /// <summary>
        /// Replaced with a whole new collection by GetDatabases. It is set to null when the server
        /// is cleared.
        /// </summary>
        public static readonly DependencyProperty AvailableDatabasesProperty =
            DependencyProperty.Register("AvailableDatabases", typeof(ThreadSafeBasicCollection<string>), typeof(Login),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnAvailableDatabasesChanged), null));

        public ThreadSafeBasicCollection<string> AvailableDatabases
        {
            get { return (ThreadSafeBasicCollection<string>)GetValue(AvailableDatabasesProperty); }
            set { SetValue(AvailableDatabasesProperty, value); }
        }

        private static void OnAvailableDatabasesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Login).OnAvailableDatabasesChange(e);
        }

        public void OnAvailableDatabasesChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every change is saved as the last database used, including the null written during a
        /// server change.
        /// </summary>
        public static readonly DependencyProperty CurrentDatabaseProperty =
            DependencyProperty.Register("CurrentDatabase", typeof(string), typeof(Login),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnCurrentDatabaseChanged), null));

        public string CurrentDatabase
        {
            get { return (string)GetValue(CurrentDatabaseProperty); }
            set { SetValue(CurrentDatabaseProperty, value); }
        }

        private static void OnCurrentDatabaseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Login).OnCurrentDatabaseChange(e);
        }

        public void OnCurrentDatabaseChange(DependencyPropertyChangedEventArgs e)
        {
            SaveLastDatabaseUsed();
        }

        /// <summary>
        /// Adds the fixed database-name prefix only when it is missing, comparing without regard to
        /// case. Example: "Working" gets the prefix added in front, while a name that already
        /// starts with it, in any case, is returned unchanged. CurrentDatabase must not be null
        /// here, because StartsWith is called on it. LogOn sets it to "Working" when it is empty.
        /// </summary>
        public string GetCurrentDatabase()
        {
            if (CurrentDatabase.StartsWith("DRABETROProVal", StringComparison.InvariantCultureIgnoreCase))
                return CurrentDatabase;
            else
                return $"DRABETROProVal{CurrentDatabase}";
        }

        /// <summary>
        /// Defaults to an empty string rather than null. ReadSettings, the user combo, the Google
        /// flow and LogOn all write to it.
        /// </summary>
        public static readonly DependencyProperty CurrentUserProperty =
            DependencyProperty.Register("CurrentUser", typeof(string), typeof(Login),
                new FrameworkPropertyMetadata("",
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnCurrentUserChanged), null));

        public string CurrentUser
        {
            get { return (string)GetValue(CurrentUserProperty); }
            set { SetValue(CurrentUserProperty, value); }
        }

        /// <summary>
        /// Old and new values are lowercased, trimmed and stripped of spaces before they are
        /// compared, so changes in case or spacing alone do not count. Example: "Admin User" and
        /// "adminuser" both become "adminuser", and OnCurrentUserChange is not called.
        /// </summary>
        private static void OnCurrentUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string s1 = (e.OldValue ?? "").ToString().ToLower().Trim().Replace(" ", "");
            string s2 = (e.NewValue ?? "").ToString().ToLower().Trim().Replace(" ", "");
            if (!s1.IsEquivalentTo(s2, StringComparison.InvariantCulture))
                (d as Login).OnCurrentUserChange();
        }

        /// <summary>
        /// A real change of user always leaves change-password mode, in addition to updating the
        /// password inputs.
        /// </summary>
        public void OnCurrentUserChange()
        {
            var currentUser = string.Empty;
            if (CurrentUser != null)
            {
                currentUser = CurrentUser;
            }

            UpdateUserInputs(currentUser);
            HideChangingPassword();
        }

        /// <summary>
        /// Decides whether the password applies to the name given, falling back to CurrentUser when
        /// the name is blank. An admin account shows the request/response panel, and isDomain stays
        /// true, so the password box is disabled. The domain login name also disables the password.
        /// Any other name enables the password box and the change-password link.
        /// </summary>
        public void UpdateUserInputs(string us)
        {
            if (string.IsNullOrWhiteSpace(us)) us = CurrentUser;
            var isDomain = true;

            if (Users.IsDRABETROAdmin(us))
            {
                ShowRequestResponse(true);
            }
            else
            {
                ShowRequestResponse(false);
                isDomain = us.IsEquivalentTo(Users.DomainLogin, StringComparison.InvariantCultureIgnoreCase);
            }

            // Both admin and domain logins turn off the password box and its label. Only an
            // ordinary user types a password.
            passwordBox.IsEnabled = !isDomain;
            passwordLabel.IsEnabled = !isDomain;

            ChangePasswordLink.Visibility = (isDomain) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Typed in by the admin account. LogOn turns it into that account's password with
        /// Users.Encode, and it is set back to 0 after a successful logon.
        /// </summary>
        public static readonly DependencyProperty ResponseIDProperty =
            DependencyProperty.Register("ResponseID", typeof(int), typeof(Login), new UIPropertyMetadata(0));

        public int ResponseID
        {
            get { return (int)GetValue(ResponseIDProperty); }
            set { SetValue(ResponseIDProperty, value); }
        }

        /// <summary>
        /// Set to true by okButton_Click before the work is queued, and set back to false in
        /// okay_clicked's outer finally.
        /// </summary>
        public static readonly DependencyProperty ShowConnectingProperty =
            DependencyProperty.Register("ShowConnecting", typeof(bool), typeof(Login), new PropertyMetadata(false));

        public bool ShowConnecting
        {
            get { return (bool)GetValue(ShowConnectingProperty); }
            set { SetValue(ShowConnectingProperty, value); }
        }

        /// <summary>
        /// The challenge shown on the admin panel. ChangeRequestID replaces it.
        /// </summary>
        public static readonly DependencyProperty RequestIDProperty =
            DependencyProperty.Register("RequestID", typeof(string), typeof(Login), new UIPropertyMetadata(null));

        public string RequestID
        {
            get { return (string)GetValue(RequestIDProperty); }
            set { SetValue(RequestIDProperty, value); }
        }

        /// <summary>
        /// Called from the constructor, from LogOff, and from ShowRequestResponse when the admin
        /// panel goes from hidden to shown. A challenge therefore stays the same while the panel
        /// remains visible.
        /// </summary>
        public void ChangeRequestID()
        {
            RequestID = Users.MakeChallenge();
        }

        /// <summary>
        /// Becomes true only after every check in LogOn has passed. LogOff and LogOn's exception
        /// handlers set it back to false, and cancel_Click reads it.
        /// </summary>
        private bool loggedIn = false;

        /// <summary>
        /// Has two modes. In a normal start, values from the App win over the last-used settings.
        /// In command-line mode, only the App values are used, and the user falls back to the
        /// Windows account name. The server is set before the database because a server change
        /// clears the database.
        /// </summary>
        private void ReadSettings()
        {
            try
            {
                SaveNewSettings();

                if (Properties.Settings.Default.ServersUsed == null)
                    Properties.Settings.Default.ServersUsed = new System.Collections.Specialized.StringCollection();

                if (!App.IsLoadingViaCommandLineArguments)
                {
                    // Each assignment here runs the property's change callback. This one lists the
                    // server's databases and saves the server before the database is set on the
                    // next line.
                    CurrentServer = App.ServerName ?? Properties.Settings.Default.LastServerUsed;
                    CurrentDatabase = App.DatabaseName ?? Properties.Settings.Default.LastDatabaseUsed;
                    CurrentUser = App.UserName ?? Properties.Settings.Default.LastUserLoggedIn;
                    // Must be created before ResetAllLogins fills it and before it is bound to the
                    // user combo.
                    AllLogins = new System.Collections.ObjectModel.ObservableCollection<string>();
                    ResetAllLogins();
                    userCombo.ItemsSource = AllLogins;

                    // These repeat the App values. Setting a dependency property to the value it
                    // already holds does not fire its callback, so setting the same server again
                    // does not clear the database chosen above.
                    if (!string.IsNullOrEmpty(App.DatabaseName))
                        CurrentDatabase = App.DatabaseName;
                    if (!string.IsNullOrEmpty(App.UserName))
                        CurrentUser = App.UserName;
                    if (!string.IsNullOrEmpty(App.ServerName))
                        CurrentServer = App.ServerName;
                }
                else
                {
                    CurrentServer = App.ServerName;
                    CurrentDatabase = App.DatabaseName;
                    if (!string.IsNullOrEmpty(App.UserName))
                        CurrentUser = App.UserName;
                    else
                        CurrentUser = System.Environment.UserName;
                    // A password passed on the command line is placed in the masked box, so LogOn
                    // reads it like a typed password.
                    if (!string.IsNullOrEmpty(App.UserPassword))
                    {
                        passwordBox.Password = App.UserPassword;
                    }
                }
                if (!string.IsNullOrEmpty(App.ConnectionString))
                {
                    // A normal connection string has been provided, do not allow changing server / database
                    (serverCombo as MibeTo.DRABETROCombo).IsEnabled = false;
                    (databaseCombo as MibeTo.DRABETROCombo).IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the control keeps whatever values were set
                // before the exception.
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }

        /// <summary>
        /// A lower number means a more severe message. WARNING and DEFAULT share the value 200. A
        /// message is kept when its level is less than or equal to LoggingLevel.
        /// </summary>
        public enum LogLevels
        {
            NONE = 0,
            ERROR = 100,
            WARNING = 200,
            DEFAULT = 200,
            MESSAGE = 300,
            VERBOSE = 999
        }

        /// <summary>
        /// Overwritten in LoginWindow_Loaded from the "logginglevel" parameter. Example with 200:
        /// ERROR (100) and WARNING (200) are recorded, while MESSAGE (300) and VERBOSE (999) are
        /// dropped.
        /// </summary>
        public int LoggingLevel = 200;

        /// <summary>
        /// Appends the text to LoadingText and the converter log only when it passes the level
        /// filter. The text is returned either way, so calls like MessageBox.Show(Log(...)) still
        /// show the message when it was filtered out.
        /// </summary>
        public string Log(string text, LogLevels messageLevel)
        {
            if ((int)messageLevel <= LoggingLevel)
            {
                LoadingText += "\n" + text;
                Converter.WriteToLog(() => text);
            }

            return text;
        }

        /// <summary>
        /// Uses WARNING, which passes at the default level of 200.
        /// </summary>
        public string Log(string text)
        {
            return Log(text, LogLevels.WARNING);
        }

        /// <summary>
        /// Goes through the object overload, so the exception's ToString text is logged at ERROR.
        /// </summary>
        public string Log(Exception ex)
        {
            return Log(ex, LogLevels.ERROR);
        }

        public string Log(object obj)
        {
            return Log(obj, LogLevels.WARNING);
        }

        /// <summary>
        /// A null object is neither logged nor shown. null is returned instead.
        /// </summary>
        public string Log(object obj, LogLevels level)
        {
            if (obj == null)
                return null;
            return Log(obj.ToString(), level);
        }

        /// <summary>
        /// The same text is used for an unknown user, a wrong password, a suspended or disabled
        /// account and a failed password change, so the message does not tell these cases apart.
        /// </summary>
        private string failedLoginMessage = "We can't log you in. This can be caused by a number of cirscumstances: \r\n - your username or your password are incorrect \r\n - your account is blocked \r\n - your user is suspended. \r\n Please contact an administrator or Support if further assistance is required." ;

        /// <summary>
        /// user login failed reason..
        /// </summary>
        string loginFailedReason = null;

        /// <summary>
        /// Starts empty in ReadSettings, is filled by ResetAllLogins, and is the item source of the
        /// user combo.
        /// </summary>
        public ObservableCollection<string> AllLogins { get; internal set; }

        /// <summary>
        /// Every settings helper calls this first. It only acts when there is no default settings
        /// instance, in which case it creates one and saves it.
        /// </summary>
        private void SaveNewSettings()
        {
            try
            {
                if (Properties.Settings.Default == null)
                {
                    var ps = new Landscape.Properties.Settings();
                    ps.Save();
                }
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Records the server as the last one used and adds it to ServersUsed only if it is not
        /// there yet, so the list holds no duplicates. The list is created if it is null, then the
        /// settings are saved.
        /// </summary>
        private void SaveServers()
        {
            try
            {
                SaveNewSettings();

                // Update saved settings
                Properties.Settings.Default.LastServerUsed = CurrentServer;

                // Update Servers used list
                if (!IsServerInSettings(CurrentServer))
                {
                    if (Properties.Settings.Default.ServersUsed == null)
                        Properties.Settings.Default.ServersUsed = new System.Collections.Specialized.StringCollection();
                    Properties.Settings.Default.ServersUsed.Add(CurrentServer);
                }

                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }



        /// <summary>
        /// Runs on every change to CurrentDatabase, so a null value saved during a server change is
        /// stored as well.
        /// </summary>
        private void SaveLastDatabaseUsed()
        {
            try
            {
                SaveNewSettings();
                // Update saved settings
                Properties.Settings.Default.LastDatabaseUsed = CurrentDatabase;

                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Called only at the end of a successful LogOn, so a user name that failed never becomes
        /// the saved default.
        /// </summary>
        private void SaveLastUserLoggedIn()
        {
            try
            {
                Log("Updating settings", LogLevels.VERBOSE);
                SaveNewSettings();
                // Update saved settings
                Properties.Settings.Default.LastUserLoggedIn = CurrentUser;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Saves only when the server was actually in the list. It relies on ReadSettings having
        /// made sure ServersUsed is not null.
        /// </summary>
        private void SaveServerRemovedFromList(string server)
        {
            try
            {
                SaveNewSettings();

                if (Properties.Settings.Default.ServersUsed.Contains(server))
                {
                    Properties.Settings.Default.ServersUsed.Remove(server);
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Returns false when the list is null or when reading the settings fails, which makes
        /// SaveServers try to add the server.
        /// </summary>
        private bool IsServerInSettings(string server)
        {
            try
            {
                SaveNewSettings();

                if (Properties.Settings.Default.ServersUsed == null)
                    return false;

                return Properties.Settings.Default.ServersUsed.Contains(server);
            }
            catch (Exception ex)
            {
                Break();
                Log($"Error in {GetType()}: {ex}", LogLevels.ERROR);
                return false;
            }
        }

        /// <summary>
        /// The old list is cleared and then replaced. An empty server name is looked up as
        /// "localhost". The CollectionChanged handler is attached to the new collection so that the
        /// remembered database can be selected again when items arrive.
        /// </summary>
        private void GetDatabases()
        {
            if (AvailableDatabases != null)
                AvailableDatabases.Clear();
            AvailableDatabases = Connection.EnumerateDRABETRODatabasesOnServer(CurrentServer ?? "localhost");
            AvailableDatabases.CollectionChanged += AvailableDatabases_CollectionChanged;
        }

        /// <summary>
        /// Puts the previous database back only when a name was remembered and the current list
        /// contains it. Otherwise CurrentDatabase stays as the enumeration left it.
        /// </summary>
        private void AvailableDatabases_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // To stop current database from being reset to .FirstPlaceYouCan.
            if (!string.IsNullOrEmpty(_PreviousCurrentDatabase))
                if (AvailableDatabases.Contains(_PreviousCurrentDatabase))
                    CurrentDatabase = _PreviousCurrentDatabase;
        }

        /// <summary>
        /// Turns on the database combo's validation popup with an error text. It changes nothing
        /// else.
        /// </summary>
        internal void ShowConnectionError()
        {
            (databaseCombo as MibeTo.DRABETROCombo).ShowValidationButton = true;
            (databaseCombo as MibeTo.DRABETROCombo).ValidationAnswer = " ";
            (databaseCombo as MibeTo.DRABETROCombo).ValidationText = "DRABETRO Landscape was unable to contact the specified database.";
            (databaseCombo as MibeTo.DRABETROCombo).HasErrors = true;
            (databaseCombo as MibeTo.DRABETROCombo).IsValidationPopupVisible = true;
        }

        /// <summary>
        /// Reuses the main password box for the old password and shows the fields for the new one.
        /// From then on, OK runs the change-password branch in okay_clicked.
        /// </summary>
        private void ShowChangingPassword()
        {
            changingPassword = true;
            passwordLabel.Content = "Old Password";
            changePasswordGrid.Visibility = Visibility.Visible;
            ChangePasswordLink.Visibility = Visibility.Hidden;

            cancelButton.Visibility = Visibility.Visible;
        }

        private void ShowChangingLanguage()
        {
            languageCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses ShowChangingPassword. It is called on a change of user, on cancel, and after a
        /// successful password change.
        /// </summary>
        private void HideChangingPassword()
        {
            changingPassword = false;
            passwordLabel.Content = "Password";
            changePasswordGrid.Visibility = Visibility.Hidden;
            ChangePasswordLink.Visibility = Visibility.Visible;
            cancelButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Item source for the organisation picker. LogOn fills it with the organisations returned
        /// by Users.
        /// </summary>
        public static readonly DependencyProperty OrgListProperty =
            DependencyProperty.Register("OrgList", typeof(ObservableCollection<string>), typeof(Login), new UIPropertyMetadata(null));

        public static readonly DependencyProperty userOrgProperty =
            DependencyProperty.Register("userOrg", typeof(Organisation), typeof(Login), new UIPropertyMetadata(null));

        /// <summary>
        /// A site picked in the organisation/site grid, or the first site found. CheckSite and
        /// CheckLicense assign it to a user who has no site.
        /// </summary>
        public static readonly DependencyProperty userSiteProperty =
            DependencyProperty.Register("userSite", typeof(Site), typeof(Login), new UIPropertyMetadata(null));



        /// <summary>
        /// Makes sure only one thread at a time reads and caches the Windows SID.
        /// </summary>
        private static object sidLock = new object();
        private static string _CurrentSID;

        /// <summary>
        /// Started on the thread pool when the class is first initialised. WaitForCurrentSID awaits
        /// this one task each time rather than starting a new lookup.
        /// </summary>
        private static Task<string> sidFinder =
            GetCurrentSID();

        /// <summary>
        /// Caches the current Windows user's SID as a string. If the directory server is down, an
        /// empty string is cached and no later lookup is tried. Any other error returns null
        /// without caching, so the next read tries again.
        /// </summary>
        private static string ACurrentSID
        {
            get
            {
                lock (sidLock)
                {
                    try
                    {
                        if (_CurrentSID == null)
                        {
                            _CurrentSID = UserPrincipal.Current.Sid.ToString();
                        }
                        return _CurrentSID;
                    }
                    catch (PrincipalServerDownException)
                    {
                        Break();
                        _CurrentSID = string.Empty;
                        return _CurrentSID;
                    }
                    catch (Exception ex)
                    {
                        Break(ex);
                        return null;
                    }
                }
            }
        }

        public static Task<string> GetCurrentSID() =>
            Task.Run(() => ACurrentSID);

        /// <summary>
        /// Waits for the cached SID task or a 5000 ms delay, whichever finishes first. After the
        /// lookup has finished, this returns at once. On a timeout it returns null, and
        /// ChangePassword, Users.LogOn and uWinSecurityId then receive null.
        /// </summary>
        public static async Task<string> WaitForCurrentSID()
        {
            var timeout = 5000;
            if ((await Task.WhenAny(
                     sidFinder,
                     Task.Delay(timeout))) ==
                 sidFinder)
            {
                return await sidFinder;
            }
            else return null;
        }

        public ObservableCollection<string> OrgList
        {
            get { return (ObservableCollection<string>)GetValue(OrgListProperty); }
            set { SetValue(OrgListProperty, value); }
        }

        /// <summary>
        /// Filled together with OrgList in LogOn. orgName_TextChanged searches it by name.
        /// </summary>
        private List<Organisation> Organisations { get; set; }
        private Organisation CurrentOrganisation { get; set; }
        private Site CurrentSite { get; set; }

        public Organisation userOrg
        {
            get { return (Organisation)GetValue(userOrgProperty); }
            set
            {
               SetValue(userOrgProperty, value);
            }
        }

        public Site userSite
        {
            get { return (Site)GetValue(userSiteProperty); }
            set
            {
                SetValue(userSiteProperty, value);
            }
        }

        #region Normal|Google Login 
        /// <summary>
        /// Holds the OAuth token from the Google path. LogOn reads its email, and the token is
        /// cleared after a successful logon, on sign-out and on a switch back to normal login.
        /// </summary>
        public OAuthState State { get; }

        /// <summary>
        /// The placeholder user name runs the user-change callback, which can show the password box
        /// again. HidePasswordBox is therefore called after that assignment. HandleRedirect runs on
        /// its own thread, and OK stays disabled until State_PropertyChanged sees a signed-in
        /// state.
        /// </summary>
        private void GoogleUser_Click(object sender, RoutedEventArgs e)
        {
            //Start the google login and provide the link to it..
            okButton.IsEnabled = false;
            CurrentUser = "Logging on...";
            HidePasswordBox(true);
            Wb.Visibility = Visibility.Visible;
            Thread thread = new Thread(new ThreadStart(HandleRedirect));
            thread.Start();
        }

        /// <summary>
        /// Enables OK again, collapses Wb, drops any token and brings the password inputs back.
        /// </summary>
        private void NormalUser_Click(object sender, RoutedEventArgs e)
        {
            okButton.IsEnabled = true;
            Wb.Visibility = Visibility.Collapsed;
            //Dispose of the token and logout..
            State.Token = null;
            HidePasswordBox(false);
        }

        /// <summary>
        /// Navigates Wb to the Google logout page, clears the token, then resets the inputs the
        /// same way as NormalUser_Click.
        /// </summary>
        private void SignOut_Click(object sender, RoutedEventArgs e)
        {
            Wb.Navigate("https://accounts.google.com/Logout");
            State.Token = null;
            NormalUser_Click(null, null);
        }

        /// <summary>
        /// Each call attaches State_PropertyChanged again before starting the flow. If the callback
        /// reports an error, or its state value does not match the request's, the method returns
        /// and the token stays null.
        /// </summary>
        private async void HandleRedirect()
        {
            // Clear any existing session.
            this.State.Token = null;
            this.State.PropertyChanged += this.State_PropertyChanged;

            // Basic OpenID defined scope + request for an email address.
            var scopes = new[] { "email" };

            // Opens a random port on your machine to listen for OAuth responses when it redirects to 127.0.0.1
            var request = OAuthRequest.BuildLoopbackRequest(scopes);
            // The listener is started on the redirect URI before navigation begins, so the
            // redirect cannot arrive before anything is listening.
            var listener = new HttpListener();
            listener.Prefixes.Add(request.RedirectUri);
            listener.Start();

            // Navigate the embedded browser to the auth url. Not the use of BeginInvoke to avoid blocking here.
            await Dispatcher.BeginInvoke(new Action(() => {
                Wb.Navigate(request.AuthorizationRequestUri);
            }));

            // Wait asynchronously for the redirect back to the listener. This is critical to avoid locking up the message loop.
            var context = await listener.GetContextAsync();

            // Send an HTML response to the browser to close the window.
            var html = $"<html><body></body></html>";
            // The page sent back is empty. After the write finishes, the stream is closed and the
            // listener stopped. The query string was already received with the context, so it can
            // still be read afterwards.
            var buffer = Encoding.UTF8.GetBytes(html);

            context.Response.ContentLength64 = buffer.Length;
            var stream = context.Response.OutputStream;
            var responseTask = stream.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
            {
                stream.Close();
                listener.Stop();
            });

            // Check for errors.
            var error = context.Request.QueryString.Get("error");
            if (error != null)
                return;

            // Check for the state token.
            var state = context.Request.QueryString.Get("state");
            // A response whose state value does not match this request's is dropped, which ties
            // the code to the request started here.
            if (state != request.State)
                return;

            // Gets the authorisation code and exchanges it for an access token.
            var code = context.Request.QueryString.Get("code");
            // Setting the token changes State, and State_PropertyChanged reacts to that change.
            this.State.Token = request.ExchangeCodeForAccessToken(code);
        }

        /// <summary>
        /// Runs for any property change on State, but acts only once IsSigned is true. Invoke moves
        /// the control updates onto the UI thread, because this can be raised from HandleRedirect's
        /// thread.
        /// </summary>
        private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (State.IsSigned)
            {
                // The OAuth workflow has completed but now we will resume back to the main UI thread to carry out some UI specific changes.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // The email becomes the user name. LogOn later passes the same email and skips
                    // the password-strength check for it.
                    CurrentUser = State.Token.Email;
                    Wb.Visibility = Visibility.Collapsed;
                    okButton.IsEnabled = true;
                }));
            }
        }
        #endregion

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            int logLevel = App.GetParameter("logginglevel", (int)Login.LogLevels.DEFAULT); // Set this to 100 only for debug normally* all ordinary users will be 200 standard.. DEFAULT = 200,
            LoggingLevel = logLevel;
            var ver = Landscape.ProVal.Plugin.AssemblyVersion;

            if (System.Windows.Application.Current.MainWindow != null) System.Windows.Application.Current.MainWindow.Title = $"{"DRABETRO ProVal LS"} {ver.Major}.{ver.Minor}.{ver.Build}";
            GetDatabases();
        }

        /// <summary>
        /// Updates the password inputs as the user types, before the combo's value is committed.
        /// </summary>
        private void TextBoxControl_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (userCombo.TextBoxControl != null)
                UpdateUserInputs(userCombo.TextBoxControl.Text);
        }

        /// <summary>
        /// Makes sure the TextChanged handler is attached only once, on the first key press after
        /// the combo's text box exists.
        /// </summary>
        bool initialised = false;

        private void userCombo_KeyPressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //changing login should reset the user / password requirements.
            if (!initialised && userCombo.TextBoxControl != null)
            {
                userCombo.TextBoxControl.TextChanged += TextBoxControl_TextChanged;
                UpdateUserInputs(userCombo.TextBoxControl.Text);
                initialised = true;
            }
        }

        /// <summary>
        /// Copies the password between the masked box and the plain-text box so that the visible
        /// box always holds the current value. LogOn reads passwordBox, so it switches back to the
        /// masked box first when the plain one is shown.
        /// </summary>
        private void showPwd_Click(object sender, RoutedEventArgs e)
        {
            if (showPwd.IsChecked == true)
            {
                showPwd.Content = SelleRia.International.LocalisedWithComment("Hide", "Login:Redact the password");
                passwordBox2.Text = passwordBox.Password;
                passwordBox2.Visibility = Visibility.Visible;
                passwordBox.Visibility = Visibility.Hidden;
            }
            else
            {
                showPwd.Content = SelleRia.International.LocalisedWithComment("Show", "Login:Reveal the password");
                passwordBox.Password = passwordBox2.Text;
                passwordBox.Visibility = Visibility.Visible;
                passwordBox2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Unchecking showPwd here does not copy text back from the plain box.
        /// </summary>
        private void HidePasswordBox(bool hide = true)
        {
            showPwd.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            showPwd.IsChecked = false;
            passwordLabel.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            passwordBox.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            passwordBox2.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            ChangePasswordLink.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// A "..." placeholder is inserted at index 0 and earlier entries are removed. The current
        /// user, the App user name, the domain login and the last logged-in user are each added
        /// only if missing. The placeholder is then removed.
        /// </summary>
        private void ResetAllLogins()
        {
            AllLogins.Insert(0, "...");
            for (int i = 1; i < AllLogins.Count; ++i)
            {
                AllLogins.RemoveAt(i);
            }

            if (!string.IsNullOrEmpty(CurrentUser) && !AllLogins.Contains(CurrentUser))
                AllLogins.Add(CurrentUser);
            if (!string.IsNullOrEmpty(App.UserName) && !AllLogins.Contains(App.UserName))
                AllLogins.Add(App.UserName);
            if (!AllLogins.Contains(Users.DomainLogin))
                AllLogins.Add(Users.DomainLogin);
            if (!AllLogins.Contains(Properties.Settings.Default.LastUserLoggedIn))
                AllLogins.Add(Properties.Settings.Default.LastUserLoggedIn);

            AllLogins.RemoveAt(0);
        }

        /// <summary>
        /// Runs on a thread-pool thread from okButton_Click. It waits 250 ms, then runs the real
        /// handler on the UI thread, because that handler reads and writes controls.
        /// </summary>
        private void okay_clicked(object state)
        {
            System.Threading.Thread.Sleep(250);
            this.Dispatcher.Invoke(new Action(() => okay_clicked()));
        }
        /// <summary>
        /// Clears the log and the previous failure reason, then either changes the password or logs
        /// on. The outer finally sets ShowConnecting back to false on every path, including the
        /// early returns.
        /// </summary>
        private async void okay_clicked()
        {
            try
            {
                LoadingText = null;
                Converter.ClearLogs();
                Log($"{this}.{"okButton"} clicked");
                loginFailedReason = null;
                if (changingPassword)
                {
                    // Checks run in order: the two new entries must match, then the password must
                    // pass the strength rules, before any database access.
                    if (!newPasswordBox.Password.Equals(retypePasswordBox.Password))
                    {
                        MessageBox.Show(Log("New passwords do not match", LogLevels.ERROR));
                        return;
                    }

                    if (!PasswordStrength.isPasswordStrongEnough(newPasswordBox.Password))
                    {
                        MessageBox.Show(Log("New password is not strong enough. \r\n Rules: \r\n - Minimum length is 10 chars \r\n - Minimum one digit \r\n - Minimum one lowercase letter \r\n - Minimum one uppercase letter \r\n - Minimum one special character", LogLevels.ERROR));
                        return;
                    }

                    // The old password is taken from passwordBox, which is labelled "Old Password"
                    // in this mode. All three password boxes are emptied whether or not the change
                    // succeeds.
                    using (Users u = new Users(CurrentServer, GetCurrentDatabase()))
                    {
                        if (u.ChangePassword(CurrentUser, passwordBox.Password, newPasswordBox.Password, await WaitForCurrentSID()))
                        {
                            u.Save();
                            HideChangingPassword();
                            MessageBox.Show(Log("Password has been changed", LogLevels.MESSAGE));
                        }
                        else
                        {
                            MessageBox.Show(Log(failedLoginMessage, LogLevels.ERROR));
                        }

                        passwordBox.Password = null;
                        newPasswordBox.Password = null;
                        retypePasswordBox.Password = null;
                    }
                }
                else
                {
                    try
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        // An empty user name is treated as the domain login, which uses no
                        // password.
                        if (string.IsNullOrWhiteSpace(CurrentUser)) CurrentUser = Users.DomainLogin;
                        LogOn();
                    }
                    catch (Exception ex)
                    {
                        Break();
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        MessageBox.Show(Log(ex.Message, LogLevels.ERROR));
                    }
                    finally
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;
                    }
                }
            }
            finally
            {
                ShowConnecting = false;
            }
        }
        /// <summary>
        /// Turns on the connecting indicator before the work is queued, so it can be seen during
        /// okay_clicked's delay.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConnecting = true;
            System.Threading.ThreadPool.QueueUserWorkItem(okay_clicked);
        }

        /// <summary>
        /// Closes any existing default data context first. Empty server and database get the
        /// defaults "localhost" and "Working", admin names are normalised to one account name, and
        /// "." becomes "localhost". The user must exist, log on, be active, have a site, and hold a
        /// licence. A weak password ends in change-password mode.
        /// </summary>
        public async void LogOn()
        {
            try
            {
                LoadingText = null;
                Converter.ClearLogs();
                Log("LogOn()", LogLevels.VERBOSE);
                if (LandscapeDBDataContext.Default != null)
                {
                    Log("Closing existing connections", LogLevels.VERBOSE);
                    LandscapeDBDataContext.Default.CloseConnection();
                    LandscapeDBDataContext.Default = null;
                }
                if (string.IsNullOrEmpty(CurrentServer)) CurrentServer = "localhost";
                if (string.IsNullOrEmpty(CurrentDatabase)) CurrentDatabase = "Working";
                if (Users.IsDRABETROAdmin(CurrentUser)) CurrentUser = "DRABETROAdmin";
                string server = CurrentServer.Trim();
                if (String.Equals(server, ".", StringComparison.InvariantCultureIgnoreCase)) server = "localhost";

                using (Users u = new Users(server, GetCurrentDatabase()))
                {
                    // Organisations and their names are loaded before the user check, so the
                    // organisation/site pickers are filled if CheckSite has to ask for a site.
                    Organisations = new System.Collections.Generic.List<Organisation>();
                    OrgList = new ObservableCollection<string>();
                    foreach (var org in u.AllOrganisationsWithSites)
                    {
                        Organisations.Add(org.data);
                        OrgList.Add(org.data.oName);
                    }
                    orgName.ItemsSource = OrgList;
                    bool mustCheckPassword = true;
                    if (u.Exists(CurrentUser))
                    {
                        // If the plain-text box is showing, unchecking and calling the click
                        // handler copies its text back into passwordBox before it is read.
                        if (showPwd.IsChecked == true)
                        {
                            showPwd.IsChecked = false;
                            showPwd_Click(null, null);
                        }
                        // The admin account's password is derived from the typed ResponseID. Every
                        // other user sends the typed password.
                        string pwd = (Users.IsDRABETROAdmin(CurrentUser)) ? Users.Encode(ResponseID) : passwordBox.Password;
                        if (!mustCheckPassword) pwd = "";

                        // The box is emptied before the logon call, but pwd keeps the value for
                        // the strength check further down.
                        passwordBox.Clear();

                        User usr = u.LogOn(CurrentUser, pwd, await WaitForCurrentSID(), State.Token?.Email);
                        // The proxy is taken from the first site of Connection.CurrentUser when
                        // that site has a proxy address. This happens before usr is checked for
                        // null.
                        if (Connection.CurrentUser != null)
                        {
                            var site = Connection.CurrentUser.UserSites.FirstOrDefault();
                            if (site != null && !String.IsNullOrWhiteSpace(site.Site.sProxyServerAddress))
                            {
                                App.SetProxyPath(site.Site.sProxyServerAddress);
                            }
                        }

                        if (usr == null)
                        {
                            MessageBox.Show(Log(failedLoginMessage, LogLevels.WARNING));
                        }
                        else
                        {
                            ResponseID = 0;
                            // skip these checks for drabetro ADmin
                            if (!Users.IsDRABETROAdmin(usr))
                            {
                                if (usr.ActiveStatus == User.Status.Suspended)
                                {
                                    Log(failedLoginMessage, LogLevels.WARNING);
                                    MessageBox.Show(failedLoginMessage);
                                    return;
                                }
                                if (usr.ActiveStatus == User.Status.Disabled)
                                {
                                    MessageBox.Show(Log(failedLoginMessage, LogLevels.WARNING));
                                    return;
                                }
                                if (CheckSite(usr, u) != null)
                                {
                                    MessageBox.Show(Log(loginFailedReason, LogLevels.ERROR));
                                    return;
                                }
                                else if (!Connection.Context.UserRoles.Any(uu => uu.urUserID == usr.uID))
                                {
                                    MessageBox.Show(Log("You may not be able to open any appraisals until an admin sets you a role.", LogLevels.WARNING));
                                }

                                // Leaves the loop only when CheckLicense returns null or an empty
                                // string. After the licence dialog closes, the method returns
                                // whether or not it was cancelled, so the user has to press OK
                                // again. If the dialog throws, the error is logged and the loop
                                // checks the licence again.
                                while (true)
                                {
                                    // Check for license
                                    string msg = CheckLicense(usr, u);
                                    if (string.IsNullOrEmpty(msg))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        Log("License is invalid: " + msg, Login.LogLevels.VERBOSE);
                                        // The wait cursor is removed while the modal dialog is
                                        // open and put back afterwards.
                                        var oldCursor = Mouse.OverrideCursor;
                                        Mouse.OverrideCursor = null;
                                        try
                                        {
                                            wLicenseKey w = new wLicenseKey();
                                            w.User = usr;
                                            w.Message = msg;
                                            w.ShowDialog();
                                            if (w.IsCancelled)
                                            {
                                                MessageBox.Show(Log(msg, LogLevels.WARNING), "ProVal LS - License Validation", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            }
                                            return;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log(ex);
                                            Break();
                                        }
                                        finally
                                        {
                                            Mouse.OverrideCursor = oldCursor;
                                        }
                                    }
                                }
                            }

                            ConnectionString = u.ConnectionString;
                            if (!string.IsNullOrEmpty(App.ConnectionString))
                                ConnectionString = App.ConnectionString + $";MultipleActiveResultSets=true;uid={Connection.CurrentConnectionString.UserName};pwd={Connection.CurrentConnectionString.Password}";

                            // The strength check is skipped for the admin account, the domain
                            // login and the Google email. For anyone else with a weak password,
                            // change-password mode is shown and the method returns before loggedIn
                            // is set.
                            if (!usr.IsDRABETROAdmin && !CurrentUser.IsEquivalentTo(Users.DomainLogin, StringComparison.InvariantCultureIgnoreCase) && !CurrentUser.IsEquivalentTo(State.Token?.Email, StringComparison.InvariantCultureIgnoreCase) && !PasswordStrength.isPasswordStrongEnough(pwd))
                            {
                                MessageBox.Show(Log("Your password is not strong enough. Please change it.", LogLevels.WARNING), "ProVal LS - Password", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                ShowChangingPassword();
                                return;
                            }

                            // From here on, the steps run only after every check has passed: mark
                            // the user logged in, record the machine and SID, save the changes,
                            // attach the token, raise LoginChanged, save the user name and clear
                            // the token.
                            loggedIn = true;

                            // Fix WinSecurityID and MachineName which may not match if user is using their account elsewhere
                            usr.uMachineName = Environment.MachineName;
                            // A SID lookup that timed out stores null here.
                            usr.uWinSecurityId = await WaitForCurrentSID();

                            LandscapeDBDataContext.Default.SubmitChanges();

                            usr.Token = State.Token;
                            u.Save();

                            LoginChanged((bool)true, usr, u.CurrentLicense);
                            SaveLastUserLoggedIn();

                            State.Token = null;  // dispose valid token..
                        }
                    }
                    else
                    {
                        MessageBox.Show(Log(failedLoginMessage, LogLevels.ERROR));
                        userCombo.Text = "";
                        passwordBox.Clear();
                        userCombo.SetFocus();
                    }
                }
            }
            catch (InvalidOperationException ioe)
            {
                Break();
                var s = $"{ioe.Message.ToString()}\n\n\nProVal LS was unable to connect to {databaseCombo.Value.ToString()} on {serverCombo.Value.ToString()}";
                MessageBox.Show(Log(s, LogLevels.ERROR));

                loggedIn = false;
            }
            catch (Exception ex)
            {
                Break();
                string str = Log($"Unable to login to database", LogLevels.ERROR);
                Connection.LogException(null, str, ex.ToString());
                MessageBox.Show(str);
                loggedIn = false;
            }
        }

        /// <summary>
        /// Two logon names, compared in lowercase, skip the site check. A user with no sites gets
        /// userSite, or else the context's first site, which is assigned and saved. If there is no
        /// site at all, the organisation/site grid is shown and the reason is returned, which stops
        /// LogOn.
        /// </summary>
        private string CheckSite(User u, Users lu)
        {
            if (!string.IsNullOrEmpty(u.uLogOnName) && (u.uLogOnName.ToLower() == "sdsadmin" || u.uLogOnName.ToLower() == "drabetro admin"))
                return null; // DRABETRO ADMIN user has no site link
            if (u.UserSites.Count() == 0)
            {
                if (userSite == null)
                {
                    userSite = Connection.Context.Sites.FirstOrDefault();
                }

                if (userSite != null)
                {
                    lu.SetUserSite(u, userSite);
                    lu.Save();
                }
                else
                {
                    // Need to set organisation and site
                    // Ask user
                    orgSiteGrid.Visibility = Visibility.Visible;
                    foreach (var ste in Connection.Context.Sites)
                    {
                        siteName.Text = ste.sName;
                        orgName.Text = ste.Organisation.oName;
                    }

                    loginFailedReason = "Please choose an organisation and site";
                    return loginFailedReason;
                }
            }
            else
            {
                // A user who already has sites gets the picker grid hidden and OK enabled.
                orgSiteGrid.Visibility = Visibility.Collapsed;
                okButton.IsEnabled = true;
            }
            return null;
        }

        /// <summary>
        /// Repeats the site assignment from CheckSite without saving. It then walks each of the
        /// user's sites and each licensed product with a non-empty key. A read, product or
        /// organisation mismatch records a reason and moves on, so the last reason recorded is the
        /// one returned. Returns null once a licence is held or taken.
        /// </summary>
        private string CheckLicense(User u, Users lu)
        {
            if (!string.IsNullOrEmpty(u.uLogOnName) && (u.uLogOnName.ToLower() == "sdsadmin" || u.uLogOnName.ToLower() == "drabetro admin"))
                return null; // DRABETRO ADMIN user has no site link
            if (u.UserSites.Count() == 0)
            {
                if (userSite == null)
                {
                    userSite = Connection.Context.Sites.FirstOrDefault();
                }

                if (userSite != null)
                {
                    lu.SetUserSite(u, userSite);
                }
                else
                {
                    // Need to set organisation and site
                    // Ask user
                    orgSiteGrid.Visibility = Visibility.Visible;

                    loginFailedReason = "Please choose an organisation and site";
                    return loginFailedReason;
                }
            }
            else
            {
                orgSiteGrid.Visibility = Visibility.Collapsed;
                okButton.IsEnabled = true;
            }

            // Check License
            foreach (UserSite s in u.UserSites)
            {
                foreach (LicensedProduct pp in s.Site.Organisation.LicensedProducts)
                {
                    // Products with an empty licence string are skipped without recording a
                    // reason.
                    if (pp.lpLicense.Length > 0)
                    {
                        Landscape.Business.Data.DRABETROCustomerLicence lic = LicenseHelper.GetLicence(pp);

                        if (lic == null)
                        {
                            loginFailedReason = $"The license key for {pp.Organisation.oName} could not be read\n{LicenseHelper.LastException}";
                        }
                        else if (!lic.Core.Product.ToLower().Contains("proval"))
                        {
                            loginFailedReason = $"This license is for {lic.Core.Product} not ProVal LS. Please contact DRABETRO.";
                        }
                        else if (!lic.Core.Organisation.Equals(s.Site.Organisation.oName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            loginFailedReason = $"The organisation name ({pp.Organisation.oName}) does not match the license key provided by DRABETRO ({lic.Core.Organisation})";
                        }
                        else
                        {
                            // Set before the expiry check, so a matching but expired licence is
                            // still stored on the Users object.
                            lu.CurrentLicense = lic;

                            if (lic.Core.ExpiryDate < DateTime.Now)
                            {
                                loginFailedReason = $"This license expired on {lic.Core.ExpiryDate}. Please contact DRABETRO to continue using {lic.Core.Product}.";
                            }
                            else
                            {
                                // A licence that expires within the next seven days still logs on,
                                // with a warning. Example: if it expires in three days, the
                                // message is shown and the checks continue.
                                if (lic.Core.ExpiryDate < DateTime.Now.AddDays(7))
                                    MessageBox.Show(Log($"Your licence will expire on {lic.Core.ExpiryDate}.", LogLevels.MESSAGE));

                                // Check Licenses remaining
                                int fullUserLicensesLeft = lic.Core.FullUsers - lic.FullUserLicenses.Count;
                                int readOnlyUserLicensesLeft = lic.Core.ReadOnlyUsers - lic.ReadOnlyUserLicenses.Count;
                                // A user already recorded on the licence is let in without a
                                // prompt and gets a title that names the user, organisation and
                                // database.
                                if (lic.FullUserLicenses.Contains(u.uID))
                                {
                                    // if existing full license user
                                    System.Version ver = Landscape.ProVal.Plugin.AssemblyVersion;

                                    if (System.Windows.Application.Current.MainWindow != null) System.Windows.Application.Current.MainWindow.Title = $"{"DRABETRO ProVal LS"} {ver.Major}.{ver.Minor}.{ver.Build} - {u.uName} ({pp.Organisation.oName}) - [{CurrentDatabase}]";
                                    Connection.OrganisationName = pp.Organisation.oName;
                                    u.HasFullLicense = true;
                                    return null;
                                }
                                else if (lic.ReadOnlyUserLicenses.Contains(u.uID))
                                {
                                    //if existing read only user      
                                    System.Version ver = Landscape.ProVal.Plugin.AssemblyVersion;
                                    System.Windows.Application.Current.MainWindow.Title = $"{"DRABETRO ProVal LS (Read Only)"} {ver.Major}.{ver.Minor}.{ver.Build} - {u.uName} ({pp.Organisation.oName}) - [{CurrentDatabase}]";
                                    Connection.OrganisationName = pp.Organisation.oName;
                                    u.HasFullLicense = false;
                                    u.IsReadOnlyUser = true;
                                    return null;
                                }
                                else if (fullUserLicensesLeft > 0)
                                {
                                    MessageBoxResult result2 = MessageBox.Show(Log($"There are {fullUserLicensesLeft} Full Licenses remaining and {readOnlyUserLicensesLeft} Read-only Licenses remaining for {pp.Organisation.oName}."
                                        + "\n Would you like to take a full license?", LogLevels.MESSAGE), SelleRia.International.LocalisedWithComment("New Full License", "Default name for a license"), MessageBoxButton.YesNo);
                                    if (result2 == MessageBoxResult.Yes)
                                    {
                                        // Taking a seat records the user ID, writes the licence
                                        // back to the product and creates the product-user link
                                        // before returning.
                                        lic.FullUserLicenses.Add(u.uID);

                                        LicenseHelper.SetLicence(pp, lic);

                                        Landscape.Data.ProductUser.Create(u, pp.Product, LandscapeDBDataContext.Default);

                                        // Can't translate as Landscape isn't launched yet
                                        System.Windows.Application.Current.MainWindow.Title = $"{"DRABETRO ProVal LS"} - {u.uName} ({pp.Organisation.oName}) - [{CurrentDatabase}]";
                                        Connection.OrganisationName = pp.Organisation.oName;
                                        return null;
                                    }
                                }

                                if (readOnlyUserLicensesLeft > 0)
                                {
                                    MessageBoxResult result2 = MessageBox.Show(Log($"There are {readOnlyUserLicensesLeft} Read-only Licenses remaining for {pp.Organisation.oName}."
                                        + "\n Would you like to take a read only license?", LogLevels.MESSAGE), SelleRia.International.LocalisedWithComment("New Read Only License", "Default name for a new read-only license"), MessageBoxButton.YesNo);

                                    if (result2 == MessageBoxResult.Yes)
                                    {
                                        lic.ReadOnlyUserLicenses.Add(u.uID);

                                        LicenseHelper.SetLicence(pp, lic);

                                        Landscape.Data.ProductUser.Create(u, pp.Product, LandscapeDBDataContext.Default);

                                        // Can't translate as Landscape isn't launched yet
                                        System.Windows.Application.Current.MainWindow.Title = $"{"DRABETRO ProVal LS"} - {u.uName} ({pp.Organisation.oName}) - [{CurrentDatabase}]";
                                        Connection.OrganisationName = pp.Organisation.oName;
                                        u.IsReadOnlyUser = true;
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Used only when nothing set a reason, for example when every seat offer was declined
            // or no product had a licence string.
            if (string.IsNullOrEmpty(loginFailedReason)) loginFailedReason = "There are no more licenses remaining - please contact your administrator.";
            return loginFailedReason;
        }

        /// <summary>
        /// The challenge is regenerated only when the admin panel goes from collapsed to visible.
        /// The password inputs are hidden while the panel is shown or while a token is present.
        /// </summary>
        private void ShowRequestResponse(bool show)
        {
            if (show && DRABETROUserPanel.Visibility == Visibility.Collapsed) ChangeRequestID();
            DRABETROUserPanel.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
            HidePasswordBox(show || (State != null && State.Token != null));
        }

        /// <summary>
        /// Gets a fresh challenge ready for the next admin logon and raises LoginChanged with false
        /// and no licence.
        /// </summary>
        public void LogOff()
        {
            loggedIn = false;
            ChangeRequestID();
            LoginChanged(false, Connection.CurrentUser, null);
        }

        /// <summary>
        /// In change-password mode, cancel only leaves that mode. Otherwise a logged-in user goes
        /// back through LoginChanged with no licence, and anyone else closes the main window.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Log($"{this}.{"cancel"} clicked", LogLevels.MESSAGE);
            if (changingPassword)
                HideChangingPassword();
            else
            {
                if (loggedIn)
                    LoginChanged(true, Connection.CurrentUser, null);
                else
                    System.Windows.Application.Current.MainWindow.Close();
            }
        }

        private void Hyperlink_Click(object sender, MouseButtonEventArgs e)
        {
            Log($"{this}.{"Hyperlink"} clicked", LogLevels.MESSAGE);
            ShowChangingPassword();
        }

        private void ChangeLanguagelink_Click(object sender, MouseButtonEventArgs e)
        {
            Log($"{this}.{"Change Language"} clicked", LogLevels.MESSAGE);
            ShowChangingLanguage();
        }

        /// <summary>
        /// A server deleted from the combo is also removed from the saved ServersUsed list.
        /// </summary>
        private void serverCombo_DRABETROComboOptionDeleted(object sender, OptionDeletedEventArgs e)
        {
            SaveServerRemovedFromList(e.Option);
        }

        /// <summary>
        /// Forces the password inputs to update even when the property callback treated the new
        /// value as unchanged.
        /// </summary>
        private void userCombo_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            OnCurrentUserChange();
        }

        private void userCombo_Focused(object sender, EventArgs e)
        {
            // Returns early when a user name was passed in, so the selection is left as it is.
            if (!string.IsNullOrEmpty(App.UserName)) return;//dont change selection when redirected from 2MV

            if (string.IsNullOrEmpty(CurrentServer) || string.IsNullOrEmpty(CurrentDatabase))
            {
            }
        }

        /// <summary>
        /// Matches the organisation by exact name and offers its sites in the site picker. If no
        /// organisation matches, the site list is left unchanged.
        /// </summary>
        private void orgName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (orgName.Value == null) return;
            var org = orgName.Value.ToString();
            if (!string.IsNullOrEmpty(org) && Organisations != null)
            {
                CurrentOrganisation = Organisations.Where(o => o.oName == org).GetFirst();
                if (CurrentOrganisation == null) return;

                ObservableCollection<string> siteList = new ObservableCollection<string>();
                foreach (var site in CurrentOrganisation.Sites)
                    siteList.Add(site.sName);
                siteName.ItemsSource = siteList;
            }
        }

        /// <summary>
        /// OK is enabled on any edit. The matched site, or null, becomes userSite, which the next
        /// CheckSite and CheckLicense assign to a user who has no site.
        /// </summary>
        private void siteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            okButton.IsEnabled = true;
            if (siteName.Value == null) return;
            var site = siteName.Value.ToString();
            if (!string.IsNullOrEmpty(site) && CurrentOrganisation != null)
                CurrentSite = CurrentOrganisation.Sites.Where(s => s.sName == site).GetFirst();
            else
                CurrentSite = null;
            userSite = CurrentSite;
        }

        /// <summary>
        /// Moves focus into the masked box and selects its contents, so typing replaces the old
        /// password.
        /// </summary>
        private void pw_GotFocus(object sender, EventArgs e)
        {
            passwordBox.Focus();
            passwordBox.SelectAll();
        }
        #endregion

    }
}
