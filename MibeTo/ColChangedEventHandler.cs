/*
 * Declares matching changed and changing handler signatures sharing ColChangeEventArgs.
 */
namespace MibeTo
{
   public delegate void ColChangedEventHandler(object sender, ColChangeEventArgs e);
   public delegate void ColChangingEventHandler(object sender, ColChangeEventArgs e);
}
