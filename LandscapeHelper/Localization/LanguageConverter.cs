using System;
using System.Globalization;
using System.Windows.Data;

namespace LandscapeHelper.Localization
{
	/// <summary>
	/// Gives the text of a user-interface item (uid) and property (vid) in the user's language; bound
	/// together with LanguageContext.Instance.Culture it gives it again when the language changes.
	/// </summary>
	public class LanguageConverter : IMultiValueConverter
	{
		private readonly string _uid;
		private readonly string _vid;
		private readonly object _defaultValue;

		public LanguageConverter(string uid, string vid, object defaultValue)
		{
			_uid = uid;
			_vid = vid;
			_defaultValue = defaultValue;
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The bound values are never read; they only make the binding call again when the
			// culture changes. A default that isn't text is returned unchanged.
			string text = _defaultValue as string;
			if (text == null)
				return _defaultValue;
			return SelleRia.International.LocalisedWithComment(text, string.Format("{0}.{1}", _uid, _vid));
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("A translated text can't be turned back into its source.");
		}
	}
}
