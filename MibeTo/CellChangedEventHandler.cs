/*
 * Handler signature whose payload is a CellChangedEventArgs instance.
 */
namespace MibeTo
{
   public delegate void CellChangedEventHandler(object sender, CellChangedEventArgs e);
}
