/*
 * Collects a text log for a desktop application in one shared static buffer and writes it to
 * machine-level isolated storage. The static constructor subscribes to unhandled AppDomain
 * exceptions, to WinForms thread exceptions and to application exit, so crashes are logged and the
 * log is saved without callers doing anything. LogError formats an exception chain in a per-thread
 * builder and appends it to the shared log under a lock, and the first entry creates the log with
 * a header describing the process. Suspended stops new text, though LogError still records the
 * exception and the error flag.
 */
using System;
using System.Data.SqlClient;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Forms;
using SelleRia;
using System.Text;
using System.Threading;


namespace DRABETRO.UI.Controls {
    /// <summary>
    /// All state is static, so every caller in the process writes to the same log.
    /// </summary>
    public static class fcTracing {

        /// <summary>
        /// Each thread formats its own exception text here before it is copied into the shared log.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;
        private static StringBuilder threadSafeStringBuilder {
            get {
                if (_threadSafeStringBuilder == null) { _threadSafeStringBuilder = new StringBuilder(); }
                return _threadSafeStringBuilder;
            }
        }

        static fcTracing() {
            _threadSafeStringBuilder = null;
            // These handlers are attached when the type is first used, so anything logged earlier
            // in the process is not covered.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        }

        #region Interface
        /// <summary>
        /// Set and get the underlying exception that lead to crashing.
        /// </summary>
        public static Exception LastException { get; set; }

        /// <summary>
        /// Log text to say what has just happened
        /// </summary>
        /// <param name="format">String with format {0}, {1} etc to say where variables go</param>
        /// <param name="parameters">Variables to fit into format string</param>
        public static void LogInformation(string format, params object[] parameters) {
            if (Suspended) { return; }
            // The first entry creates the log and its header; the format arguments follow
            // string.Format rules, so unmatched braces throw.
            if (errors == null) { InitLog(); }
            errors.Append("\r\n------------------------------------------\r\n");
            errors.AppendFormat(format, parameters);
        }

        /// <summary>
        /// Set to false to prevent new handled errors causing warnings
        /// </summary>
        public static bool HasErrors {
            get { return hasErrors; }
            // Assigning any value clears the flag; only LogError sets it again.
            set { hasErrors = false; }
        }

        /// <summary>
        /// Read from here to incorperate into any error reports even if we are suspended
        /// </summary>
        public static string LogText {
            get {
                if(errors != null) {
                    return errors.ToString();
                }
                return null;
            }
            set {
                // Replaces the whole log, header included; null leaves it empty.
                if (errors == null) { errors = new StringBuilder(); }
                errors.Length = 0;
                if(value != null) {
                    errors.Append(value);
                }
            }
        }

        public static void LogError(Exception ex) {
            // Recorded before the Suspended check, so callers can still see that an error happened
            // while logging is off.
            hasErrors = true;
            LastException = ex;
            if (Suspended) { return; }
            StringBuilder builder = threadSafeStringBuilder;
            builder.Clear();
            LogError(builder, ex, string.Empty);
            // Only the final append is locked; the formatting above uses the thread's own builder.
            lock (mutex) {
                if (errors == null) { InitLog(); }
                errors.Append(builder.ToString());
            }
        }

        /// <summary>
        /// Save log errors in isolated storage as a last defence
        /// </summary>
        public static void SaveErrorLog() {
            // An empty or never-created log produces no file.
            if (errors == null || errors.Length == 0) { return; }
            try {
                IsolatedStorageFile isolated = IsolatedStorageFile.GetMachineStoreForAssembly();
                // A new GUID-named file for each save, so earlier logs are never overwritten.
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(string.Format("{0}.log", Guid.NewGuid()), FileMode.Create, isolated))) {
                    writer.Write(errors.ToString());
                    writer.Close();
                    // Cleared after writing, so the next save contains only newer text.
                    errors.Length = 0;
                }
            } catch (Exception x) {
                // The failure is added to the log, which is then shown in a message box so its
                // text is not lost.
                LogError(x);
                string wzMessage = International.LocalisedWithComment("Can't create log file {0}\r\n{1}", "Message shown when a log cannot be created. Log name is inserted at {0}, error message at {1}");
                LandscapeHelper.International.MessageBox.Show(errors.ToString(), wzMessage);
            }
        }

        /// <summary>
        /// Suspend logging errors to save time
        /// </summary>
        public static bool Suspended { get; set; }

        /// <summary>
        /// Position in the log, so a test can examine what it is driving and examine if there were any errors
        /// </summary>
        public static int LogPosition {
            get {
                if (errors != null) { return errors.Length; }
                return -1;
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// The process is closing, so a failure while saving is swallowed.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e) {
            try {
                SaveErrorLog();
            } catch (Exception) {
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
            LogError(e.Exception);
        }


        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // Memory exhaustion gets a message to the user before the usual logging.
            if (e.ExceptionObject is OutOfMemoryException) {
                LandscapeHelper.International.MessageBox.Show(International.LocalisedWithComment("Proval LS is running out of memory. Please re-start ProVal LS. If this problem continues please contact DRABETRO.", "Message shown when ProVal runs out of memory."));
            }
            // Exception objects of other types are skipped; a null object logs only the time and
            // memory line.
            if (e.ExceptionObject == null || e.ExceptionObject is Exception) { LogError(e.ExceptionObject as Exception); }
            // Saves only when the runtime is about to end the process; otherwise the log stays in
            // memory.
            if (e.IsTerminating) {
                try {
                    SaveErrorLog();
                } catch (Exception) {
                }
            }
        }
        #endregion

        #region Log stuff

        /// <summary>
        /// Writes a separator, time, date and working set, e.g. 104857600 bytes shows as 100.0MB,
        /// then the message, any SQL details and the stack lines.
        /// </summary>
        private static void LogError(StringBuilder errors, Exception ex, string indent) {
            errors.AppendFormat("\r\n------------------------------------------\r\n{0}At {1:HH:mm:ss} on {1:d MMM} an error occured when {2:0.0}MB RAM was in use.",
                indent, DateTime.Now,
                Environment.WorkingSet / 1024.0 / 1024.0);
            // With no exception only the header line is written.
            if (ex == null) { return; }
            errors.AppendFormat("\r\n{0}  {1}", indent, ex.Message);

            if (ex is SqlException) {
                LogSqlError(errors, ex as SqlException, indent);
            }
            // An exception that was never thrown has no stack trace, so only its message appears.
            if (ex.StackTrace != null) {
                foreach (string line in ex.StackTrace.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                    errors.AppendFormat("\r\n{0}    {1}", indent, line);
                }
            }
            if (ex.InnerException != null) {
                // Inner exceptions are written recursively, four more spaces of indent per level.
                LogError(errors, ex.InnerException, indent + "    ");
            }
        }

        private static char[] newLine = { '\r', '\n' };
        /// <summary>
        /// Adds the SQL error number, line and procedure, then each line of Source numbered 001,
        /// 002 and so on.
        /// </summary>
        private static void LogSqlError(StringBuilder errors, SqlException se, string indent) {
            errors.AppendFormat("\r\n{0}  Error number {1} in line {2} of {3}", indent, se.Number, se.LineNumber, se.Procedure);
            int i = 0;
            if (se.Source != null && se.Source.Length > 0) {
                foreach (string line in se.Source.Split(newLine, StringSplitOptions.RemoveEmptyEntries)) {
                    errors.AppendFormat("\r\n{0}  {1:000}    {2}", indent, ++i, line);
                }
            }
        }

        private static object mutex = new object();
        /// <summary>
        /// Shared log text; null until the first entry or LogText assignment.
        /// </summary>
        private static StringBuilder errors = null;
        /// <summary>
        /// Captured when the type is first used, and shown in the header as the start time.
        /// </summary>
        private static DateTime appStarted = DateTime.Now;
        private static bool hasErrors = false;
        private static Guid runningInstance = Guid.NewGuid();

        /// <summary>
        /// Header line with product, version, start time, user, machine, OS, bitness (IntPtr.Size 8
        /// gives 64), cores, memory, command line and folder.
        /// </summary>
        private static void InitLog() {
            errors = new StringBuilder();
            errors.AppendFormat("{0} version {1} started {2:d MMM yyyy} at {2:HH:mm:ss} by {3}\r\n{4} is running {5} OS on {6}-bit CPU with {7} core(s) using {8:0.0}MB RAM\r\nStarted with parameters {9} in folder {10}.\r\n",
                Application.ProductName,
                Application.ProductVersion,
                appStarted,
                Environment.UserName,
                Environment.MachineName,
                Environment.OSVersion,
                IntPtr.Size * 8,
                Environment.ProcessorCount,
                Environment.WorkingSet / 1024.0 / 1024.0,
                Environment.CommandLine,
                Environment.CurrentDirectory
            );
        }
        #endregion

        #region Debugging Aids
        [System.Diagnostics.DebuggerStepThrough]
        public static void Assert(bool conditionMustBeTrue, string message, string detailMessage) {
            // A failed assertion is logged as an error, setting HasErrors, but execution
            // continues.
            if (conditionMustBeTrue) { return; }
            // Created, not thrown, so the log gets no stack trace for it.
            LogError(new Exception("Assert failed: " + message + "\r\n" + detailMessage));
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static void Assert(bool conditionMustBeTrue, string message) {
            if (conditionMustBeTrue) { return; }
            LogError(new Exception("Assert failed: " + message));
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static void Assert(bool conditionMustBeTrue) {
            if (conditionMustBeTrue) { return; }
            LogError(new Exception("Assert failed"));
        }

        #endregion

    }
}
