namespace LandscapeHelper.International
{
	/// <summary>
	/// Fixed texts shown in the user's language.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// A true value shown in a sheet.
		/// </summary>
		public static string Y
		{
			// The text is translated on each read, so it follows the current language rather than
			// the one at start-up.
			get { return SelleRia.International.LocalisedWithComment("Y", "Short for Yes: a true value in a sheet"); }
		}

		/// <summary>
		/// A false value shown in a sheet.
		/// </summary>
		public static string N
		{
			get { return SelleRia.International.LocalisedWithComment("N", "Short for No: a false value in a sheet"); }
		}
	}
}
