/*
 * Wraps a List<T> so that every read and change holds a lock on it and every enumeration walks a
 * copy. Each change is made under the lock, then reported to CollectionChanged subscribers through
 * CalculatorBase.Notify once the lock is released.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A list that many threads may change and read at once: each change holds a lock,
    /// each enumeration walks a copy. It tells its changes to those that bind to it (on the UI thread).
    /// </summary>
    public class ThreadSafeBasicCollection<T> : IList<T>, INotifyCollectionChanged
    {
        private readonly List<T> _items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void changed(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate to run.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
                CalculatorBase.Notify(() => handler(this, e));
        }

        public T this[int index]
        {
            get { lock (_items) return _items[index]; }
            set
            {
                T old;
                lock (_items)
                {
                    old = _items[index];
                    _items[index] = value;
                }
                // The event is raised outside the lock, so a handler reading the list on another
                // thread does not wait on it.
                changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public int Count { get { lock (_items) return _items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item)
        {
            int index;
            lock (_items)
            {
                // The index is taken inside the lock, before adding, so it is the new item's
                // position.
                index = _items.Count;
                _items.Add(item);
            }
            changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Insert(int index, T item)
        {
            lock (_items)
                _items.Insert(index, item);
            changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (_items)
            {
                index = _items.IndexOf(item);
                // An item not in the list gives false and raises no event.
                if (index < 0)
                    return false;
                _items.RemoveAt(index);
            }
            changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (_items)
            {
                item = _items[index];
                _items.RemoveAt(index);
            }
            changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
            // Clear always raises Reset, even when the list was already empty.
            changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            lock (_items)
                return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            lock (_items)
                return _items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_items)
                _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            // Changes made after this copy are not seen by the enumeration.
            lock (_items)
                copy = _items.ToArray();
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
