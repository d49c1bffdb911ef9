using System;
using Interfaces;

namespace Landscape.Data.Helper
{
	/// <summary>
	/// An error met while working on an appraisal; the message names the appraisal.
	/// </summary>
	public class AppraisalException : LandscapeException
	{
		/// <summary>
		/// With a null appraisal the message stays as given; otherwise the name and aID follow in
		/// brackets.
		/// </summary>
		public AppraisalException(IEditableAppraisal appraisal, Exception innerException, string message)
			: base(appraisal == null ? message : string.Format("{0} ({1}, {2})", message, appraisal.Name, appraisal.aID), innerException)
		{
		}
	}
}
