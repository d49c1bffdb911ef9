/*
 * Adds display text, creation and reference cleanup to the account-code entity.
 */
using System;
using System.Collections.Generic;

namespace Landscape.Data
{
	public partial class AccountCode
	{
		public override string ToString()
		{
			return acAccCode;
		}

		public static AccountCode Create(Guid id, AccountCodeCategory category, AccountCode parent, string code, string description, LandscapeDBDataContext context)
		{
			var accountCode = new AccountCode
			{
				acID = id,
				AccountCodeCategory = category,
				AccountCode1 = parent,
				acAccCode = code,
				acDescription = description,
			};
			// The row is only queued and reaches the database when the context submits its
			// changes.
			context.InsertOnSubmit(accountCode);
			return accountCode;
		}

		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			// Queues deletion of the direct child codes (acParentID), the account-code maps and
			// the security-log entries that refer to this code.
			foreach (var child in db.AccountCodes.Filter(ac => ac.acParentID == acID))
				child.DeleteOnSubmit(db);
			foreach (var map in db.AccountCodeMaps.Filter(m => m.acmAccountCodeID == acID))
				map.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == acID))
				log.DeleteOnSubmit(db);
		}
	}
}
