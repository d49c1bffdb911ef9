/*
 * Handler signature whose payload is a DRABETROSheetKeyPressedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void DRABETROSheetKeyPressedEventHandler(object sender, DRABETROSheetKeyPressedEventArgs e);
}
