using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Landscape.Data
{
	/// <summary>
	/// The kinds of entry in the action log (ActionLogs.alType).
	/// </summary>
	public enum ActionType
	{
		ERROR,
		Delete,
		Deleted,
		atDelete,
		AccessControl,
		DeleteAllImmediately,
		Import,
		ImportFile,
		NotifyAppraisalDeleted,
		ParentRefreshed,
		Updated,
	}

	/// <summary>
	/// The connection of the program to its database: the connection string it was started with, the
	/// data context of the session, the logged-on user, the system folders and the globals.
	/// </summary>
	public static partial class Connection
	{
		private const string UnfiledFolderName = "Unfiled";
		private const string DefaultsFolderName = "Defaults";
		/// <summary>The program name of the program's connections, which the logged-on users window (wListLogOnUsers) looks for.</summary>
		private const string ApplicationName = "RalriNex";

		/// <summary>
		/// The data context of the session (LandscapeDBDataContext.Default).
		/// </summary>
		public static LandscapeDBDataContext Context
		{
			get { return LandscapeDBDataContext.Default; }
		}

		public static bool IsInitialised
		{
			get { return Context != null; }
		}

		/// <summary>
		/// The connection string the session was initialised with.
		/// </summary>
		public static fcSqlConnectionString CurrentConnectionString { get; private set; }

		/// <summary>
		/// Log on with Windows authentication instead of an SQL Server login.
		/// </summary>
		public static bool UseSSPI { get; set; }

		public static User CurrentUser { get; set; }

		/// <summary>
		/// Set when the server has been found unavailable.
		/// </summary>
		public static bool ConnectionIsDown { get; set; }

		public static string OrganisationName { get; set; }

		public static string DatabaseName
		{
			get { return CurrentConnectionString?.Database; }
		}

		/// <summary>
		/// Opens the session's data context on the given connection string.
		/// </summary>
		public static void Initialise(string connectionString)
		{
			// The program name stamped on every session connection.
			var connection = new fcSqlConnectionString(connectionString) { ApplicationName = ApplicationName };
			// Under Windows authentication the SQL login is cleared so the string carries no user
			// name or password.
			if (UseSSPI || string.IsNullOrEmpty(connection.UserName))
			{
				connection.TrustedConnection = true;
				connection.UserName = null;
				connection.Password = null;
			}
			CurrentConnectionString = connection;
			// The cached globals belong to the previous database, so they are dropped before the
			// new context opens.
			lock (_Globals)
				_Globals.Clear();
			LandscapeDBDataContext.Default = new LandscapeDBDataContext(connection.ConnectionString, true);
			ConnectionIsDown = false;
		}

		/// <summary>
		/// The connection string for a database on a server, with the given login (or Windows authentication when UseSSPI is set or no login is given).
		/// </summary>
		public static string GetConnectionString(string server, string database, string user, string password)
		{
			var connection = new fcSqlConnectionString { Server = server, Database = database, MultipleActiveResultSets = true, ApplicationName = ApplicationName };
			if (UseSSPI || string.IsNullOrEmpty(user))
				connection.TrustedConnection = true;
			else
			{
				connection.UserName = user;
				connection.Password = password;
			}
			return connection.ConnectionString;
		}

		/// <summary>
		/// A context of its own on a new, open connection (for work that commits or rolls back on its own).
		/// </summary>
		public static LandscapeDBDataContext CloneContext()
		{
			// Needs Initialise first, because CurrentConnectionString is null until then.
			return new LandscapeDBDataContext(CurrentConnectionString.ConnectionString, true);
		}

		/// <summary>
		/// Submits the changes of a context; returns whether it had any. When <paramref name="wait"/> is false the
		/// changes are written in the background and a failure is logged.
		/// </summary>
		public static bool SubmitChanges(LandscapeDBDataContext context, bool wait = true)
		{
			// With nothing to write it returns false without taking the lock or calling the
			// server.
			var changes = context.GetChangeSet();
			if (changes.Inserts.Count + changes.Updates.Count + changes.Deletes.Count == 0)
				return false;
			if (wait)
			{
				// The lock serialises submits of the same context that go through this method, in
				// the foreground or in the background.
				lock (context)
					context.SubmitChanges();
			}
			else
				Task.Run(() =>
				{
					try
					{
						lock (context)
							context.SubmitChanges();
					}
					catch (Exception e)
					{
						Converter.WriteToLog(e);
					}
				});
			return true;
		}

		/// <summary>
		/// Runs SQL on a connection of its own. When <paramref name="wait"/> is false it runs in the background and a failure is logged.
		/// </summary>
		public static void ExecuteNonQuery(string sql, bool wait = true)
		{
			Action run = () =>
			{
				using (var connection = new SqlConnection(CurrentConnectionString.ConnectionString))
				using (var command = new SqlCommand(sql, connection))
				{
					connection.Open();
					command.ExecuteNonQuery();
				}
			};
			// When waiting, exceptions reach the caller. In the background they are only logged.
			if (wait)
				run();
			else
				Task.Run(() =>
				{
					try
					{
						run();
					}
					catch (Exception e)
					{
						Converter.WriteToLog(e);
					}
				});
		}

		/// <summary>
		/// The adapter opens and closes the connection itself.
		/// </summary>
		public static DataTable GetDataTable(string sql)
		{
			var table = new DataTable();
			using (var connection = new SqlConnection(CurrentConnectionString.ConnectionString))
			using (var adapter = new SqlDataAdapter(sql, connection))
				adapter.Fill(table);
			return table;
		}

		/// <summary>
		/// Whether the server of the session answers now.
		/// </summary>
		public static bool IsServerAvailable
		{
			// Opens a new connection on every read and updates ConnectionIsDown to match the
			// result.
			get
			{
				try
				{
					using (var connection = new SqlConnection(CurrentConnectionString.ConnectionString))
						connection.Open();
					ConnectionIsDown = false;
					return true;
				}
				catch (Exception e)
				{
					Converter.WriteToLog(e);
					ConnectionIsDown = true;
					return false;
				}
			}
		}

		#region Action log

		/// <summary>
		/// Writes an entry to the action log; returns its ID, or Guid.Empty (written to the local log instead) when the database can't be reached.
		/// </summary>
		public static Guid Log(Guid? projectID, ActionType type, string source, string message)
		{
			LandscapeDBDataContext context = null;
			try
			{
				// A context of its own, so the entry commits apart from the session's pending
				// changes. It is closed in finally.
				context = CloneContext();
				// False keeps the entry from subscribing to the default context.
				var entry = new ActionLog(false)
				{
					alID = Guid.NewGuid(),
					alProjectID = projectID,
					alUserID = CurrentUser?.uID,
					alTimeStamp = DateTime.Now,
					alType = (int)type,
					alSource = source ?? "",
					alMessage = message ?? "",
					alMachine = Environment.MachineName,
				};
				context.InsertOnSubmit(entry);
				context.SubmitChanges();
				return entry.alID;
			}
			catch (Exception e)
			{
				Converter.WriteToLog(e);
				return Guid.Empty;
			}
			finally
			{
				context?.CloseConnection();
			}
		}

		public static Guid LogException(Guid? projectID, string source, string message)
		{
			return Log(projectID, ActionType.ERROR, source, message);
		}

		#endregion

		#region System folders

		/// <summary>
		/// Only top-level system folders are matched by name.
		/// </summary>
		private static Project SystemFolder(string name)
		{
			return Context.Projects.SingleEntity(p => p.pIsSystemFolder && p.pParentID == null && p.pName == name);
		}

		/// <summary>
		/// The folder of the appraisals that were not filed in a project.
		/// </summary>
		public static Project DefaultUnfiledAppraisalsFolder
		{
			get { return SystemFolder(UnfiledFolderName); }
		}

		/// <summary>
		/// The folder that takes appraisals when no other folder is chosen.
		/// </summary>
		public static Project DefaultProject
		{
			get { return DefaultUnfiledAppraisalsFolder; }
		}

		/// <summary>
		/// The folder of the default appraisals.
		/// </summary>
		public static Project DefaultsProject
		{
			get { return SystemFolder(DefaultsFolderName); }
		}

		/// <summary>
		/// The trash folder.
		/// </summary>
		public static Project DeletedAppraisalsFolder
		{
			// Falls back to a folder named "Trash" when none has the trash project's name.
			get { return SystemFolder(Project._Trash_Project_Name_) ?? SystemFolder("Trash"); }
		}

		public static Region DefaultRegion
		{
			get { return Region.Default; }
		}

		/// <summary>
		/// The appraisal type that new appraisals take: the first visible one that is not a consolidation.
		/// </summary>
		public static AppraisalType DefaultAppraisalType
		{
			get
			{
				return Context.AppraisalTypes
					.Where(t => t.atIsVisible && !t.atIsConsolidation)
					.OrderBy(t => t.atOrder)
					.FirstOrDefault();
			}
		}

		/// <summary>
		/// The path of folder names from the root to the project that holds an appraisal, or null when it is in none.
		/// </summary>
		public static string GetFolderPathBy(Guid appraisalID)
		{
			var appraisal = Context.Appraisals[appraisalID].First();
			var names = new List<string>();
			// Walks up from the appraisal's project and inserts each name at the front, so the
			// root comes first. For example, A containing B gives A\B.
			for (var project = appraisal?.Project; project != null; project = project.DirectParent)
				names.Insert(0, project.pName);
			return names.Count == 0 ? null : Path.Combine(names.ToArray());
		}

		#endregion

		#region Globals

		/// <summary>
		/// Case-insensitive, like the database lookup. It is shared between threads, so every
		/// access takes the lock. A missing setting is cached as null.
		/// </summary>
		private static readonly Dictionary<string, object> _Globals = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

		private static object ReadGlobal(string name, bool allowCacheValue)
		{
			// The lock is not held during the database read, so two threads may both read, and the
			// last write wins.
			lock (_Globals)
				if (allowCacheValue && _Globals.TryGetValue(name, out var cached))
					return cached;
			object value = Context.Globals.SingleEntity(g => string.Equals(g.gName, name, StringComparison.InvariantCultureIgnoreCase))?.gValue;
			lock (_Globals)
				_Globals[name] = value;
			return value;
		}

		/// <summary>
		/// The value of a global setting as text, or null when it is not set.
		/// </summary>
		public static string GetGlobal(string name)
		{
			// Always reads the database, never the cache.
			return ReadGlobal(name, false)?.ToString();
		}

		/// <summary>
		/// The value of a global setting, or the default when it is not set or does not convert.
		/// </summary>
		public static T GetGlobal<T>(string name, T defaultValue, bool allowCacheValue = false)
		{
			object value = ReadGlobal(name, allowCacheValue);
			if (value == null)
				return defaultValue;
			if (value is T typed)
				return typed;
			// Booleans are stored as "Yes" and "No" (see SetGlobal). Any other text goes to
			// ChangeType: "12" as int gives 12, and "abc" gives the default.
			if (typeof(T) == typeof(bool) && value is string text && (text == "Yes" || text == "No"))
				return (T)(object)(text == "Yes");
			try
			{
				return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Sets a global setting, adding it when it is not there yet.
		/// </summary>
		public static void SetGlobal(string name, object value)
		{
			// SubmitChanges below submits the whole session context, so any other pending changes
			// are written with the setting.
			var global = Context.Globals.SingleEntity(g => string.Equals(g.gName, name, StringComparison.InvariantCultureIgnoreCase));
			if (global == null)
				global = Global.Create(name, value, Context);
			else
				global.gValue = value is bool flag ? (flag ? "Yes" : "No") : value;
			SubmitChanges(Context);
			lock (_Globals)
				_Globals[name] = global.gValue;
		}

		/// <summary>
		/// These flags read the cache. A change made by another session shows only after
		/// Initialise, or after SetGlobal here.
		/// </summary>
		public static bool ShowMaturityLoan
		{
			get { return GetGlobal("Show Maturity Loan", false, true); }
		}

		public static bool CustomisableLoans
		{
			get { return GetGlobal("Customisable Loans", false, true); }
		}

		public static bool ShowProductModel
		{
			get { return GetGlobal("Show Product Model", false, true); }
		}

		public static bool ShowConvertDualCashflowToSingleCashflow
		{
			get { return GetGlobal("Show Convert Dual Cashflow To Single Cashflow", false, true); }
		}

		#endregion
	}
}
