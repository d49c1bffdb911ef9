using System;
using System.ComponentModel;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A property event waiting in the events queue: the handler, the sender and the arguments.
    /// Two of them are equal when they would raise the same event, so the queue holds it once.
    /// </summary>
    public class EventQueueArgs
    {
        public Delegate eh;
        public object obj;
        public EventArgs args;

        public EventQueueArgs(Delegate eh, object obj, EventArgs args)
        {
            this.eh = eh;
            this.obj = obj;
            this.args = args;
        }

        /// <summary>
        /// Only property-changed and property-changing args carry a name. For any other args type
        /// the name is null, so two args of that same type count as equal.
        /// </summary>
        private string PropertyName
        {
            get
            {
                if (args is PropertyChangedEventArgs)
                    return (args as PropertyChangedEventArgs).PropertyName;
                if (args is PropertyChangingEventArgs)
                    return (args as PropertyChangingEventArgs).PropertyName;
                return null;
            }
        }

        public override bool Equals(object other)
        {
            EventQueueArgs e = other as EventQueueArgs;
            // The sender is compared by reference, so two distinct senders that are Equal stay as
            // separate entries. args must not be null.
            return e != null && Equals(eh, e.eh) && ReferenceEquals(obj, e.obj)
                && args.GetType() == e.args.GetType() && PropertyName == e.PropertyName;
        }

        public override int GetHashCode()
        {
            // Uses RuntimeHelpers.GetHashCode to agree with the ReferenceEquals in Equals,
            // ignoring any GetHashCode override on the sender.
            return (eh == null ? 0 : eh.GetHashCode())
                ^ (obj == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj) * 7)
                ^ (args.GetType().GetHashCode() * 13)
                ^ (PropertyName ?? "").GetHashCode();
        }
    }
}
