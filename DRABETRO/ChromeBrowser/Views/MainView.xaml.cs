/*
 * A WPF user control that wraps the PART_Browser CefSharp element, exposes its address, zoom and
 * script calls, and uses a MainViewModel as its data context. NavigateTo saves the UI dispatcher
 * and hooks FrameLoadEnd before it sets the address, so each finished frame load nudges the zoom
 * on the UI thread to force a repaint. Dispose releases the view model's browser.
 */
using CefSharp;

using DRABETRO.ChromeBrowser.ViewModels;

using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DRABETRO.ChromeBrowser.Views
{
    public partial class MainView : UserControl, IDisposable
    {
        MainViewModel MVM;
        Dispatcher main;

        public MainView()
        {
            InitializeComponent();
            MVM = new MainViewModel();
            this.DataContext = MVM;
        }

        void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // The event may arrive off the WPF thread, so the repaint goes through the dispatcher
            // that NavigateTo saves before attaching this handler.
            main.Invoke(new Action(() => {

                // force repaint
                resetzoom();

            }));
        }

        void resetzoom()
        {
            // Adding 0.1 and then removing it leaves the zoom effectively unchanged but makes the
            // browser redraw.
            PART_Browser.ZoomLevel += 0.1;
            PART_Browser.ZoomLevel -= 0.1;
        }

        public string Address 
        {
            get
            {
                return PART_Browser.Address;
            }
            set
            {
                PART_Browser.Address = value;
            }
        }

        public double ZoomLevel 
        {
            get
            {
                return PART_Browser.ZoomLevel;
            }
            set
            {
                PART_Browser.ZoomLevel = value;
            }
        }

        public void NavigateTo(string source)
        {
            try
            {
                // keep dispatcher of main thread
                main = this.Dispatcher;

                if(PART_Browser.WebBrowser != null)
                {
                    // Removing the handler before adding it keeps repeated NavigateTo calls from
                    // attaching it more than once.
                    PART_Browser.WebBrowser.FrameLoadEnd -= WebBrowser_FrameLoadEnd;
                    PART_Browser.WebBrowser.FrameLoadEnd += WebBrowser_FrameLoadEnd;
                }
            }
            catch (Exception)
            {
            }

            // navigate
            PART_Browser.Address = source;
        }

        public void ExecuteScriptAsync(string script)
        {
            PART_Browser.ExecuteScriptAsync(script);
        }

        public object EvaluateScript(string script)
        {
            return PART_Browser.EvaluateScript(script);
        }

        public void Dispose()
        {
            try
            {
                if (MVM != null && MVM.WebBrowser != null)
                    MVM.WebBrowser.Dispose();

                MVM = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
