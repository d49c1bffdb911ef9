using System;

namespace Landscape.Data
{
	public partial class SourceControl
	{
		/// <summary>
		/// Checks an item (appraisal or folder) out to a user on this machine.
		/// </summary>
		public static SourceControl Create(User user, Guid dataID, DateTime lastEdit, bool isCheckedOut, LandscapeDBDataContext context)
		{
			var sourceControl = new SourceControl
			{
				User = user,
				scDataID = dataID,
				scLastEdit = lastEdit,
				scMachineName = Environment.MachineName,
				scIsCheckedOut = isCheckedOut,
			};
			// The new row is only queued. Nothing is written until the context submits its
			// changes.
			context.InsertOnSubmit(sourceControl);
			return sourceControl;
		}
	}
}
