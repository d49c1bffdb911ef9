/*
 * Handler signature reusing the WPF input KeyEventArgs as its payload.
 */
using System.Windows.Input;

namespace MibeTo
{
    public delegate void KeyPressedEventHandler(object sender, KeyEventArgs e);

}
