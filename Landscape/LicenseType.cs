namespace Landscape
{
	/// <summary>The kind of user licence a user holds under a <see cref="Landscape.Business.Data.DRABETROCustomerLicence"/>.</summary>
	public enum LicenseType
	{
		/// <summary>
		/// Full comes first, so it is the default value 0 and ReadOnly is 1; reordering changes
		/// those numbers.
		/// </summary>
		Full,
		ReadOnly,
	}
}
