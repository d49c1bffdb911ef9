/*
 * Contract for types exposing one PointChangedEventHandler event.
 */
namespace MibeTo
{
    public interface IPointChangedEvent
    {
        event PointChangedEventHandler PointChangedEvent;
    }
}
