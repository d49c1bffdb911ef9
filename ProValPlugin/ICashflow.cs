/*
 * Exposes a single event, CashflowItemChanged, typed by the ItemChanged delegate.
 */
using MibeTo;

namespace ProValPlugin
{
    public interface ICashflow
    {
        event ItemChanged CashflowItemChanged;
    }
}
