/*
 * Handler signature whose payload is an InvalidEntryEventArgs instance.
 */
namespace MibeTo
{
   public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);
}
