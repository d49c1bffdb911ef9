using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace ProValPlugin
{
    /// <summary>
    /// A textbox built to be used in a cashflow. 
    /// </summary>
    public class CFTextBox : MibeTo.DRABETROTextBox
    {
        #region Constructors

        public CFTextBox()
            : base()
        {
        }

        #endregion
        #region Properties
        #endregion
        #region Functions
        #endregion
        #region Events

        private void CFTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }
        public override void ValueUpdated()
        {
            if (Tag is ProValLS.BusinessRules.cDevCashflowItemColumn) // Only do this on the Dev. Cashflows
            {
                if (_PreviousText != null)
                {
                    // Currency symbols and thousands separators are stripped before parsing, so
                    // "£1,250.50" becomes "1250.50"; text that still fails to parse gives 0.
                    string PrevValueString = _PreviousText.Replace("£", string.Empty).Replace("€", string.Empty).Replace("$", string.Empty).Replace(",", string.Empty);
                    decimal PrevValue;
                    decimal.TryParse(PrevValueString, out PrevValue);
                }

                // The current text is kept for the next update. It is only recorded for
                // development cashflow columns, and the first call finds it null.
                _PreviousText = Text;
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Must schedule a call to SelectAll(), because otherwise it minds the native deselection behaviour
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(SelectAllText));
        }
        /// <summary>
        /// Sleep thread for a bit (fix bug with single clicking in cell editing the user 
        /// only intended to select into and then select all text.)
        /// </summary>
        private void SelectAllText()
        {
            // This runs on the dispatcher thread, so the 100 ms pause holds the UI before all text
            // is selected.
            Thread.Sleep(100);
            SelectAll();
        }

        #endregion
    }
}
