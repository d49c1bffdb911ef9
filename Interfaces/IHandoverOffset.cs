/*
 * Handover timing, given both as an integer offset and as a date.
 */
using System;

namespace Interfaces
{
    public interface IHandoverOffset
    {
        int GetHandoverOffset();
        DateTime GetHandoverDate();
    }
}
