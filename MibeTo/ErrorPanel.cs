using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MibeTo
{
    /// <summary>
    /// A message for the status bar: a header in red over its content.
    /// </summary>
    public class ErrorPanel : HeaderedContentControl
    {
        public ErrorPanel()
        {
            Foreground = Brushes.DarkRed;
            Padding = new Thickness(4);
        }

        /// <summary>
        /// The message over the error that caused it.
        /// </summary>
        public ErrorPanel(string message, System.Exception error) : this()
        {
            Header = message;
            // A null error leaves the content empty. Only the exception's own Message is shown.
            Content = error?.Message;
        }
    }
}
