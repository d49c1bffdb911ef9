using System;
using System.Text;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
	/// <summary>
	/// A row of the database that can be deleted together with the rows that refer to it.
	/// </summary>
	public interface IDeletable
	{
		void DeleteOnSubmit(LandscapeDBDataContext context);
	}

	/// <summary>
	/// A row of the database that writes the SQL that inserts, updates or deletes it.
	/// </summary>
	public interface IScriptUpdate
	{
		void ScriptDelete(StringBuilder output);
		void ScriptInsert(StringBuilder output);
		void ScriptUpdate(StringBuilder output);
	}

	/// <summary>
	/// The base of the LINQ to SQL data classes: a LightBindingSource (PropID, DependsOn) that knows
	/// whether it is still to be inserted or deleted, so that it scripts the statement it needs.
	/// </summary>
	public abstract class LightBindingDataSource : LightBindingSource, IDisposable
	{
		/// <summary>
		/// Unchanged rows script as a plain update; only Inserting and Deleting change what the
		/// Script methods write.
		/// </summary>
		internal enum RowState { Unchanged, Inserting, Deleting }

		internal RowState State = RowState.Unchanged;

		/// <summary>
		/// Copies the column values of another row of the same table.
		/// </summary>
		public abstract void Update(LightBindingDataSource other);

		/// <summary>
		/// Deletes (on submit) or detaches the rows that refer to this row. A table that nothing refers to
		/// has nothing to do here.
		/// </summary>
		public virtual void DeleteReferences(LandscapeDBDataContext db)
		{
		}

		/// <summary>
		/// A row that is being deleted is scripted as a delete instead of an insert.
		/// </summary>
		protected bool OverrideScriptInsert(StringBuilder output)
		{
			// A row marked Deleting writes its delete in place of the insert. Otherwise false lets
			// the caller write the insert.
			if (State != RowState.Deleting || !(this is IScriptUpdate script))
				return false;
			script.ScriptDelete(output);
			return true;
		}

		/// <summary>
		/// A row that is not in the database yet is scripted as an insert, one that is being deleted as a delete.
		/// </summary>
		protected bool OverrideScriptUpdate(StringBuilder output)
		{
			// False for Unchanged rows, or rows that cannot script themselves, so the caller
			// writes its own update.
			if (State == RowState.Unchanged || !(this is IScriptUpdate script))
				return false;
			if (State == RowState.Inserting)
				script.ScriptInsert(output);
			else
				script.ScriptDelete(output);
			return true;
		}

		public virtual void Dispose()
		{
			// Forgets a pending insert or delete, so the row scripts as a plain update afterwards.
			State = RowState.Unchanged;
		}
	}
}
