/*
 * Handler signature whose payload is a ColorChangedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs e);
}
