/*
 * Prepares and tears down the WPF application: the constructor clears and recreates a temporary
 * report folder inside isolated storage, copies the logo into it, records the paths of the
 * HTML-to-PDF tools, checks the .NET version and hands the dispatcher to the calculation code.
 * OnStartup picks the UI culture before the Startup event is raised. Application_Startup turns the
 * command-line arguments into a case-insensitive dictionary, then runs a special mode, fills the
 * static login and connection properties, or remembers a single double-clicked file for import
 * after login. It also sets the proxy file path that SetProxyPath and GetProxy share, and
 * Application_Exit stops the web server and the browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Landscape.Plugin;
using LandscapeHelper;
using LandscapeHelper.UI;
using Microsoft.Win32;
using MibeTo;
using SelleRia;
using ProValLS.BusinessRules;
using ProValPlugin;
using MessageBox = LandscapeHelper.International.MessageBox;
using Exception = System.Exception;
using DRABETRO.BL.Core;
using LandscapeHelper.Localization;
using System.Windows.Markup;
using Style = System.Windows.Style;
using Landscape.Properties;
using ProValPlugin.WebServer;
using Landscape.Data;
using System.Net;
using System.Threading;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region Class Level Members
        /// <summary>
        /// Holds the application dispatcher captured in the constructor; it is only assigned when
        /// the .NET version check passes.
        /// </summary>
        private System.Windows.Threading.Dispatcher _CurrentDispatcher { get; set;  }           
        /// <summary>
        /// Full path of the proxy.set file in the isolated store root; it stays null until
        /// Application_Startup sets it, so before then SetProxyPath writes nothing and GetProxy
        /// returns the default proxy.
        /// </summary>
        private static string _ProxyPath;            
        #endregion  
        #region Static Properties
        /// <summary>
        /// Set when the program is started with a single existing .sdsreport file; the user is then
        /// told to log in so the report can be imported.
        /// </summary>
        public static string _DRABETROReportToImport { get; set; }
        /// <summary>
        /// Set when the program is started with a single existing .sdsappraisal file, in the same
        /// way as the report path above.
        /// </summary>
        public static string _DRABETROAppraisalToImport { get; set; }
        #endregion
        #region Static methods

        /// <summary>
        /// Overwrites the proxy file with the given address. Calling it with no argument writes an
        /// empty file, which GetProxy then treats as no custom proxy and falls back to the system
        /// default.
        /// </summary>
        public static void SetProxyPath(string proxy = "")
        {
            if (!String.IsNullOrWhiteSpace(_ProxyPath))
            {
                using (StreamWriter sw = new StreamWriter(_ProxyPath))
                {
                    sw.Write(proxy);
                }
            }
        }

        /// <summary>
        /// Reads the whole proxy file if it exists. A non-blank content such as an address becomes
        /// a new WebProxy; a missing, empty or whitespace-only file yields
        /// WebRequest.DefaultWebProxy.
        /// </summary>
        public static IWebProxy GetProxy()
        {
            string proxy = null;
            if (!String.IsNullOrWhiteSpace(_ProxyPath) && File.Exists(_ProxyPath))
            {
                using (StreamReader sr = new StreamReader(_ProxyPath))
                {
                    proxy = sr.ReadToEnd();
                }
            }
            if (!String.IsNullOrWhiteSpace(proxy))
                return new WebProxy(proxy);
            else
                return WebRequest.DefaultWebProxy;
        }
        #endregion
        
        public App()
        {       
           
            // Paired with DRABETRO.Browser.ShutDown in Application_Exit.
            DRABETRO.Browser.Init();                                                        
            
            // Folder storing reports temporary so that they can be merged and displayed together...
            IsolatedStorageFile isoStorageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            // The public IsolatedStorageFile API gives no physical path, so the store's root
            // folder is read from its non-public m_RootDir field by reflection.
            string isoStorageRootDir = isoStorageFile.GetType().GetField("m_RootDir", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(isoStorageFile) as String;

            AppGlobal.Browsers.TempReportPath = System.IO.Path.Combine(isoStorageRootDir, "Temp"); // Subfolder in the isolated storage for this program....
            // Removed recursively on every start so reports left over from an earlier run are not
            // merged with new ones.
            if (Directory.Exists(AppGlobal.Browsers.TempReportPath)) Directory.Delete(AppGlobal.Browsers.TempReportPath, true); // Delete any existing Temp reports...
            Directory.CreateDirectory(AppGlobal.Browsers.TempReportPath);     
            // Copy the logo image to the temporary report folder...
            var LogoPath = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports"), "Logo.png");
            // File.Copy is called without overwrite, which works here only because the folder was
            // just recreated empty.
            if (File.Exists(LogoPath)) File.Copy(LogoPath, Path.Combine(AppGlobal.Browsers.TempReportPath, new FileInfo(LogoPath).Name));

            // Only the paths of the converter tools are recorded here; whether the executables
            // exist is not checked.
            AppGlobal.Browsers.Html2PdfConverter = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Html2PdfConverter"), "wkhtmltopdf.exe");
            AppGlobal.Browsers.Html2PdfConverterFixer = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Html2PdfConverter"), "qpdf.exe");
            
            LandscapeHelper.Helper.InitialiseCurrencySymbols(); // Initialises all of the currency symbols at startup, i.e. no surprises...
												
            // A non-empty result is the error text to show; null or empty means the installed .NET
            // version is acceptable.
            string rightNet = EnvironmentHelper.HasTheRightVersionOfNet();
            if (!string.IsNullOrEmpty(rightNet))
            {
                MessageBox.Show(rightNet, "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Error);
                // When the version is wrong, the dispatcher, job pool and thread naming setup
                // below is skipped entirely.
                this.Shutdown();
            }
            else
            {                
                // The job pool is enabled and CalculatorBase receives the application dispatcher
                // with UI notifications switched on.
                JobPool.Disable = false;
                CalculatorBase.Dispatcher = this.Dispatcher;
                CalculatorBase.DisableUINotifications = false;

                _CurrentDispatcher = this.Dispatcher;

                // A thread's Name can be assigned only once in .NET, so it is named and registered
                // with ThreadsInfo only while it is still unnamed.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = "Main Thread";
                    LandscapeHelper.ThreadsInfo.Add(Thread.CurrentThread);
                }
            }
        } 
        /// <summary>
        /// Assumes the TextBox is the PART_Editor inside a TreeNode template; the edit is forwarded
        /// to the owning node as a tree-node change.
        /// </summary>
        private void PART_Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var node = (sender as TextBox).TemplatedParent as TreeNode;            
            node.FireTreeNodeChanged(e);
        }

        /// <summary>
        /// Same templated TextBox as above; loss of focus is forwarded to the owning TreeNode.
        /// </summary>
        private void PART_Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            var node = (sender as TextBox).TemplatedParent as TreeNode;
            node.FireEditorLostFocus(e);
        }


        /// <summary>
        /// Mirrors the templated checkbox into its DRABETROCombo text: checked gives the localised
        /// "Yes", unchecked the localised "No", and the indeterminate (null) state an empty string.
        /// </summary>
        private void PART_checkBox_Checked(object sender, RoutedEventArgs e)
        {
            var chkbox = sender as CheckBox;
            var combo = chkbox.TemplatedParent as DRABETROCombo;
            var yes = SelleRia.International.LocalisedWithComment("Yes", "General 'Yes'");
            var no = SelleRia.International.LocalisedWithComment("No", "General 'No'");
            combo.Text = chkbox.IsChecked.HasValue ? (chkbox.IsChecked.Value ? yes :no) : "" ;            
        }
        
        /// <summary>
        /// The culture is set before base.OnStartup because that call raises the Startup event, so
        /// handlers of that event already see the chosen language.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {            
            var cult = Landscape.Properties.Settings.Default.Language;
            // An empty or blank saved language defaults to en-GB.
            if (String.IsNullOrWhiteSpace(cult)) cult = "en-GB";
            try
            {
                // GetCultureInfo throws for an unknown culture name; the catch then switches to
                // en-GB and saves that back to the settings so the bad value is not used again on
                // the next start.
                LandscapeHelper.Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(cult);    
            }catch (Exception)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
                Landscape.Properties.Settings.Default.Language = "en-GB";
                Landscape.Properties.Settings.Default.Save();
            }
            base.OnStartup(e);
        }

        #region Command Line Support
        #region Public Properties
        /// <summary>
        /// Becomes true only when UserName, ServerName and DatabaseName are all non-empty after the
        /// command line is processed.
        /// </summary>
        public static bool IsLoadingViaCommandLineArguments { get; set; }
        public static string UserName { get; set; }
        public static string UserPassword { get; set; }
        public static string ServerName { get; set; }
        public static string DatabaseName { get; set; }
        /// <summary>
        /// Holds the connection string from the command line with the user name and password
        /// removed; once set, the server, database and packetsize arguments are ignored.
        /// </summary>
        public static string ConnectionString { get; set; }
        /// <summary>
        /// Stays 0 unless packetsize is given without a connection string; a value TryConvert
        /// cannot handle is replaced by 8192.
        /// </summary>
        public static int PacketSize { get; set; }
        public static string OrganisationName { get; set; }
        /// <summary>
        /// Null means the command line did not mention it; it is the inverse of the disablelogging
        /// value.
        /// </summary>
        public static bool? EnableLogging { get; set; }
        public static bool? ShowInflationQuestions { get; set; }
        #endregion
        #region Protected Properties
        /// <summary>
        /// Filled by Application_Startup from GetParams, so lookups ignore case; it is null until
        /// then.
        /// </summary>
        public static Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Returns defaultValue when the name is absent; otherwise the stored string is converted
        /// with TryConvert, which is also given defaultValue.
        /// </summary>
        public static T GetParameter<T>(string name, T defaultValue)
        {
            T answer = defaultValue;
            if (Parameters.ContainsKey(name)) answer = Parameters[name].TryConvert(defaultValue);
            return answer;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Creates, shows and returns a non-modal progress window for the given command-line
        /// actions.
        /// </summary>
        private CommandLineParametersActionsWindow ShowCommandLineWindow(CommandLineActions actions)
        {
            CommandLineParametersActionsWindow window = new CommandLineParametersActionsWindow();
            window.Actions = actions;
            window.Show();
            return window;
        }

        /// <summary>
        /// Updates the window's action counter.
        /// </summary>
        private void IncrementCommandLineWindow(CommandLineParametersActionsWindow window, int counter)
        {
            window.ActionCounter = counter;
        }

        /// <summary>
        /// Updates the message shown in the window.
        /// </summary>
        private void MessageCommandLineWindow(CommandLineParametersActionsWindow window, string message)
        {
            window.Message = message;
        }

        /// <summary>
        /// Each argument is split at its first '=' only; the name loses every '/' and is trimmed
        /// and lowercased, while the dictionary itself compares keys ignoring case.
        /// </summary>
        private Dictionary<string, string> GetParams(string[] args)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            string LastArg = null;
            foreach (string arg in args)
            {
                // Splitting at the first '=' only keeps any later '=' inside the value.
                var parts = arg.Split(new[] { '=' }, 2);
                var argument = parts[0].Replace("/", "").Trim().ToLower();

                // parts always has at least one element, so this branch depends only on the name.
                // The value is everything after "connectionstring=" in the original argument with
                // surrounding quotes removed, e.g. /connectionString="Server=a;Database=b" gives
                // Server=a;Database=b.
                if (parts.Length > 0 && argument.Contains("connectionstring"))
                {
                    string connectionstring = arg.Substring(arg.ToLower().IndexOf("connectionstring=")+"connectionstring=".Length).Trim(new char[] { '"', '\'' });
                    dict.Add("connectionstring", connectionstring);
                }
                else if (parts.Length == 1 && argument.Contains("singlecore"))
                    dict.Add("singlecore", ""); // Swap to single core processing...
                else if (parts.Length == 1 && argument.Contains("runtests"))
                    dict.Add("runtests", "");// For testing, not a real command line argument so not in help...
                else if (parts.Length == 1 && argument.Contains("createdatabaseandquit"))
                    dict.Add("createdatabaseandquit", "");// Create the database and quit
                else if (parts.Length == 2)
                {
                    // Dictionary.Add throws ArgumentException when the same name appears twice;
                    // Application_Startup's catch then shows the initialisation error box.
                    dict.Add(argument, parts[1].Trim());
                    // Remembered so later words without '=' are appended to this value.
                    LastArg = argument;
                }
                else
                {
                    // A bare "?" becomes the help key. "/?" reaches the branch below instead, as
                    // the name "?" with an empty value, so both spellings produce the "?" key.
                    // Other words without '=' become flags with an empty value until a name=value
                    // argument has been seen; after that they are appended with a space to it,
                    // e.g. /server=My Server gives server = "My Server". Bare flags therefore need
                    // to come before any name=value argument.
                    if (parts[0] == "?")
                        dict.Add("?", "?");
                    else if(string.IsNullOrEmpty(LastArg))                    
                        dict[argument] = "";                    
                    else                    
                        dict[LastArg] = $"{dict[LastArg]} {parts[0]}"; // E.g. server name with a space in it					
                }
            }
            return dict;
        }                                                     
        #endregion
        #region Private Members
        /// <summary>
        /// These delegate types match the signatures of ShowCommandLineWindow,
        /// IncrementCommandLineWindow and MessageCommandLineWindow.
        /// </summary>
        private delegate CommandLineParametersActionsWindow ShowCommandLineWindowDelegate(CommandLineActions actions);
        private delegate void IncrementCommandLineWindowDelegate(CommandLineParametersActionsWindow window , int counter);
        private delegate void MessageCommandLineWindowDelegate(CommandLineParametersActionsWindow window, string message);
        #endregion
        #endregion

        /// <summary>
        /// Exceptions raised anywhere in this handler, including those from GetParams, end up in
        /// the catch at the bottom, which shows them in a message box and returns normally.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Parameters = GetParams(e.Args);

                // A locale stored in LocalSettings takes precedence over the IETF tag of the
                // current culture.
                var locale = LocalSettings.Locale ?? System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
                // The case-insensitive comparer lets showLocale match the lowercased key stored by
                // GetParams.
                if(Parameters.ContainsKey("showLocale"))
                    MessageBox.Show(locale);
                IsolatedStorageFile isoStorageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
                string isoStorageRootDir = isoStorageFile.GetType().GetField("m_RootDir", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(isoStorageFile) as String;

                // The proxy file lives in the same isolated-store root as the temporary reports;
                // SetProxyPath and GetProxy depend on this assignment.
                _ProxyPath = Path.Combine(isoStorageRootDir, "proxy.set");

                // Initialises localisation before any of the LocalisedWithComment calls below.
                SelleRia.International.Init(SelleRia.DRABETROProductIdentifier.ProValLS, locale, null, null);                                       
				
                // A single existing file path without '=' would still give GetParams one key, the
                // lowercased path, so that case is excluded here and handled as a file to import
                // further down.
                if (Parameters.Count > 0 && !(e.Args.Length == 1 && System.IO.File.Exists(e.Args[0]))) // a double-clicked file is no option
                {
                    // Creates the database and always shuts down, even when creation fails,
                    // because the finally block runs and errors are swallowed; the return skips
                    // all other argument handling.
                    if (Parameters.ContainsKey("createdatabaseandquit"))
                    {
                        try
                        {
                            try
                            {
                                string database = ""; string server = ""; string username = ""; string userpassword = "";

                                // GetParams keeps leading dashes, so --database=x is stored under
                                // the key "--database".
                                if (Parameters.ContainsKey("--database")) database = Parameters["--database"];
                                if (Parameters.ContainsKey("--server")) server = Parameters["--server"];
                                if (Parameters.ContainsKey("--username")) username = Parameters["--username"];
                                if (Parameters.ContainsKey("--userpassword")) userpassword = Parameters["--userpassword"];

                                Landscape.PerformanceChecker.PerformanceChecker.CreateDatabase(database, server, username, userpassword);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        finally
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                        return;
                    }
                    else if (Parameters.ContainsKey("runtests"))
                    {
                        // int.TryParse writes 0 to its out value on failure, so a non-numeric
                        // --port gives port 0 and a non-numeric --duration gives 0 minutes.
                        int port = 11000;
                        string database = "";  string server = ""; string username = ""; string userpassword = "";

                        int duration = 0; // In minutes how long to run the PerformanceChecker for...

                        if (Parameters.ContainsKey("--port")) int.TryParse(Parameters["--port"], out port);
                        if (Parameters.ContainsKey("--database")) database = Parameters["--database"];
                        if (Parameters.ContainsKey("--server")) server = Parameters["--server"];
                        if (Parameters.ContainsKey("--username")) username = Parameters["--username"];
                        if (Parameters.ContainsKey("--userpassword")) userpassword = Parameters["--userpassword"];

                        if (Parameters.ContainsKey("--duration")) int.TryParse(Parameters["--duration"], out duration);

                        // The test connection is built from the separate arguments with
                        // MultipleActiveResultSets enabled and initialised once before the loop.
                        fcSqlConnectionString s = new fcSqlConnectionString() { Database = database, Server = server, UserName = username, Password = userpassword, MultipleActiveResultSets = true };
                        Landscape.Data.Connection.Initialise(s.ConnectionString);
                        DateTime dtStart = DateTime.Now;
                        DateTime dtEnd = DateTime.Now;
                        TimeSpan duration2 = dtEnd - dtStart;

                        try
                        {
                            // Elapsed time starts at zero, so at least one test always runs. A new
                            // test starts while elapsed minutes are at most duration, e.g. with
                            // duration 2 the last test may begin at 1.9 minutes and finish later.
                            while (duration2.TotalMinutes <= duration)
                            {
                                try
                                {
                                    Landscape.PerformanceChecker.PerformanceChecker.PerformTest(database, server, username, userpassword);
                                }
                                catch (Exception exception)
                                {
                                    // A failing test is logged and the loop carries on with the
                                    // next one.
                                    Converter.WriteToLog(() => exception.ToString());
                                }

                                dtEnd = DateTime.Now;
                                duration2 = dtEnd - dtStart;

                                // A message is sent on the port after every iteration and again in
                                // both catch blocks below.
                                LandscapeHelper.PerformanceCheckerConnection.SendMessage(port);
                            }
                        }
                        catch (ThreadAbortException tae)
                        {
                            Console.WriteLine("ProVal LS has received {0}.  Exiting Safely.", tae);
                            LandscapeHelper.PerformanceCheckerConnection.SendMessage(port);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("ProVal LS has received {0}.  Exiting Safely.", exc);
                            LandscapeHelper.PerformanceCheckerConnection.SendMessage(port);
                        }

                    }

                    // Unlike createdatabaseandquit, the runtests branch does not return, so after
                    // the test loop ends the remaining arguments are still processed.
                    if (Parameters.ContainsKey("sspi"))
                    {
                        Landscape.Data.Connection.UseSSPI = true;
                    }
                    
                    if (Parameters.ContainsKey("user"))
                    {
                        string user = Parameters["user"];
                        if (user.Equals("%USERNAME%", StringComparison.InvariantCultureIgnoreCase))
                            UserName = string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                        else
                            UserName = user;
                    }
                    if (Parameters.ContainsKey("password")) UserPassword = Parameters["password"];
                    // The given connection string has its user name and password cleared before it
                    // is stored, and its address and database also fill ServerName and
                    // DatabaseName.
                    if (Parameters.ContainsKey("connectionString"))
                    {
                        fcSqlConnectionString scs = new fcSqlConnectionString(Parameters["connectionString"]);
                        scs.UserName = null; 
                        scs.Password = null;
                        ConnectionString = scs.ConnectionString;
                        ServerName = scs.Address; DatabaseName = scs.Database;
                    }
                    if (Parameters.ContainsKey("server") && string.IsNullOrEmpty(ConnectionString)) ServerName = Parameters["server"];
                    if (Parameters.ContainsKey("database") && string.IsNullOrEmpty(ConnectionString)) DatabaseName = Parameters["database"];
                    if (Parameters.ContainsKey("packetsize") && string.IsNullOrEmpty(ConnectionString)) PacketSize = Parameters["packetsize"].TryConvert<int>(8192);
                    // Logging is enabled exactly when the disablelogging value converts to false,
                    // e.g. /disablelogging=true gives EnableLogging false.
                    if (Parameters.ContainsKey("disablelogging")) EnableLogging = !(Parameters["disablelogging"].TryConvert<bool>(false));
                    if (Parameters.ContainsKey("showinflationquestions")) ShowInflationQuestions = Parameters["showinflationquestions"].TryConvert<bool>(false);// Default to no questions being shown
                    // A value TryConvert cannot handle becomes Int32.MaxValue.
                    if (Parameters.ContainsKey("maxthreads")) JobPool.MaxThreads = Parameters["maxthreads"].TryConvert<int>(System.Int32.MaxValue);
                    // IE is the only browser value acted on; any other value leaves the browser
                    // type unchanged.
                    if (Parameters.ContainsKey("browser"))
                        if (String.Equals(Parameters["browser"], "IE", StringComparison.InvariantCultureIgnoreCase))                       
                            AppGlobal.Browsers.BrowserType = AppGlobal.BrowserTypes.IE;
                    if (Parameters.ContainsKey("testing")) UnitTestDetector.IsInUnitTest = true;
                    if (Parameters.ContainsKey("garbagecollectioninterval"))
                    {
                        // The interval is assigned only when parsing succeeds, so an unparsable
                        // value leaves the helper's current interval in place.
                        double interval = 5.0;
                        if (double.TryParse(Parameters["garbagecollectioninterval"], out interval)) LandscapeHelper.Helper.garbageCollectionInterval = interval;
                    }
                    // Appraisal maps to cBusinessAppraisal and Report to IReport; any other name
                    // exports nothing. Both are generated with the root name "Appraisal" and
                    // written to the file picked in the save dialog.
                    if (Parameters.ContainsKey("exportdtd"))
                    {
                        string name = Parameters["exportdtd"];
                        Type type = null;
                        if (String.Equals(name, "Appraisal", StringComparison.InvariantCultureIgnoreCase)) type = typeof(ProValLS.BusinessRules.cBusinessAppraisal);
                        else if (String.Equals(name, "Report", StringComparison.InvariantCultureIgnoreCase)) type = typeof(Interfaces.IReport);
                        if (type != null)
                        {
                            SaveFileDialog dlg = new SaveFileDialog() { Filter = "XML Schema files (*.xsd)|*.xsd", DefaultExt = "xsd" };
                            bool? result = dlg.ShowDialog();
                            if (result == true)
                            {
                                var dtd = DTD.GenerateDTD(type, "Appraisal");
                                using (StreamWriter outputFile = new StreamWriter(dlg.FileName))
                                {
                                    outputFile.Write(dtd);
                                }
                            }
                        }
                    }
                    if(Parameters.ContainsKey("singlecore"))
                    {
                        JobPool.SingleCore = true;
                    }
                    // The help window is modal, so processing waits here until it is closed.
                    if (Parameters.ContainsKey("?"))
                    {
                        wCommandLineArgumentsHelp window = new wCommandLineArgumentsHelp();
                        window.ShowDialog();
                    }
                    // Command-line login needs all three of user, server and database; a password
                    // alone does not count.
                    if ((!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(ServerName)) && !string.IsNullOrEmpty(DatabaseName))
                        IsLoadingViaCommandLineArguments = true;
                }
                else if (e.Args.Length == 1)
                {
                    // Reached only with exactly one argument that is an existing file; its
                    // extension is compared ignoring case, and files with other extensions are
                    // ignored.
                    string file = e.Args[0];
                    if (System.IO.File.Exists(file))
                    {
                        var ext = new FileInfo(file).Extension;
                        if (String.Equals(ext, ".sdsappraisal", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _DRABETROAppraisalToImport = file;
                            var message = SelleRia.International.LocalisedWithComment("Please login to import the selected appraisal", "Message shown when an appraisal is double clicked outside of the program.");
                            MessageBox.Show(message, "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else if (String.Equals(ext, ".sdsreport", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _DRABETROReportToImport = file;
                            var message = SelleRia.International.LocalisedWithComment("Please login to import the selected report", "Message shown when a report is double clicked outside of the program.");
                            MessageBox.Show(message, "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }          
            catch (Exception exc)
            {
                // Shows the full exception text and lets startup continue.
                System.Windows.MessageBox.Show("An unexpected error occurred during initialisation." + exc.ToString());
            }
        }
         
        /// <summary>
        /// Disposes a running web server and clears the static reference, then shuts down the
        /// browser started in the constructor; any exception is written out with
        /// HelperFuncs.Writeline instead of being thrown.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                if (LSWebServer.currentWebServer != null) // Shut down the web server if it is running...
                {
                    LSWebServer.currentWebServer.Dispose();
                    LSWebServer.currentWebServer = null;
                    
                }
                DRABETRO.Browser.ShutDown();
            }
            catch(Exception exc)
            {
                HelperFuncs.Writeline(exc);
            }

        }
    }
}
