/*
 * Handler signature carrying PointEventArgs, used by the IPointChangedEvent event.
 */
namespace MibeTo
{
    public delegate void PointChangedEventHandler(object sender, PointEventArgs e);
}
