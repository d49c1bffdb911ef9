/*
 * Hosts an embedded browser control and, once the control has loaded, sends it to the URL the
 * import item builds from the stored user name and password. The constructor picks LSBrowser_IE
 * when the global browser type is IE and LSBrowser_Chrome otherwise, then places it in
 * PART_Browser. Callers can poll IsDocumentLoaded to see whether the current navigation has
 * finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProValPlugin
{
    /// <summary>
    /// Interaction logic for CatalystBrowser.xaml
    /// </summary>
    public partial class CatalystBrowser : UserControl
    {
        private BrasaZa.ILSBrowser _browser;
        private String _username;
        private String _password;
        private CatalystImportItem _item;

        public CatalystBrowser(String username, String password, CatalystImportItem item)
        {
            InitializeComponent();

            _username = username;
            _password = password;
            _item = item;

            if (AppGlobal.Browsers.BrowserType == AppGlobal.BrowserTypes.IE)
                _browser = new BrasaZa.LSBrowser_IE();
            else
                _browser = new BrasaZa.LSBrowser_Chrome();

            PART_Browser.Content = _browser;

            Loaded += CatalystBrowser_Loaded;
        }

        private void CatalystBrowser_Loaded(Object sender, RoutedEventArgs e)
        {
            NavigateTo(_item.GetUrl(_username, _password));
        }

        public bool IsDocumentLoaded
        {
            get { return _browser.IsDocumentLoaded; }
        }

        public void NavigateTo(String url)
        {
            // The flag is cleared before either navigation, so IsDocumentLoaded reports false
            // until it is set again.
            _browser.IsDocumentLoaded = false;
            _browser.NavigateTo("about:blank");
            _browser.NavigateTo(url);
        }
    }
}
