using System;
using System.ComponentModel;

namespace LandscapeHelper
{
	/// <summary>
	/// The description of an enum value (or member), in the user's language.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class LocalizableDescriptionAttribute : DescriptionAttribute
	{
		public LocalizableDescriptionAttribute(string description)
			: base(description)
		{
		}

		public override string Description
		{
			// Translated on each read, so a language change shows at the next read.
			// DescriptionValue keeps the source text.
			get { return SelleRia.International.LocalisedWithComment(DescriptionValue, "Description of a value in a list"); }
		}
	}
}
