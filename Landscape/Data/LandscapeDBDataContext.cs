using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Landscape.Data
{
	public partial class LandscapeDBDataContext
	{
		/// <summary>
		/// The context of the session (set by Connection.Initialise).
		/// </summary>
		public static LandscapeDBDataContext Default { get; set; }

		/// <summary>
		/// The connection string of the context's connection.
		/// </summary>
		public string ConnectionString
		{
			get { return base.Connection.ConnectionString; }
		}

		#region ToSql

		/// <summary>
		/// Writes a value as a T-SQL literal, for the scripts of the data classes.
		/// </summary>
		public static string ToSql(object value)
		{
			// Each case writes a literal that is pasted into script text. Quotes must be doubled,
			// and numbers and dates must use the invariant culture so the script reads the same on
			// any locale (1.5, never 1,5).
			switch (value)
			{
				case null:
					return "NULL";
				case string text:
					// Quotes are doubled, so it's becomes N'it''s'.
					return "N'" + text.Replace("'", "''") + "'";
				case char character:
					// A lone quote becomes N'''': the quote doubled inside its own quotes.
					return character == '\'' ? "N''''" : "N'" + character + "'";
				case bool flag:
					return flag ? "1" : "0";
				case Guid id:
					return "'" + id.ToString("D") + "'";
				case DateTime date:
					// Milliseconds are kept; ticks below a millisecond are dropped.
					return "'" + date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
				case DateTimeOffset date:
					return "'" + date.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'";
				case TimeSpan time:
					return "'" + time.ToString("c", CultureInfo.InvariantCulture) + "'";
				// This case must stay above IFormattable: enums are IFormattable and would
				// otherwise be written by name instead of by number.
				case Enum enumeration:
					return Convert.ToInt64(enumeration, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				case double number:
					// The "R" format round-trips, so the script holds the same double that is in
					// memory.
					return number.ToString("R", CultureInfo.InvariantCulture);
				case float number:
					return number.ToString("R", CultureInfo.InvariantCulture);
				case IFormattable number:
					return number.ToString(null, CultureInfo.InvariantCulture);
				// This case must come before the default, which would write the object's ToString
				// as text. The bytes go out as hex, so {1, 171} becomes 0x01AB.
				case Binary binary:
					return ToSql(binary.ToArray());
				case byte[] bytes:
					return "0x" + BitConverter.ToString(bytes).Replace("-", "");
				case XNode xml:
					return ToSql(xml.ToString(SaveOptions.DisableFormatting));
				default:
					return ToSql(value.ToString());
			}
		}

		#endregion

		#region Subscriptions

		/// <summary>
		/// The lists hold weak references so that subscribing never keeps a row alive. Collected
		/// rows are purged here and in Publish.
		/// </summary>
		private static readonly Dictionary<Type, List<WeakReference<LightBindingDataSource>>> _Subscribers =
			new Dictionary<Type, List<WeakReference<LightBindingDataSource>>>();

		/// <summary>
		/// Keeps a row of a Cacheable table in step with the changes that any context submits for the same row.
		/// </summary>
		public void Subscribe(LightBindingDataSource row)
		{
			// Rows of classes without Cacheable = true are never tracked, so they never receive
			// other contexts' submitted values.
			if (row == null || !IsCacheable(row.GetType()))
				return;
			lock (_Subscribers)
			{
				if (!_Subscribers.TryGetValue(row.GetType(), out var rows))
					_Subscribers.Add(row.GetType(), rows = new List<WeakReference<LightBindingDataSource>>());
				// Dead references are dropped each time the list reaches 1024, 2048 and so on
				// entries. This bounds its growth between submits.
				if (rows.Count > 0 && rows.Count % 1024 == 0)
					rows.RemoveAll(reference => !reference.TryGetTarget(out _));
				rows.Add(new WeakReference<LightBindingDataSource>(row));
			}
		}

		/// <summary>
		/// Hands the submitted values of a row on to the other copies of the same row.
		/// </summary>
		private static void Publish(LightBindingDataSource submitted)
		{
			// Matching copies are gathered under the lock, but Update runs after the lock is
			// released. Change handlers fired by the setters therefore never run while
			// _Subscribers is held.
			List<LightBindingDataSource> copies = new List<LightBindingDataSource>();
			lock (_Subscribers)
			{
				if (!_Subscribers.TryGetValue(submitted.GetType(), out var rows))
					return;
				rows.RemoveAll(reference => !reference.TryGetTarget(out _));
				// A class with no primary key column gives empty keys, and then every live copy of
				// that class matches.
				object[] key = KeyOf(submitted);
				foreach (var reference in rows)
					if (reference.TryGetTarget(out var row) && !ReferenceEquals(row, submitted) && KeyOf(row).SequenceEqual(key))
						copies.Add(row);
			}
			foreach (var row in copies)
			{
				try
				{
					// Update stops at the first setter that throws. The fields it assigns after
					// that one keep their old values.
					row.Update(submitted);
				}
				catch (ForeignKeyReferenceAlreadyHasValueException e)
				{
					Converter.WriteToLog(e);
				}
			}
		}

		#endregion

		#region Mapping helpers

		private static readonly Dictionary<Type, PropertyInfo[]> _PrimaryKeys = new Dictionary<Type, PropertyInfo[]>();

		internal static PropertyInfo[] PrimaryKeyOf(Type type)
		{
			// Found once per type by reflection, then kept for the life of the process. KeyOf
			// depends on one fixed order per type.
			lock (_PrimaryKeys)
			{
				if (!_PrimaryKeys.TryGetValue(type, out var keys))
				{
					keys = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
						.Where(p => p.GetCustomAttributes(typeof(ColumnAttribute), true).Cast<ColumnAttribute>().Any(c => c.IsPrimaryKey))
						.ToArray();
					_PrimaryKeys.Add(type, keys);
				}
				return keys;
			}
		}

		private static object[] KeyOf(object row)
		{
			return PrimaryKeyOf(row.GetType()).Select(p => p.GetValue(row, null)).ToArray();
		}

		private static bool StaticFlag(Type type, string name, bool defaultValue)
		{
			// Only a public static bool field counts, including one declared on a base class. A
			// property or a field of another type yields the default. The field is read on every
			// call, so a change at run time takes effect at once.
			FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			return field != null && field.FieldType == typeof(bool) ? (bool)field.GetValue(null) : defaultValue;
		}

		/// <summary>
		/// The rows of a table whose class says Cacheable = true stay in memory between queries.
		/// </summary>
		internal static bool IsCacheable(Type type) => StaticFlag(type, "Cacheable", false);

		#endregion

		#region Changes

		public void InsertOnSubmit(LightBindingDataSource row)
		{
			// The row is queued before its state is set and before it is added to the kept rows.
			// If GetTable throws, nothing changes.
			GetTable(row.GetType()).InsertOnSubmit(row);
			row.State = LightBindingDataSource.RowState.Inserting;
			CacheOf(row.GetType())?.Added(row);
		}

		public void DeleteOnSubmit(LightBindingDataSource row)
		{
			ITable table = GetTable(row.GetType());
			// A row that is still being inserted is only taken out of the pending inserts; no
			// delete reaches the database.
			if (row.State == LightBindingDataSource.RowState.Inserting)
				table.DeleteOnSubmit(row);
			else
			{
				// DeleteOnSubmit needs a tracked entity, so a row read by another context is
				// attached here first.
				if (table.GetOriginalEntityState(row) == null)
					table.Attach(row);
				table.DeleteOnSubmit(row);
			}
			row.State = LightBindingDataSource.RowState.Deleting;
			CacheOf(row.GetType())?.Removed(row);
		}

		/// <summary>
		/// Submits the changes, then refreshes the rows whose class says KeepInSync = true and hands the
		/// new values on to the other copies of each row.
		/// </summary>
		public override void SubmitChanges(ConflictMode failureMode)
		{
			// The change set is taken before submitting because it is empty afterwards.
			ChangeSet changes = GetChangeSet();
			base.SubmitChanges(failureMode);
			// States are reset only when the base submit returns. If it throws, the rows keep
			// Inserting or Deleting.
			foreach (LightBindingDataSource row in changes.Inserts.Concat(changes.Updates).Concat(changes.Deletes).OfType<LightBindingDataSource>())
				row.State = LightBindingDataSource.RowState.Unchanged;
			foreach (LightBindingDataSource row in changes.Inserts.Concat(changes.Updates).OfType<LightBindingDataSource>())
			{
				// The refresh comes before Publish, so the other copies receive the values the
				// database holds. Deleted rows are neither refreshed nor published.
				if (StaticFlag(row.GetType(), "KeepInSync", false))
					Refresh(RefreshMode.OverwriteCurrentValues, row);
				Publish(row);
			}
		}

		/// <summary>
		/// Ends the context's work on its connection: an open transaction that was not committed is rolled back.
		/// </summary>
		public void CloseConnection()
		{
			if (Transaction != null)
			{
				// Disposing a transaction that was not committed rolls it back. Clearing the
				// property keeps later commands off the disposed transaction.
				Transaction.Dispose();
				Transaction = null;
			}
			if (Connection.State != ConnectionState.Closed)
				Connection.Close();
		}

		/// <summary>
		/// Runs a command, and logs instead of throwing when it fails.
		/// </summary>
		public bool TryExecuteCommand(string command, params object[] parameters)
		{
			try
			{
				// Any failure, including a syntax error in a script, is logged and reported only
				// by the false result.
				ExecuteCommand(command, parameters);
				return true;
			}
			catch (Exception e)
			{
				Converter.WriteToLog(e);
				return false;
			}
		}

		/// <summary>
		/// An appraisal or folder is locked while a user has it checked out.
		/// </summary>
		public bool IsLocked(Guid id)
		{
			return SourceControls.Any(sc => sc.scDataID == id && sc.scIsCheckedOut);
		}

		#endregion

		#region Table caches

		private readonly Dictionary<Type, ICachedTable> _Tables = new Dictionary<Type, ICachedTable>();

		private ICachedTable CacheOf(Type type)
		{
			lock (_Tables)
			{
				_Tables.TryGetValue(type, out var table);
				return table;
			}
		}

		private CachedTable<TEntity> Cached<TEntity>(params string[] otherKeys) where TEntity : LightBindingDataSource
		{
			lock (_Tables)
			{
				// Each type gets one table per context. The otherKeys of the first call are the
				// only ones ever used for that type.
				if (!_Tables.TryGetValue(typeof(TEntity), out var table))
					_Tables.Add(typeof(TEntity), table = new CachedTable<TEntity>(this, otherKeys));
				return (CachedTable<TEntity>)table;
			}
		}

		#endregion
	}

	internal interface ICachedTable
	{
		void Added(object row);
		void Removed(object row);
	}

	/// <summary>
	/// A table of the context: its rows (kept in memory when the class is Cacheable) can be queried,
	/// filtered, and looked up by the values of their key columns.
	/// </summary>
	public class CachedTable<TEntity> : IQueryable<TEntity>, ICachedTable where TEntity : LightBindingDataSource
	{
		private readonly LandscapeDBDataContext _Context;
		private readonly PropertyInfo[] _Keys;
		private List<TEntity> _Rows;

		internal CachedTable(LandscapeDBDataContext context, string[] otherKeys)
		{
			_Context = context;
			_Keys = LandscapeDBDataContext.PrimaryKeyOf(typeof(TEntity))
				.Concat(otherKeys.Select(name => typeof(TEntity).GetProperty(name)))
				.ToArray();
		}

		private List<TEntity> Rows
		{
			get
			{
				lock (this)
				{
					if (_Rows != null)
						return _Rows;
					var rows = _Context.GetTable<TEntity>().ToList();
					// Rows inserted but not yet submitted are added, so lookups already see them.
					rows.AddRange(_Context.GetChangeSet().Inserts.OfType<TEntity>().Where(row => !rows.Contains(row)));
					// Without Cacheable the list is not kept, and every use reads the whole table
					// again.
					if (LandscapeDBDataContext.IsCacheable(typeof(TEntity)))
						_Rows = rows;
					return rows;
				}
			}
		}

		/// <summary>
		/// The rows that hold the key in one of their key columns.
		/// </summary>
		public CachedTableRows<TEntity> this[Guid? key] => new CachedTableRows<TEntity>(Snapshot(), _Keys).Having(key);

		/// <summary>
		/// Forgets the rows kept in memory: the next use reads them again.
		/// </summary>
		public void ClearCache()
		{
			lock (this)
				_Rows = null;
		}

		/// <summary>
		/// Reads the rows from the database now, with the values the database holds.
		/// </summary>
		public void SynchNow()
		{
			lock (this)
			{
				// The lock is re-entrant, so reading Rows inside it is allowed. Only rows in the
				// Unchanged state are refreshed, which keeps pending edits.
				_Rows = null;
				var rows = Rows;
				_Context.Refresh(RefreshMode.OverwriteCurrentValues, rows.Where(row => row.State == LightBindingDataSource.RowState.Unchanged));
			}
		}

		void ICachedTable.Added(object row)
		{
			// When nothing has been read yet, the row is skipped; the next read picks it up from
			// the database or the pending inserts.
			lock (this)
				if (_Rows != null && !_Rows.Contains((TEntity)row))
					_Rows.Add((TEntity)row);
		}

		void ICachedTable.Removed(object row)
		{
			lock (this)
				_Rows?.Remove((TEntity)row);
		}

		private List<TEntity> Snapshot()
		{
			// Callers get a copy, so they can enumerate while rows are added or removed.
			lock (this)
				return new List<TEntity>(Rows);
		}

		/// <summary>
		/// A new snapshot on each use. LINQ over this table runs in memory, not as SQL.
		/// </summary>
		private IQueryable<TEntity> Query => Snapshot().AsQueryable();

		public IEnumerator<TEntity> GetEnumerator() => Snapshot().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		Type IQueryable.ElementType => typeof(TEntity);
		Expression IQueryable.Expression => Query.Expression;
		IQueryProvider IQueryable.Provider => Query.Provider;
	}

	/// <summary>
	/// The rows of a table that hold the keys looked up so far; one more key narrows them further.
	/// </summary>
	public class CachedTableRows<TEntity> : IEnumerable<TEntity> where TEntity : class
	{
		private readonly PropertyInfo[] _Keys;

		internal CachedTableRows(List<TEntity> rows, PropertyInfo[] keys)
		{
			Items = rows;
			_Keys = keys;
		}

		public List<TEntity> Items { get; }

		public CachedTableRows<TEntity> this[Guid? key] => Having(key);

		internal CachedTableRows<TEntity> Having(Guid? key)
		{
			// A row is kept when any key column equals the key: the primary key or one of the
			// other keys. A null key matches only rows whose key column holds null.
			return new CachedTableRows<TEntity>(Items.Where(row => _Keys.Any(k => Equals(k.GetValue(row, null), key))).ToList(), _Keys);
		}

		public int Count => Items.Count;

		/// <summary>
		/// The first of the rows, or null when no row holds the keys.
		/// </summary>
		public TEntity First() => Items.FirstOrDefault();

		public TEntity FirstItem() => First();

		public IEnumerator<TEntity> GetEnumerator() => Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class LandscapeDBDataContextExtensions
	{
		/// <summary>
		/// The rows that satisfy the condition.
		/// </summary>
		public static IEnumerable<TEntity> Filter<TEntity>(this IEnumerable<TEntity> rows, Func<TEntity, bool> condition)
		{
			// The result is a list, so the caller can change or delete those rows while looping
			// without upsetting the enumeration.
			return rows.Where(condition).ToList();
		}

		/// <summary>
		/// The row that satisfies the condition, or null when none does.
		/// </summary>
		public static TEntity SingleEntity<TEntity>(this IEnumerable<TEntity> rows, Func<TEntity, bool> condition) where TEntity : class
		{
			// Returns the first match; whether it is the only one is never checked.
			return rows.FirstOrDefault(condition);
		}
	}
}
