/*
 * Collects a user name and password in a dialog. IsCancelled starts true and only the button
 * handler clears it before closing, so closing the window any other way leaves it set.
 */
using System;
using System.Windows;

namespace ProValPlugin
{
    /// <summary>
    /// Interaction logic for CatalystCredentialsWindow.xaml
    /// </summary>
    public partial class CatalystCredentialsWindow : Window
    {
        public Boolean IsCancelled = true;

        public CatalystCredentialsWindow()
        {
            InitializeComponent();
        }

        public String Username
        {
            get { return PART_UserName.Text; }
        }

        public String Password
        {
            get { return PART_Password.Password; }
        }

        private void Button_Click(Object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            Close();
        }
    }
}
