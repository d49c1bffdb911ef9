/*
 * Declares matching changed and changing handler signatures sharing RowChangeEventArgs.
 */
namespace MibeTo
{
   public delegate void RowChangedEventHandler(object sender, RowChangeEventArgs e);
   public delegate void RowChangingEventHandler(object sender, RowChangeEventArgs e);
}
