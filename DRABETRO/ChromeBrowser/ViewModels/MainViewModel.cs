using CefSharp;
using DRABETRO.ChromeBrowser.Mvvm;
using System.ComponentModel;

namespace DRABETRO.ChromeBrowser.ViewModels
{
    /// <summary>
    /// The view model of MainView: holds the browser of the view (bound from MainView.xaml) so that it can be disposed.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private IWpfWebBrowser webBrowser;

        public event PropertyChangedEventHandler PropertyChanged;

        public IWpfWebBrowser WebBrowser
        {
            get { return webBrowser; }
            // The lambda, not a string literal, names the property for ChangeAndNotify.
            set { PropertyChanged.ChangeAndNotify(ref webBrowser, value, () => WebBrowser); }
        }
    }
}
