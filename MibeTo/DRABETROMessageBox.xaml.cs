/*
 * Shows a modal yes/no dialog and records the answer. Show logs the title and message, fills
 * Title, Message and ShowThisAgainVisible, then blocks in ShowDialog. The Yes or No handler sets
 * Result and closes the window, after which the caller reads Result and ShowAgain.
 */
using System;
using System.Windows;

namespace MibeTo
{
    /// <summary>
    /// Interaction logic for DRABETROMessageBox.xaml
    /// </summary>
    public partial class DRABETROMessageBox : Window
    {
        //  https://msdn.microsoft.com/en-us/library/ms771573.aspx

        public DRABETROMessageBox()
        {
            InitializeComponent();
        }

        #region //public properties

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(DRABETROMessageBox), new UIPropertyMetadata(null));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Defaults to true, but Show overwrites it with its showAgain argument on every call.
        /// </summary>
        public static readonly DependencyProperty ShowThisAgainVisibleProperty = DependencyProperty.Register("ShowThisAgainVisible", typeof(bool), typeof(DRABETROMessageBox), new UIPropertyMetadata(true));
        public bool ShowThisAgainVisible
        {
            get { return (bool)GetValue(ShowThisAgainVisibleProperty); }
            set { SetValue(ShowThisAgainVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to true, and nothing in this class writes it.
        /// </summary>
        public static readonly DependencyProperty ShowAgainProperty = DependencyProperty.Register("ShowAgain", typeof(bool), typeof(DRABETROMessageBox), new UIPropertyMetadata(true));
        public bool ShowAgain
        {
            get { return (bool)GetValue(ShowAgainProperty); }
            set { SetValue(ShowAgainProperty, value); }
        }

        /// <summary>
        /// Stays at MessageBoxResult.None if the window closes without Yes or No being clicked.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        #endregion //public properties

        public void Show(string message, string title, bool showAgain)
        {
            // The text is built inside a lambda, so the log call decides when to format it.
            Converter.WriteToLog(() => $"{title} \n {message}");
            Title = title;
            Message = message;
            ShowThisAgainVisible = showAgain;
            // Blocks until Close runs, so Result is already set when Show returns.
            ShowDialog();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => $"{this}.Yes clicked");
            // Must come before Close, because closing ends ShowDialog and the caller reads Result
            // straight away.
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => $"{this}.No clicked");
            Result = MessageBoxResult.No;
            Close();
        }
    }
}
