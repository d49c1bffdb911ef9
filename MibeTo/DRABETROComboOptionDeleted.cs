/*
 * Handler signature whose payload is an OptionDeletedEventArgs instance.
 */
namespace MibeTo
{
    public delegate void DRABETROComboOptionDeleted(object sender, OptionDeletedEventArgs e);
}
