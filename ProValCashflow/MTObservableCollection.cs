/*
 * An ObservableCollection that calls each CollectionChanged handler on the thread of its target
 * when that target is a WPF DispatcherObject. Handlers whose target is on another thread are
 * queued at DataBind priority; all other handlers are called directly. Dispose disposes the items
 * and empties the collection.
 */
using System;
using System.Windows.Threading;

namespace ProValCashflow
{
    public class MTObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> ,System.IDisposable
    {
        public override event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Disposes each item that is IDisposable, then Clear raises a Reset to the handlers.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var i in this)
            {
                if (i is System.IDisposable)
                {
                    (i as System.IDisposable).Dispose();
                }
            }
            Clear();
        }
        /// <summary>
        /// The dispatch choice is made per handler, so in one change a handler on the UI thread and
        /// a handler elsewhere can each run on their own thread.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs)
        {
            System.Collections.Specialized.NotifyCollectionChangedEventHandler eventHandler = this.CollectionChanged;
            if (eventHandler != null)
            {
                Delegate[] delegates = eventHandler.GetInvocationList();
                foreach (System.Collections.Specialized.NotifyCollectionChangedEventHandler handler in delegates)
                {
                    InvokeCollectionChanged(eventArgs, handler);
                }
            }
        }

        private void InvokeCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs, System.Collections.Specialized.NotifyCollectionChangedEventHandler eventHandler)
        {
            bool isInvokeRequired = true;

            DispatcherObject target = eventHandler.Target as DispatcherObject;
            if (target != null)
            {
                Dispatcher targetDispatcher = target.Dispatcher;
                if (targetDispatcher != null && !targetDispatcher.CheckAccess())
                {
                    // A queued handler receives a Reset instead of the original arguments, so it
                    // rereads the whole collection when it runs.
                    targetDispatcher.BeginInvoke(DispatcherPriority.DataBind,
                                        (Action)(() => eventHandler(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset))));
                    isInvokeRequired = false;
                }
            }

            if (isInvokeRequired)
            {
                // Handlers without a dispatcher target, static handlers, and handlers already on
                // their target's thread get the original arguments synchronously.
                eventHandler(this, eventArgs);
            }
        }
    }
}
