/*
 * Handler signature carrying PointEventArgs, used by the IDeletePointEvent event.
 */
namespace MibeTo
{
    public delegate void DeletePointEventHandler(object sender, PointEventArgs e);
}
