/*
 * Handler signature whose payload is an ItemChangedEventArgs instance.
 */
namespace MibeTo
{
   public delegate void ItemChanged(object sender, ItemChangedEventArgs e);
}
