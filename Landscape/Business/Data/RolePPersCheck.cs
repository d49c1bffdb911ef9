/*
 * Shows which users belong to a given role as a checklist. The list opens a cloned context and a
 * transaction, then wraps every user with the role ID. Setting a wrapper's isChecked adds or
 * removes the UserRole link at once, within that transaction, and Save commits it.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPUserCheckList : List<PPUserCheck>, IDisposable
	{
		public LandscapeDBDataContext context;
		/// <summary>
		/// When the connection isn't initialised, the list is left empty and RoleID stays
		/// Guid.Empty.
		/// </summary>
		public PPUserCheckList(Guid roleID)
		{
			if (!Connection.IsInitialised)
				return;
			RoleID = roleID;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (User u in context.Users) {
				Add(new PPUserCheck(u, context, RoleID));
			}
		}

		public Guid RoleID { get; set; }

		public PPUserCheck this[string name] {
			get {
				foreach (PPUserCheck u in this) {
					if (u.PPUserName == name)
						return u;
				}
				return null;
			}
		}

		/// <summary>
		/// Commits the transaction that the isChecked setters wrote into, then opens a new one for
		/// further changes.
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

	/// <summary>
	/// Uses the base class's data and context, so every check in one list shares the list's
	/// context.
	/// </summary>
	public class PPUserCheck : PPUser
	{
		public PPUserCheck(User u, LandscapeDBDataContext ctx, Guid roleID)
			: base(u, ctx)
		{
			RoleID = roleID;
		}

		public string PPUserName {
			get { return base.ToString(); }
		}

		public Guid RoleID { get; set; }

		/// <summary>
		/// True when at least one UserRole links this user to RoleID.
		/// </summary>
		public bool isChecked {
			get {
				foreach (UserRole ur in context.UserRoles.Filter(ur => ur.urUserID == data.uID && ur.urRoleID == RoleID))
					return true;
				return false;
			}
			// Inserts only when no link exists and deletes only the first one found, so repeated
			// sets with the same value change nothing.
			set {
				var isRoot = false;
				UserRole foundUR = null;
				foreach (UserRole ur in context.UserRoles.Filter(ur => ur.urUserID == data.uID && ur.urRoleID == RoleID)) {
					isRoot = true;
					foundUR = ur;
					break;
				}
				if (value == true) {
					if (!isRoot) {
						var ur = new UserRole() {urUserID = data.uID, urRoleID = RoleID};
						context.InsertOnSubmit(ur);
						context.SubmitChanges();
					}
				}
				else {
					if (isRoot && foundUR != null) {
						foundUR.DeleteOnSubmit(context);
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
