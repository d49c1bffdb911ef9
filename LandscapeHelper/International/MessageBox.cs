/*
 * Every Show overload ends in a call that first checks the calling thread against the
 * application's dispatcher; from another thread it re-enters itself through Dispatcher.Invoke and
 * waits there for the user's answer. The WPF variants then give the box an owner found by
 * ActiveWindow, while the Windows Forms variant shows it without one.
 */
using System.Windows;

namespace LandscapeHelper.International
{
	/// <summary>
	/// The program's message box: shown on the UI thread, in front of the active window, whichever
	/// thread asks for it.
	/// </summary>
	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText)
		{
			return Show(messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption)
		{
			return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
		{
			return Show(messageBoxText, caption, button, MessageBoxImage.None);
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			Application app = Application.Current;
			// With no Application object the dispatcher step is skipped and the box is shown on
			// the calling thread.
			if (app != null && !app.Dispatcher.CheckAccess())
				return (MessageBoxResult)app.Dispatcher.Invoke(new System.Func<MessageBoxResult>(() => Show(messageBoxText, caption, button, icon)));
			Window owner = ActiveWindow(app);
			return owner != null
				? System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon)
				: System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons)
		{
			Application app = Application.Current;
			if (app != null && !app.Dispatcher.CheckAccess())
				return (System.Windows.Forms.DialogResult)app.Dispatcher.Invoke(new System.Func<System.Windows.Forms.DialogResult>(() => Show(text, caption, buttons)));
			return System.Windows.Forms.MessageBox.Show(text, caption, buttons);
		}

		private static Window ActiveWindow(Application app)
		{
			if (app == null)
				return null;
			foreach (Window window in app.Windows)
				if (window.IsActive)
					return window;
			// Falls back to the main window only when it is visible; otherwise null, and the box
			// is shown without an owner.
			return app.MainWindow != null && app.MainWindow.IsVisible ? app.MainWindow : null;
		}
	}
}
