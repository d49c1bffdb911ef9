using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace LandscapeHelper.Localization
{
	/// <summary>
	/// The language the program shows itself in. Setting Culture switches the current thread and
	/// the threads made afterwards to it, and tells the bindings.
	/// </summary>
	public class LanguageContext : INotifyPropertyChanged
	{
		private static readonly LanguageContext _instance = new LanguageContext();
		/// <summary>
		/// Starts from the UI culture of the thread that first touches this class.
		/// </summary>
		private CultureInfo _culture = CultureInfo.CurrentUICulture;

		public static LanguageContext Instance
		{
			get { return _instance; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public CultureInfo Culture
		{
			get { return _culture; }
			set
			{
				if (value == null || Equals(_culture, value))
					return;
				_culture = value;
				Thread.CurrentThread.CurrentCulture = value;
				Thread.CurrentThread.CurrentUICulture = value;
				// The defaults give this culture to threads started afterwards. Threads already
				// running, other than this one, keep their own.
				CultureInfo.DefaultThreadCurrentCulture = value;
				CultureInfo.DefaultThreadCurrentUICulture = value;
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs("Culture"));
			}
		}
	}
}
