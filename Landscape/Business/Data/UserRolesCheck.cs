/*
 * Shows which roles a user holds as a checklist. The list builds a wrapper for every role over a
 * cloned context with an open transaction. Each wrapper's isChecked reads or toggles a UserRole
 * row joining the user to that role, and Save commits what those toggles submitted.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPRoleCheckList : List<PPRoleCheck>, IDisposable
	{
		public LandscapeDBDataContext context;

		/// <summary>
		/// Leaves the list empty and context null when the connection isn't initialised.
		/// </summary>
		public PPRoleCheckList(Guid userID) {
			if (!Connection.IsInitialised)
				return;
			UserID = userID;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (Role r in context.Roles) {
				Add(new PPRoleCheck(r, context, UserID));
			}
		}

		public Guid UserID { get; set; }

		/// <summary>
		/// Typed as the base PPRole, and matches on RoleName; returns the first match or null.
		/// </summary>
		public PPRole this[string name] {
			get {
				foreach (PPRoleCheck u in this) {
					if (u.RoleName == name)
						return u;
				}
				return null;
			}
		}

		/// <summary>
		/// Commits, then reopens a transaction so the list can keep editing.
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

	public class PPRoleCheck : PPRole
	{
		public PPRoleCheck(Role r, LandscapeDBDataContext ctx, Guid userID)
			: base(r,ctx)
		{
			UserID = userID;
		}

		public Guid UserID { get; set; }

		/// <summary>
		/// True when any UserRole joins this role's rID and UserID.
		/// </summary>
		public bool isChecked {
			get {
				foreach (var u in context.UserRoles.Filter(us => us.urRoleID == data.rID && us.urUserID == UserID))
					return true;
				return false;
			}
			// Inserts a link only if none exists and removes just the first found, submitting each
			// change immediately.
			set {
				var isRoot = false;
				UserRole foundUS = null;
				foreach (var u in context.UserRoles.Filter(us => us.urUserID == UserID && us.urRoleID == data.rID)) {
					isRoot = true;
					foundUS = u;
					break;
				}
				if (value == true) {
					if (!isRoot) {
						var us = new UserRole() {urUserID = UserID, urRoleID = data.rID};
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
	}
}
