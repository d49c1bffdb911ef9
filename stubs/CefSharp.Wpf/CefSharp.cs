// STAND-IN for CefSharp (CefSharp.Wpf), the Chromium web browser control, which no package registry here
// serves. It is not Chromium: ChromiumWebBrowser renders no page. It shows the address it is given, raises
// FrameLoadEnd when an address is set (the event the callers wait for), keeps the zoom level, and lists the
// scripts it was asked to run. It has only the members that the program calls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public class CefSettings
    {
    }

    /// <summary>
    /// The global start and end of the browser engine.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(CefSettings settings)
        {
            IsInitialized = true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public interface IWpfWebBrowser : IDisposable
    {
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWpfWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Load()));

        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(ChromiumWebBrowser),
            new PropertyMetadata(0.0, (d, e) => ((ChromiumWebBrowser)d).ShowZoom()));

        public static readonly DependencyProperty WebBrowserProperty = DependencyProperty.Register("WebBrowser", typeof(IWpfWebBrowser), typeof(ChromiumWebBrowser));

        private readonly TextBlock _address = new TextBlock { Margin = new Thickness(4) };
        private readonly TextBlock _scripts = new TextBlock { Margin = new Thickness(4) };

        public ChromiumWebBrowser()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(_address);
            panel.Children.Add(_scripts);
            Content = panel;
            WebBrowser = this;
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// Chromium's zoom level: 0 is 100 %, each step is a factor of 1.2.
        /// </summary>
        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>
        /// The browser behind the control, for the view models that bind to it.
        /// </summary>
        public IWpfWebBrowser WebBrowser
        {
            get { return (IWpfWebBrowser)GetValue(WebBrowserProperty); }
            set { SetValue(WebBrowserProperty, value); }
        }

        private void Load()
        {
            _address.Text = Address;
            _scripts.Text = string.Empty;
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
        }

        private void ShowZoom()
        {
            LayoutTransform = new System.Windows.Media.ScaleTransform(Math.Pow(1.2, ZoomLevel), Math.Pow(1.2, ZoomLevel));
        }

        /// <summary>
        /// Runs a script in the page: the stand-in has no script engine and lists the script instead.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
            _scripts.Text += script + Environment.NewLine;
        }

        /// <summary>
        /// Evaluates a script in the page: without a page the result is JavaScript's undefined (null), as CefSharp gives it.
        /// </summary>
        public object EvaluateScript(string script)
        {
            ExecuteScriptAsync(script);
            return null;
        }

        public void Dispose()
        {
            FrameLoadEnd = null;
            Content = null;
        }
    }
}
