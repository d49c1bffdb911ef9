/*
 * Handler signature whose payload is a DRABETROSheetHeaderClickEventArgs instance.
 */
namespace MibeTo
{
   public delegate void DRABETROSheetHeaderClickEventHandler(object sender, DRABETROSheetHeaderClickEventArgs e);
}
