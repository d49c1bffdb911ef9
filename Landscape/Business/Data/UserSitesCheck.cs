/*
 * Shows which sites a user is assigned to as a checklist over a cloned context with an open
 * transaction. Every site is wrapped with the same user ID and context. isChecked reads or toggles
 * the UserSite row linking them, writing at once, and Save commits those writes.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
	public class PPSiteUserCheckList : List<PPSiteUserCheck>, IDisposable
	{
		public LandscapeDBDataContext context;

		/// <summary>
		/// Does nothing but return an empty list when the connection isn't initialised.
		/// </summary>
		public PPSiteUserCheckList(Guid userID) {
			if (!Connection.IsInitialised)
				return;
			UserID = userID;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (Site s in context.Sites) {
				Add(new PPSiteUserCheck(s, context, UserID));
			}
		}

		public Guid UserID { get; set; }

		/// <summary>
		/// Returns the first wrapper whose Name matches, or null.
		/// </summary>
		public PPSiteUserCheck this[string name] {
			get {
				foreach (PPSiteUserCheck u in this) {
					if (u.Name == name)
						return u;
				}
				return null;
			}
		}

		/// <summary>
		/// Commits the current transaction and begins another for later changes.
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

	public class PPSiteUserCheck : PPSiteUser
	{
		public PPSiteUserCheck(Site s, LandscapeDBDataContext ctx, Guid userID)
			: base(s,ctx)
		{
			UserID = userID;
		}

		/// <summary>
		/// Returns the base class's ToString, which sets the string the indexer compares.
		/// </summary>
		public string Name {
			get { return base.ToString(); }
		}

		public Guid UserID { get; set; }

		/// <summary>
		/// True when any UserSite row has this UserID and the site's sID.
		/// </summary>
		public bool isChecked {
			get {
				foreach (UserSite r in context.UserSites.Filter(us => us.usUserID == UserID && us.usSiteID == data.sID))
					return true;
				return false;
			}
			// Adds a link only when none exists and deletes only the first match, each submitted
			// immediately within the list's transaction.
			set {
				var isRoot = false;
				UserSite foundUS = null;
				foreach (UserSite r in context.UserSites.Filter(us => us.usUserID == UserID && us.usSiteID == data.sID)) {
					isRoot = true;
					foundUS = r;
					break;
				}
				if (value == true) {
					if (!isRoot) {
						var us = new UserSite() { usUserID = UserID, usSiteID = data.sID };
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
