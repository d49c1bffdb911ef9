/*
 * Handler signature using the WPF SizeChangedEventArgs from System.Windows as payload.
 */
using System.Windows;

namespace MibeTo
{
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
}
