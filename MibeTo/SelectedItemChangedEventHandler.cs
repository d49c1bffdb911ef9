/*
 * Handler signature whose payload is a SelectedItemChangedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
}
