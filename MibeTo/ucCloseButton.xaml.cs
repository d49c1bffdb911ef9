/*
 * A user control that turns a click on its close button into a Close event, raised with the
 * control itself as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace MibeTo
{
    public partial class ucCloseButton : UserControl, ICloseButton
    {

        public ucCloseButton()
        {
            InitializeComponent();
        }

        public event EventHandler Close;
        private void OnClose()
        {
            // Raising is skipped when no handler is subscribed, because invoking a null delegate
            // would throw.
            if (Close != null)
                Close(this, new EventArgs());
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.OnClose();
        }

        public void Show()
        {
        }
    }

}
