namespace BrasaZa
{
    public class LSBrowser_Chrome : System.Windows.Controls.ContentControl, ILSBrowser
    {
        /// <summary>
        /// IsDocumentLoaded dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsDocumentLoadedProperty =
            System.Windows.DependencyProperty.Register(
                "IsDocumentLoaded",
                typeof(bool),
                typeof(LSBrowser_Chrome),
                new System.Windows.PropertyMetadata(false));

        private DRABETRO.ChromeBrowser.Views.MainView _browser;
        private string _lastNavigation;

        /// <summary>
        /// Initializes a new instance of the LSBrowser_Chrome class.
        /// </summary>
        public LSBrowser_Chrome()
        {
            // Binding CurrentWidth to ActualWidth makes every resize run OnCurrentWidthChange,
            // which reapplies the zoom scale.
            this.SetBinding(CurrentWidthProperty, new System.Windows.Data.Binding
            {
                Path = new System.Windows.PropertyPath("ActualWidth"),
                Source = this,
                Mode = System.Windows.Data.BindingMode.OneWay
            });

            _browser = new DRABETRO.ChromeBrowser.Views.MainView();
            // A dependency property may only be set on the control's thread, and BeginInvoke keeps
            // that true whichever thread raises FrameLoadEnd.
            _browser.PART_Browser.FrameLoadEnd += (s, e) => Dispatcher.BeginInvoke(new System.Action(() => IsDocumentLoaded = true));
            _browser.Margin = new System.Windows.Thickness(-5, 0, -5, -10);

            this.Content = _browser;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the document has loaded.
        /// </summary>
        public bool IsDocumentLoaded
        {
            get { return (bool) this.GetValue(IsDocumentLoadedProperty); }
            set { this.SetValue(IsDocumentLoadedProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty CurrentWidthProperty =
            System.Windows.DependencyProperty.Register(nameof(CurrentWidth), typeof(double), typeof(LSBrowser_Chrome),
                new System.Windows.FrameworkPropertyMetadata(0.0, System.Windows.FrameworkPropertyMetadataOptions.None, OnCurrentWidthChanged));

        public double CurrentWidth
        {
            get => (double)GetValue(CurrentWidthProperty);
            set => SetValue(CurrentWidthProperty, value);
        }

        private static void OnCurrentWidthChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) => ((LSBrowser_Chrome)d).OnCurrentWidthChange(e);

        public void OnCurrentWidthChange(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Scales by the inverse of the main window's Zoom property, found by reflection, so a
            // Zoom of 1.25 gives 0.8. A window without Zoom uses 1, and a Zoom that is not a
            // double throws InvalidCastException.
            System.Windows.Window mainWin = System.Windows.Application.Current.MainWindow;
            double zoomRate = 1;
            System.Reflection.PropertyInfo pi = mainWin.GetType().GetProperty("Zoom");
            if (pi != null)
            {
                zoomRate = (double)pi.GetValue(mainWin, null);
            }

            var transform = new System.Windows.Media.ScaleTransform(1 / zoomRate, 1 / zoomRate);
            // Once frozen, the transform cannot change and can be read from other threads.
            if (transform.CanFreeze)
            {
                transform.Freeze();
            }

            this.LayoutTransform = transform;
        }

        /// <summary>
        /// Gets or sets the WebBrowser ZoomLevel property.
        /// </summary>
        public double ZoomLevel
        {
            get { return _browser.ZoomLevel; }
            set { _browser.ZoomLevel = value; }
        }
        public object Document
        {
            // Always null: this browser exposes no document object.
            get { return null; }
        }

        /// <summary>
        /// Navigates to the specified content within the source URL.
        /// </summary>
        /// <param name="source">The URL to navigate to.</param>
        public void NavigateTo(string source)
        {
            _lastNavigation = source;
            _browser.NavigateTo(_lastNavigation);
        }

        /// <summary>
        /// Navigates to the HTML content represented by the string.
        /// </summary>
        /// <param name="html">The HTML content to navigate to.</param>
        public void NavigateToString(string html)
        {
            // The name is the first five hex digits of a new GUID, about a million possible names,
            // and an existing file of that name is overwritten. A null TempReportPath throws in
            // Path.Combine.
            var path = System.IO.Path.Combine(AppGlobal.Browsers.TempReportPath, $"{System.Guid.NewGuid().ToString().Substring(0, 5)}.html");
            using (var sw = new System.IO.StreamWriter(path))
            {
                sw.Write(html);
            }

            _lastNavigation = "file://" + path;
            _browser.NavigateTo(_lastNavigation);
        }

                /// <summary>
        /// Invokes a JavaScript script.
        /// </summary>
        /// <param name="script">The name of the script to invoke.</param>
        public void InvokeScript(string script)
        {
            if (string.IsNullOrEmpty(script)) { return; }
            script = script.Trim();
            // Turns a bare function name into a call, so "refresh" becomes "refresh()".
            if (!script.EndsWith("()"))
            {
                script += "()";
            }
            _browser.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Prints the displayed document.
        /// </summary>
        public void Print()
        {
            // Escaping quotes keeps the address as one quoted argument to PrintHTML.
            string address = (_browser.Address ?? string.Empty).Replace("\"", "%22");
            System.Diagnostics.Process.Start("rundll32.exe", "mshtml.dll,PrintHTML \"" + address + "\"");
        }

        /// <summary>
        /// Cleanup when the control is disposed.
        /// </summary>
        public void Dispose()
        {
            // Afterwards, members that use _browser throw; a second call only clears Content
            // again.
            this.Content = null;
            if (_browser != null)
            {
                _browser.Dispose();
            }
            _browser = null;
        }
    }
}
