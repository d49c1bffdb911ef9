using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// A row of a TCI table page: notifies its changes and writes itself to SQL.
	/// </summary>
	public abstract class TCIRowData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when the value really changes.
		/// </summary>
		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>The id of a stored value; a new one when the value has not been stored yet.</summary>
		protected static Guid StoredID(ref Guid id)
		{
			// Writes the new id back through the ref, so the same id is reused on every later
			// save.
			if (id == Guid.Empty) id = Guid.NewGuid();
			return id;
		}

		internal abstract string ToSql_Delete();
		internal abstract string ToSql_UpdateOrInsert();
	}

	/// <summary>
	/// The rows of a TCI table page: loaded with <see cref="Connection.GetDataTable"/>, added, deleted,
	/// kept in <see cref="ISortable.Order"/> order and saved in one batch, as <see cref="TCIMultipliersManager"/> does.
	/// </summary>
	public abstract class TCIRowsManager<T> : ObservableCollection<T> where T : TCIRowData
	{
		bool sorting;
		readonly List<T> _deletedItems = new List<T>();

		protected abstract T CreateRow();

		protected void AddLoaded(T item)
		{
			Add(item);
			item.PropertyChanged += Row_PropertyChanged;
		}

		public T AddNew()
		{
			var item = CreateRow();
			if (item is ISortable sortable)
				sortable.Order = this.OfType<ISortable>().Select(s => s.Order).DefaultIfEmpty(0).Max() + 10;
			AddLoaded(item);
			return item;
		}

		public void Delete(T item)
		{
			// An item that is not in the collection is ignored. Unsubscribing means later edits to
			// a deleted row cause no re-sort.
			if (item == null || !Remove(item)) return;
			item.PropertyChanged -= Row_PropertyChanged;
			_deletedItems.Add(item);
		}

		public void DeleteAll()
		{
			// Copied with ToList because Delete removes items from the list being walked.
			foreach (var item in this.ToList())
				Delete(item);
		}

		public void Save()
		{
			string sql = ToSql();
			// Nothing runs when no SQL is produced. If the execute throws, Saved is not reached
			// and the deletes stay queued.
			if (sql.Trim().Length > 0)
				Connection.ExecuteNonQuery(sql);
			Saved();
		}

		/// <summary>The SQL that deletes the deleted rows and writes the others.</summary>
		internal string ToSql()
		{
			var sb = new StringBuilder();
			foreach (var item in _deletedItems)
				sb.AppendLine(item.ToSql_Delete());
			foreach (var item in this)
				sb.AppendLine(item.ToSql_UpdateOrInsert());
			return sb.ToString();
		}

		internal virtual void Saved()
		{
			_deletedItems.Clear();
		}

		void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// When an Order changes, the rows are sorted and renumbered 10, 20, 30, and so on. The
			// sort casts every row to ISortable. The sorting flag blocks the renumbering's own
			// Order changes.
			if (e.PropertyName != nameof(ISortable.Order) || sorting) return;
			try
			{
				sorting = true;
				this.Sort((a, b) => ((ISortable)a).Order.CompareTo(((ISortable)b).Order));
				int count = 10;
				foreach (ISortable item in this.OfType<ISortable>())
				{
					item.Order = count;
					count += 10;
				}
			}
			finally
			{
				sorting = false;
			}
		}
	}
}
