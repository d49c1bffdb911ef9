/*
 * Contract for types exposing one DeletePointEventHandler event.
 */
namespace MibeTo
{
    public interface IDeletePointEvent
    {
        event DeletePointEventHandler DeletePointEvent;
    }
}
