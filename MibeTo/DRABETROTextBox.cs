using System.Windows.Controls;
using System.Windows.Input;

namespace MibeTo
{
    /// <summary>
    /// A text box that calls ValueUpdated when its text is committed (Enter or leaving the box) and
    /// remembers the text it had before.
    /// </summary>
    public class DRABETROTextBox : TextBox
    {
        /// <summary>
        /// Starts null, so the first commit calls ValueUpdated even while the text is still empty.
        /// </summary>
        protected string _PreviousText;

        /// <summary>
        /// The text was committed; _PreviousText still holds the text before it.
        /// </summary>
        public virtual void ValueUpdated()
        {
            _PreviousText = Text;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Unchanged text is not committed again, so pressing Enter twice calls ValueUpdated
            // once, and leaving the box afterwards calls nothing.
            if (e.Key == Key.Enter && Text != _PreviousText)
                ValueUpdated();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (Text != _PreviousText)
                ValueUpdated();
        }
    }
}
