/*
 * Handler signature whose payload is a DateSelectionChangedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);
}
