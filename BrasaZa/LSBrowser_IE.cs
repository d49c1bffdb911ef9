namespace BrasaZa
{
    /// <summary>
    /// The report browser on Internet Explorer (the WPF WebBrowser control), for where the Chrome browser cannot start.
    /// </summary>
    public class LSBrowser_IE : System.Windows.Controls.ContentControl, ILSBrowser
    {
        public static readonly System.Windows.DependencyProperty IsDocumentLoadedProperty =
            System.Windows.DependencyProperty.Register(
                "IsDocumentLoaded",
                typeof(bool),
                typeof(LSBrowser_IE),
                new System.Windows.PropertyMetadata(false));

        private System.Windows.Controls.WebBrowser _browser;

        public LSBrowser_IE()
        {
            _browser = new System.Windows.Controls.WebBrowser();
            _browser.LoadCompleted += (s, e) => IsDocumentLoaded = true;
            this.Content = _browser;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the document has loaded.
        /// </summary>
        public bool IsDocumentLoaded
        {
            get { return (bool)this.GetValue(IsDocumentLoadedProperty); }
            set { this.SetValue(IsDocumentLoadedProperty, value); }
        }

        public object Document
        {
            get { return _browser.Document; }
        }

        public void NavigateTo(string source)
        {
            // RelativeOrAbsolute lets a string without a scheme build a Uri instead of throwing
            // here.
            _browser.Navigate(new System.Uri(source, System.UriKind.RelativeOrAbsolute));
        }

        public void NavigateToString(string html)
        {
            _browser.NavigateToString(html);
        }

        public void InvokeScript(string scriptName)
        {
            if (string.IsNullOrEmpty(scriptName)) { return; }
            // WebBrowser.InvokeScript takes a function name, so every "()" is removed: "refresh()"
            // becomes "refresh".
            _browser.InvokeScript(scriptName.Trim().Replace("()", string.Empty));
        }

        /// <summary>
        /// Prints the displayed document through Internet Explorer's print dialog.
        /// </summary>
        public void Print()
        {
            // Document is null until a page has loaded, and then nothing prints. The true argument
            // asks for the print dialog.
            dynamic document = _browser.Document;
            if (document != null)
            {
                document.execCommand("Print", true, null);
            }
        }

        public void Dispose()
        {
            // Afterwards, members that use _browser throw on the null field.
            this.Content = null;
            if (_browser != null)
            {
                _browser.Dispose();
            }
            _browser = null;
        }
    }
}
