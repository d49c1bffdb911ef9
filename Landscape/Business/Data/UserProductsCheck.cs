/*
 * Shows which products a user is linked to as a checklist over a cloned context with an open
 * transaction. Each product wraps the same context and user ID. Toggling isChecked inserts or
 * deletes a ProductUser row at once, and Save commits the transaction.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class PPProductCheckList : List<PPProductCheck>, IDisposable
	{
		public LandscapeDBDataContext context;

		/// <summary>
		/// With no initialised connection, the list stays empty and context stays null.
		/// </summary>
		public PPProductCheckList(Guid userID) {
			if (!Connection.IsInitialised)
				return;
			UserID = userID;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (Product p in context.Products) {
				Add(new PPProductCheck(p, context, UserID));
			}
		}

		public Guid UserID { get; set; }

		public PPProductCheck this[string name] {
			get {
				foreach (PPProductCheck u in this) {
					if (u.Name == name)
						return u;
				}
				return null;
			}
		}

		/// <summary>
		/// Commits pending and already submitted changes, then starts a fresh transaction.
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

	public class PPProductCheck : PPProduct
	{
		public PPProductCheck(Product p, LandscapeDBDataContext ctx, Guid userID)
			: base(p,ctx)
		{
			UserID = userID;
		}

		/// <summary>
		/// Hides the base Name; it gives the same pName through the base ToString.
		/// </summary>
		public new string Name {
			get { return base.ToString(); }
		}

		public Guid UserID { get; set; }

		/// <summary>
		/// True when any ProductUser row pairs UserID with this product's pID.
		/// </summary>
		public bool isChecked {
			get {
				foreach (ProductUser us in context.ProductUsers.Filter(p => p.puUserID == UserID && p.puProductID == data.pID))
					return true;
				return false;
			}
			// Setting true when a link exists, or false when none exists, does nothing; otherwise
			// the change is submitted straight away, inside the list's transaction.
			set {
				var isRoot = false;
				ProductUser foundUS = null;
				foreach (ProductUser us in context.ProductUsers.Filter(p => p.puUserID == UserID && p.puProductID == data.pID)) {
					isRoot = true;
					foundUS = us;
					break;
				}
				if (value == true) {
					if (!isRoot) {
						var us = new ProductUser() { puUserID = UserID, puProductID = data.pID };
						context.InsertOnSubmit(us);
						context.SubmitChanges();
					}
				}
				else {
					if (isRoot && foundUS != null) {
						foundUS.DeleteOnSubmit(context);
						context.SubmitChanges();
					}
				}
			}
		}

		public override string ToString() {
			return base.ToString();
		}
	}
}
