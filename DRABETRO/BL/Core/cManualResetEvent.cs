/*
 * Thin wrapper around ManualResetEvent, starting unsignalled unless told otherwise.
 */
using System.Threading;

namespace DRABETRO.BL.Core
{
    public class cManualResetEvent
    {
        private ManualResetEvent _event;

        public cManualResetEvent()
            : this(false)
        {
        }

        public cManualResetEvent(bool initialState)
        {
            _event = new ManualResetEvent(initialState);
        }

        public bool Set()
        {

            return _event.Set();
        }

        public bool Reset()
        {
            return _event.Reset();
        }

        public bool WaitOne()
        {
            return _event.WaitOne();
        }

        /// <summary>
        /// Returns false when the timeout elapses before the event is set. Once Set, every waiter
        /// is released, and later waits return at once until Reset.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout)
        {
            return _event.WaitOne(millisecondsTimeout);
        }

    }
}
