/*
 * Contract exposing SizeHasChangedEvent with the WPF SizeChangedEventArgs payload.
 */
namespace MibeTo
{
    public interface ISizeChangedEvent
    {
        event SizeChangedEventHandler SizeHasChangedEvent;
    }
}
