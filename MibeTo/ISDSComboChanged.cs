/*
 * Contract for types exposing one DRABETROComboChanged event.
 */
namespace MibeTo
{
    public interface ISDSComboChanged
    {
        event DRABETROComboChanged DRABETROComboChanged;
    }
}
