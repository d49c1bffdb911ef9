/*
 * Carries the data for a lock-related event: the appraisal object it concerns, a Handled flag and
 * an optional parent value, all set once by the constructor. Only Handled can change afterwards,
 * so a handler can mark the event as dealt with and the raiser can read that back.
 */
namespace Landscape.Plugin
{
    using System;

    public class LockEventArgs : EventArgs
    {
        private Object _Appraisal;
        private Boolean _Handled;
        private Boolean? _ParentValue;

        public LockEventArgs(Object appraisal, Boolean handled, Boolean? parentvalue)
        {
            _Appraisal = appraisal;
            _Handled = handled;
            _ParentValue = parentvalue;
        }

        public virtual Object Appraisal
        {
            get
            {
                return _Appraisal;
            }
        }

        /// <summary>
        /// The only writable value here, so it is the channel back from handlers to whoever raised
        /// the event.
        /// </summary>
        public virtual Boolean Handled
        {
            get
            {
                return _Handled;
            }
            set
            {
                _Handled = value;
            }
        }

        public virtual Boolean? ParentValue
        {
            get
            {
                return _ParentValue;
            }
        }
    }
}
