/*
 * Handler signature whose payload is a ValueChangedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
}
