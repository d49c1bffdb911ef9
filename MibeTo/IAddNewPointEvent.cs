/*
 * Contract for types exposing one AddNewPointEventHandler event.
 */
namespace MibeTo
{
    public interface IAddNewPointEvent
    {
        event AddNewPointEventHandler AddNewPointEvent;
    }
}
