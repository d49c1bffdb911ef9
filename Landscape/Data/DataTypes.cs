using System;

namespace Landscape.Data
{
	/// <summary>
	/// The kind of value a global setting (dbo.Globals) holds.
	/// </summary>
	public enum GlobalTypes
	{
		/// <summary>
		/// Members take implicit values 0 to 6 in this order, so inserting or reordering renumbers
		/// every later member.
		/// </summary>
		String,
		Number,
		Date,
		Boolean,
		Double,
		Integer,
		Float,
	}

	/// <summary>
	/// Whether a row of dbo.SensitivityScenariosInputOutputs (ssioType) is an input or an output of its scenario.
	/// </summary>
	public enum eSensitivityScenariosInputOutputType : short
	{
		Input = 0,
		Output = 1,
	}

	/// <summary>
	/// A user's permission on an item, as dbo.GetUserPermissions returns it.
	/// </summary>
	public enum PermissionTypes
	{
		/// <summary>
		/// The numbers are set explicitly, so reordering members leaves them unchanged.
		/// </summary>
		Editable = 0,
		ReadOnly = 1,
		Hidden = 2,
	}

	/// <summary>
	/// What a user or role may do with an item: read only, hidden, or (null) not set.
	/// </summary>
	public class Access
	{
		/// <summary>
		/// Either argument may be null to leave that part unset.
		/// </summary>
		public Access(bool? isReadOnly, bool? isHidden)
		{
			IsReadOnly = isReadOnly;
			IsHidden = isHidden;
		}

		public bool? IsReadOnly { get; set; }

		public bool? IsHidden { get; set; }
	}

	/// <summary>
	/// A tenure of an appraisal as the JSON report lists it.
	/// </summary>
	public interface IAppraisalTenure
	{
	}

	/// <summary>
	/// The token of a user who logged on through OAuth.
	/// </summary>
	public class OAuthToken
	{
		/// <summary>
		/// The e-mail address of the account the token was issued for.
		/// </summary>
		public string Email { get; set; }

		/// <summary>
		/// The access token that the sign-in service issued, which other services (Catalyst) accept in place of a password.
		/// </summary>
		public string AccessToken { get; set; }
	}
}
