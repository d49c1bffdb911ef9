namespace Landscape
{
    /// <summary>
    /// The running program as its property pages reach it: Application.App is the main window.
    /// </summary>
    public static class Application
    {
        public static AppWindow App
        {
            // Null when no WPF application is running or its main window is not an AppWindow.
            get { return System.Windows.Application.Current == null ? null : System.Windows.Application.Current.MainWindow as AppWindow; }
        }
    }
}
