/*
 * Loads every VAT category into a list of wrappers over a cloned data context with an open
 * transaction, so edits stay uncommitted until Save. Lookup by name returns the first match or
 * null.
 */
using System;
using System.Data;
using System.Linq;
using Landscape.Data;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class VatCategoryList : System.Collections.Generic.List<PPVatCategory>, IDisposable
	{
		public LandscapeDBDataContext context;

		/// <summary>
		/// If the connection isn't initialised, the list stays empty and context stays null.
		/// </summary>
		public VatCategoryList() {
			if (!Connection.IsInitialised)
				return;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach(VatCategory category in context.VatCategories.Select(v=>v)) {
				Add(new PPVatCategory(category, context));
			}
		}

		public PPVatCategory this[string name] {
			get {
				foreach (PPVatCategory p in this) {
					if (p.Name == name)
						return p;
				}
				return null;
			}
		}

		/// <summary>
		/// Submits pending changes, commits, and opens a new transaction so further edits are held
		/// again.
		/// </summary>
		public void Save() {
			context.SubmitChanges();
			if (context.Transaction != null) {
				context.Transaction.Commit();
				context.Transaction = context.Connection.BeginTransaction();
			}
		}

		public void Dispose() {
			if (context != null)
				context.CloseConnection();
		}
	}
}
