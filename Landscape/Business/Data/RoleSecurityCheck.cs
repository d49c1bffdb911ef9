/*
 * Shows which security elements a role has an entry for as a checklist. The list wraps every
 * SecurityElement in a cloned context with an open transaction. A Security row with sWhoID equal
 * to the role and sWhatID equal to the element counts as checked. Setters write at once and Save
 * commits.
 */
using System;
using System.Collections.Generic;
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPRoleSecurityCheckList : List<PPRoleSecurityCheck>, IDisposable
	{
		LandscapeDBDataContext context;
		/// <summary>
		/// Returns early with an empty list and a null context when the connection isn't
		/// initialised.
		/// </summary>
		public PPRoleSecurityCheckList(Guid roleID) {
			if (!Connection.IsInitialised)
				return;
			RoleID = roleID;
			context = Connection.CloneContext();
			context.Transaction = context.Connection.BeginTransaction();
			foreach (SecurityElement se in context.SecurityElements) {
				Add(new PPRoleSecurityCheck(se, context, RoleID));
			}
		}

		public Guid RoleID { get; set; }

		/// <summary>
		/// Matches the element's seName and returns the first match, or null.
		/// </summary>
		public PPRoleSecurityCheck this[string name] {
			get {
				foreach (PPRoleSecurityCheck u in this) {
					if (u.data.seName == name)
						return u;
				}
				return null;
			}
		}

		/// <summary>
		/// Commits the writes made through isChecked, then opens a new transaction.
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

	public class PPRoleSecurityCheck
	{
		public SecurityElement data;
		LandscapeDBDataContext context;

		public PPRoleSecurityCheck(SecurityElement se, LandscapeDBDataContext ctx, Guid roleID) {
			data = se;
			context = ctx;
			RoleID = roleID;
		}

		public string Name {
			get { return data.seName; }
			set { data.seName = value; }
		}

		public Guid RoleID { get; set; }

		/// <summary>
		/// Checked when any Security row pairs RoleID with this element's seID.
		/// </summary>
		public bool isChecked {
			get {
				foreach (Security r in context.Securities.Filter(ro => ro.sWhoID == RoleID && ro.sWhatID == data.seID))
					return true;
				return false;
			}
			// A new row gets only the two IDs, so its read-only and hidden bytes keep whatever
			// defaults the Security type gives them; unchecking deletes only the first matching
			// row.
			set {
				var isRoot = false;
				Security foundRS = null;
				foreach (Security r in context.Securities.Filter(r => r.sWhoID == RoleID && r.sWhatID == data.seID)) {
					isRoot = true;
					foundRS = r;
					break;
				}
				if (value == true) {
					if (!isRoot) {
						var rs = new Security() { sWhoID = RoleID, sWhatID = data.seID };
						context.InsertOnSubmit(rs);
						context.SubmitChanges();
					}
				}
				else {
					if (isRoot && foundRS != null) {
						foundRS.DeleteOnSubmit(context);
						context.SubmitChanges();
					}
				}
			}
		}
	}
}
