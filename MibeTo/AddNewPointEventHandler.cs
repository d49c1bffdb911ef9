/*
 * Handler signature carrying PointEventArgs, used by the IAddNewPointEvent event.
 */
namespace MibeTo
{
    public delegate void AddNewPointEventHandler(object sender, PointEventArgs e);
}
