/*
 * Implements a WPF file-open dialog whose picker (ofd) sits beside a preview pane hosting either
 * an Internet Explorer or a Chrome-based browser control. Every change to FileSelected goes
 * through OnFileSelectedChange. Zip archives are unpacked and their "forhumans" file is shown. XML
 * and .sdsappraisal files are run through the XSL loaded at construction and shown as HTML.
 * Anything else is treated as a folder to expand, and the preview is hidden. Window position, size
 * and the last selection are saved by LocalSettings to a per-user, per-assembly isolated-storage
 * file when the window closes, and restored in the constructor.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Xsl;

using BrasaZa;

using Theme.Controls;

namespace MibeTo
{
    /// <summary>
    /// Interaction logic for DRABETROOpenFileDialog.xaml
    /// </summary>
    public partial class DRABETROOpenFileDialog : RootWindow
    {
        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.Register(nameof(FileType), typeof(List<string>), typeof(DRABETROOpenFileDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty FileSelectedProperty = DependencyProperty.Register(nameof(FileSelected), typeof(string), typeof(DRABETROOpenFileDialog), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, OnFileSelectedChanged));

        /// <summary>
        /// Holds window geometry plus the last selection, stored as plain "Name=value" text lines
        /// rather than JSON or XML.
        /// </summary>
        private class LocalSettings
        {
            public double Width { get; set; }

            public double Height { get; set; }

            public double Top { get; set; }

            public double Left { get; set; }

            public string InitialDirectory { get; set; }

            /// <summary>
            /// Opens "savedialog.settings" with OpenOrCreate so the file always exists, then reads
            /// the stream's non-public m_FullPath field to get a real disk path. The using blocks
            /// dispose the isolated stream before the path is returned, so the file is not held
            /// open when StreamWriter or StreamReader opens it.
            /// </summary>
            private static string pathToSettings
            {
                get
                {
                    using (var isol = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                    using (var fStream = new IsolatedStorageFileStream("savedialog.settings", FileMode.OpenOrCreate, isol))
                    {
                        FieldInfo fi = fStream.GetType().GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance);
                        string fullPath = fi.GetValue(fStream).ToString();

                        return fullPath;
                    }
                }
            }

            /// <summary>
            /// Writes one line per public property, for example "Width=800" or
            /// "InitialDirectory=C:\Data", overwriting the previous contents.
            /// </summary>
            public void Serialise()
            {
                    var o = new StringBuilder();

                    foreach (var p in this.GetType().GetProperties())
                    {
                        o.AppendLine($"{p.Name}={p.GetValue(this)}");
                    }

                    using (var file = new StreamWriter(pathToSettings))
                    {
                        file.Write(o.ToString());
                    }

                
            }

            /// <summary>
            /// Returns null when no line splits into exactly two parts, as with the freshly created
            /// empty file. A value that itself contains '=' splits into three parts and is skipped.
            /// Unknown names are ignored.
            /// </summary>
            public static LocalSettings Deserialise()
            {
                LocalSettings ret = null;
                Type t = typeof(LocalSettings);

                using (var file = new StreamReader(pathToSettings))
                {
                    while (file.EndOfStream == false)
                    {
                        var line = file.ReadLine().Split('=');

                        if (line.Length == 2)
                        {
                            if (ret == null) ret = new LocalSettings();

                            var p = t.GetProperty(line[0]);

                            if (p != null)
                            {
                                // Convert.ChangeType turns the text back into the property's type,
                                // so "800" becomes the double 800.0 for Width.
                                p.SetValue(ret, Convert.ChangeType(line[1], p.PropertyType));
                            }
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Mirrors DialogResult, true only after OK is clicked.
        /// </summary>
        public bool OK = false;

        System.Xml.Xsl.XslCompiledTransform xsl;
        ILSBrowser _browser;
        public DRABETROOpenFileDialog()
        {
            InitializeComponent();

            DataContext = this;

            // Chrome starts zoomed out at -1.5. The zoom buttons change it only for that browser
            // type.
            if (AppGlobal.Browsers.BrowserType == AppGlobal.BrowserTypes.BT_InternetExplorer)
            {
                _browser = new LSBrowser_IE();
            }
            else
            {
                _browser = new LSBrowser_Chrome()
                {
                    ZoomLevel = -1.5
                };
            }

            browserControl.Content = _browser;


            xsl = new XslCompiledTransform();

            var asm = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);

            // If the stylesheet fails to load, the failure is passed to the debug helper and
            // construction continues, so later XML previews rely on xsl in whatever state Load
            // left it.
            try
            {
                xsl.Load(System.IO.Path.Combine(asm, @"ProValLS.xsl"));
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnlyBase.Break(ex);
            }

            // This step must come after InitializeComponent, the browser setup and the XSL load.
            // Assigning FileSelected below fires OnFileSelectedChange at once, and that method
            // uses ofd, browser, _browser and xsl.
            var ls = LocalSettings.Deserialise();

            if (ls != null)
            {
                this.Top = ls.Top;
                this.Left = ls.Left;
                this.Width = ls.Width;
                this.Height = ls.Height;
                // The saved value is the last selection, not the InitialDirectory property, so
                // reopening the dialog previews or expands whatever was selected last time.
                FileSelected = ls.InitialDirectory;
            }

            this.Owner = Application.Current.MainWindow;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Settings are written after the base handler runs, even if e.Cancel was set and the
            // window stays open.
            base.OnClosing(e);

            new LocalSettings
            {
                Top = this.Top,
                Left = this.Left,
                Width = this.Width,
                Height = this.Height,
                InitialDirectory = FileSelected
            }.Serialise();

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => $"{this}.CancelButton clicked");

            OK = false;
            DialogResult = false;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => $"{this}.OKButton clicked");

            OK = true;
            DialogResult = true;
            Close();
        }

        private void SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Forwards the picker's selection into the dependency property, which triggers the
            // preview logic.
            FileSelected = e.File;
        }

        public List<string> FileType
        {
            get { return (List<string>)GetValue(FileTypeProperty); }
            set { SetValue(FileTypeProperty, value); }
        }

        public string FileSelected
        {
            get { return (string)GetValue(FileSelectedProperty); }
            set { SetValue(FileSelectedProperty, value); }
        }

        private static void OnFileSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DRABETROOpenFileDialog)d;
            ctrl.OnFileSelectedChange();
        }

        public void OnFileSelectedChange()
        {
            // StartsWith means any extension beginning ".zip" takes this branch. An empty path has
            // an empty extension and falls through to the folder branch.
            if (Path.GetExtension(FileSelected).ToLower().StartsWith(".zip"))
            {
                var files = LandscapeHelper.ZipHelper.UnzipFiles(FileSelected);

                // Each extracted file named "forhumans" (any case, any extension) is navigated to,
                // so if several match, the last one stays shown.
                foreach (var file in files)
                {
                    FileInfo fi = new FileInfo(file);

                    if (Path.GetFileNameWithoutExtension(fi.Name).Equals("forhumans", StringComparison.InvariantCultureIgnoreCase))
                    {
                        browser.Visibility = Visibility.Visible;
                        _browser.NavigateTo(file.ToString());
                    }
                }
            }
            else if (Path.GetExtension(FileSelected).ToLower().EndsWith(".xml") ||
                    Path.GetExtension(FileSelected).ToLower().EndsWith(".sdsappraisal"))
            {
                try
                {
                    browser.Visibility = Visibility.Visible;


                    // using StreamReader for proper UTF-8 handling
                    string inputXML;
                    using (var reader = new StreamReader(FileSelected))
                    {
                        inputXML = reader.ReadToEnd();
                    }

                    if (!string.IsNullOrEmpty(inputXML))
                    {
                        // The file may contain a bare ampersand, which would break the XML
                        inputXML = inputXML.Replace(" & ", " &amp; ");
                    }

                    var result = Tools.XslTransformer.Transform(inputXML, xsl);
                    _browser.NavigateToString(result);
                }
                catch (Exception ex)
                {
                    // On any read or transform error, the exception is logged and the preview is
                    // hidden instead of showing stale content.
                    Converter.WriteToLog(() => $"{ex}");

                    browser.Visibility = Visibility.Collapsed;
                    LandscapeHelper.DebugOnlyBase.Break();
                }
            }
            else
            {
                // Non-previewable paths are handed to the picker, which expands them as folders.
                ofd.ExpandFolder(FileSelected, true);
                browser.Visibility = Visibility.Collapsed;
            }
        }

        public string InitialDirectory
        {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        public static readonly DependencyProperty InitialDirectoryProperty = DependencyProperty.Register(nameof(InitialDirectory), typeof(string), typeof(DRABETROOpenFileDialog), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnInitialDirectoryChanged));

        private static void OnInitialDirectoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DRABETROOpenFileDialog)d;
            ctrl.OnInitialDirectoryChange(e);
        }

        public void OnInitialDirectoryChange(DependencyPropertyChangedEventArgs e)
        {
            // Passes the value straight through to the picker. This property is separate from the
            // directory that LocalSettings saves.
            ofd.InitialDirectory = this.InitialDirectory;
        }

        private void fs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Return pushes the typed text to its binding source at once instead of
                // waiting for focus to leave. Moving focus to the picker and marking the event
                // handled stops the key from being processed any further.
                var be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                be?.UpdateSource();

                ofd.Focus();
                e.Handled = true;
            }
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (_browser is LSBrowser_Chrome c)
            {
                // Each click changes the zoom by 0.2, so one zoom-in from the starting -1.5 gives
                // -1.3.
                c.ZoomLevel += 0.2;
            }
        }
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (_browser is LSBrowser_Chrome c)
            {
                c.ZoomLevel -= 0.2;
            }
        }
    }
}
