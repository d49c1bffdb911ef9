/*
 * Loads the top-level regions, those with no parent, into a list of editable region trees over a
 * cloned context with an open transaction. Save commits that transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPRegionVATList : List<PPRegionVAT>, IDisposable
	{
		public LandscapeDBDataContext context;

		/// <summary>
		/// If the connection isn't initialised, the list stays empty and context stays null.
		/// </summary>
		public PPRegionVATList() {
			if (!Connection.IsInitialised)
				return;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (Region r in context.Regions.Where(r => r.rParentID == null)) {
				Add(new PPRegionVAT(r, context));
			}
		}

		public PPRegionVAT this[string name] {
				get {
					foreach (var p in this) {
						if (p.Name == name)
							return p;
					}
					return null;
				}
		}

		/// <summary>
		/// After committing, a new transaction is started, so later edits are again held until the
		/// next Save.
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
