using System;
using System.Windows;

namespace ProValPlugin
{
    /// <summary>
    /// Asks for the text of the e-mail that sends an appraisal to support.
    /// </summary>
    public partial class wSendToDrabetroForSupport : Window
    {
        /// <summary>
        /// Stays true unless Send was clicked, so closing the window any other way counts as
        /// cancelling.
        /// </summary>
        public Boolean IsCancelled = true;

        public wSendToDrabetroForSupport()
        {
            InitializeComponent();
        }

        public String BodyText
        {
            get { return PART_Body.Text; }
            set { PART_Body.Text = value; }
        }

        private void Send_Click(Object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            Close();
        }
    }
}
