using System;
using System.Windows;
using System.Windows.Controls;
using SelleRia;

namespace ProValPlugin
{
    /// <summary>
    /// The close button of an appraisal's tab (the host shows it in the tab's header). Clicked, it asks what becomes
    /// of the changes (save, discard or keep editing), keeps the answer in Choice and raises Close; the tab's
    /// ProValWindow acts on the Choice.
    /// </summary>
    public class wCloseAppraisal : UserControl, MibeTo.ICloseButton
    {
        public static readonly DependencyProperty AppraisalNameProperty = DependencyProperty.Register("AppraisalName", typeof(string), typeof(wCloseAppraisal));

        public wCloseAppraisal()
        {
            var button = new Button { Content = "X", ToolTip = "Close".LocalisedWithComment("Tooltip") };
            button.Click += (s, e) => AskAndClose();
            Content = button;
            // Choice reads Save until the button is clicked, so anything that reads it before a
            // click sees Save.
            Choice = ExitOption.Save;
        }

        public event EventHandler Close;

        public string AppraisalName
        {
            get { return (string)GetValue(AppraisalNameProperty); }
            set { SetValue(AppraisalNameProperty, value); }
        }

        /// <summary>
        /// The database can be reached, so the appraisal can be saved.
        /// </summary>
        public bool IsServerAvailable { get; set; }

        /// <summary>
        /// The appraisal may be saved (not read-only).
        /// </summary>
        public bool IsSavable { get; set; }

        /// <summary>
        /// The appraisal stays locked when the tab closes (it was locked by this user before it was opened).
        /// </summary>
        public bool KeepLocked { get; set; }

        /// <summary>
        /// What the user chose to do with the changes.
        /// </summary>
        public ExitOption Choice { get; set; }

        /// <summary>
        /// The host shows the button when it puts it in the tab's header.
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Asks what becomes of the changes and closes the tab, unless the user goes on editing.
        /// </summary>
        private void AskAndClose()
        {
            // The read-only check comes first, so a read-only appraisal closes without any
            // question, even when the server is down.
            if (!IsSavable)
                Choice = ExitOption.Discard;
            else if (!IsServerAvailable)
                Choice = LandscapeHelper.International.MessageBox.Show(
                    string.Format("The server is not available: the changes to {0} cannot be saved. Close it without saving?".LocalisedWithComment("Message Box"), AppraisalName),
                    "Close appraisal".LocalisedWithComment("Message Box"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes
                    ? ExitOption.Discard : ExitOption.Cancel;
            else
            {
                switch (LandscapeHelper.International.MessageBox.Show(
                    string.Format("Save the changes to {0}?".LocalisedWithComment("Message Box"), AppraisalName),
                    "Close appraisal".LocalisedWithComment("Message Box"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:
                        Choice = ExitOption.Save;
                        break;
                    case MessageBoxResult.No:
                        Choice = ExitOption.Discard;
                        break;
                    // Cancel, or closing the message box any other way, means the user goes on
                    // editing.
                    default:
                        Choice = ExitOption.Cancel;
                        break;
                }
            }

            // On Cancel no Close is raised, so the tab stays open and Choice holds Cancel until
            // the next click. Without any handler, nothing happens.
            if (Choice != ExitOption.Cancel)
                Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
