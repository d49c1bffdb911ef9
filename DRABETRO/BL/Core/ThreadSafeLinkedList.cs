using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// This class represents a linked list but the point of attention is that it's thread-safe.
    /// Thread safety of the list is taken care of by locking on "SyncRoot". The nodes guard their
    /// links with a spin mechanism that doesn't try to get a kernel lock (like mutex) but uses
    /// CPU-cycles to wait for the lock to be free. CPU wastage is avoided by periodically calling
    /// Thread.Sleep(0) thus giving the CPU to someone else when there's no CPU task left.
    /// </summary> 
    public class ThreadSafeLinkedList<T> : IEnumerable<T>, IDisposable, IList<T>, IList, INotifyCollectionChanged, IThreadSafeLinkedList<T>
        where T : class
    {
        /// <summary>
        /// Member to keep track about the first item in the bulk
        /// </summary>
        private Node<T> _first = null;

        /// <summary>
        /// Member to keep track about the last item in the bulk
        /// </summary>
        private Node<T> _last = null;

        /// <summary>
        /// Member to keep track about the number of items in the bulk
        /// </summary>
        private int _count = 0;

        /// <summary>
        /// Debug hook for the collection. Performs no output.
        /// </summary>
        public void Dump(int max)
        {
        }

        /// <summary>
        /// Debug hook for the collection. Performs no output.
        /// </summary>
        public virtual void Dump()
        {
            Dump(Int32.MaxValue);
        }

        /// <summary>
        /// Method to get the first item in the bulk
        /// </summary>
        public T FirstValue
        {
            get
            {
                if (First != null)
                {
                    return First.Value;
                }
                else
                {
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Method to get the current last item in the bulk
        /// </summary>
        public T LastValue
        {
            get
            {
                if (Last != null)
                {
                    return Last.Value;
                }
                else
                {
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Flag to identify if the bulk holds no items
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Only _first is checked. Every change under SyncRoot sets _first and _last to
                // null together, so a null _first means no items.
                return this._first == null;
            }
        }

        /// <summary>
        /// Method to remove the first item in the bulk, if any
        /// </summary>
        public void RemoveFirst()
        {
            // Does nothing on an empty list.
            if (Count > 0)
                RemoveAt(0);
        }

        /// <summary>
        /// Method to add an item to the end of the bulk
        /// </summary>
        /// <param name="item">item to add</param>
        public void AddLast(T item)
        {
            Add(item);
        }

        /// <summary>
        /// (Overloaded) method to add a new item to end of the bulk
        /// </summary>
        /// <param name="value">new item to add to the bulk</param>
        /// <returns>index at which new item is added to the bulk</returns>
        private int Append(T value)
        {
            // result is the count before the increment, which is the new item's index. Appending
            // to 3 items returns 3 and leaves 4.
            int result;
            lock (this.SyncRoot)
            {
                // 1. create a new node object for the new item
                Node<T> newNode = new Node<T>(value, this._last, null);

                // 2. check if there are already items in the bulk
                if (this._last != null)
                    this._last.Next = newNode;

                // 3. set the last node in line to be the new node
                this._last = newNode;

                // 4. check if it's the first item in the bulk
                if (this._first == null)
                    this._first = newNode;

                // 5. increment the bulk count by 1
                result = this._count++;
            }
            // return the index of the added item in bulk
            return result;
        }

        /// <summary>
        /// (Overloaded) Method to add a new item to beginning of the bulk
        /// </summary>
        /// <param name="value">new item to add</param>
        /// <returns>index at which new item is added</returns>
        private int Prepend(T value)
        {
            lock (this.SyncRoot)
            {
                // 1. create a new node object for the new item
                Node<T> newNode = new Node<T>(value, null, this._first);

                // 2. set the first node in line to be the new node
                this._first = newNode;

                // 3. check if it's the only item in the bulk
                if (this._last == null)
                    this._last = newNode;

                // 4. increment the bulk count by 1
                this._count++;

                // return the index of the added item in bulk
                return 0;
            }
        }

        /// <summary>
        /// (Overloaded) Method to remove the top item from the collection
        /// </summary>
        /// <returns></returns>
        public virtual T Pop()
        {
            // Checked once without the lock so an empty list is answered without locking, and
            // again under the lock because another thread may have emptied it meanwhile.
            if (Count == 0)
                return default(T);

            lock (this.SyncRoot)
            {
                if (Count == 0)
                    return default(T);

                Node<T> first = this._first;

                // The head has no Previous. When it is also the last node, _first and _last both
                // become null. Otherwise the next node's Previous becomes null, making it the new
                // head.
                if (first == null)
                    return default(T);

                // remove the first item
                this._first = first.Next;

                // check if this is the only item
                if (first == this._last)
                    this._last = first.Previous;
                else if (first.Next != null)
                    first.Next.Previous = first.Previous;

                // decrease the count
                this._count--;

                // The value is read before the node is disposed.
                T value = first.Value;
                first.Dispose();
                return value;
            }
        }

        /// <summary>
        /// (Overloaded) Method to remove the item at a given index
        /// </summary>
        /// <param name="index">index of item to remove</param>
        private void DeleteAt(int index)
        {
            lock (this.SyncRoot)
            {
                // Counts positions from the head. A negative index or one at or past Count finds
                // no node and removes nothing, without throwing.
                int current_index = 0;
                Node<T> current = this._first;

                while (current != null)
                {
                    if (current_index++ == index)
                    {
                        // Unlinks the node at both ends: the head or the previous node's Next,
                        // then the last or the next node's Previous. This keeps both directions of
                        // walking consistent.
                        if (current == this._first)
                            this._first = current.Next;
                        else
                            current.Previous.Next = current.Next;

                        if (current == this._last)
                            this._last = current.Previous;
                        else
                            current.Next.Previous = current.Previous;

                        this._count--;
                        current.Dispose();
                        break;
                    }
                    current = current.Next;
                }
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Returns a typesafe enumerator for this collection.
        /// </summary>
        /// <returns>Enumerator for the collection</returns>
        public virtual IEnumerator<T> GetEnumerator()
        {
            // declare current placeholder and assign "_first" member to it
            Node<T> current = this._first;

            // loop until current is valid
            while (current != null)
            {
                // return current item and keep the function state for next loop iteration
                yield return current.Value;

                // update current placeholder to be the next item of current item
                current = current.Next;
            }
        }

        /// <summary>
        /// Returns a reverse enumerator for this collection.
        /// </summary>
        /// <returns>Enumerator for the collection</returns>
        public virtual IEnumerator<T> GetReverseEnumerator()
        {
            // declare current placeholder and assign "_last" member to it
            Node<T> current = this._last;

            // loop until current is valid
            while (current != null)
            {
                // return current item and keep the function state for next loop iteration
                yield return current.Value;

                // update current placeholder to be the previous item of current item
                current = current.Previous;
            }
        }

        /// <summary>
        /// Returns a non-generic enumerator for this collection.
        /// </summary>
        /// <returns>Enumerator for the collection</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // implementation same as in "GetEnumerator"
            Node<T> current = this._first;
            while (current != null)
            {
                yield return current.Value;
                current = current.Next;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// (Overloaded) Method to add item to the end of the collection. Basically same
        /// implementation as "Append" method
        /// </summary>
        /// <param name="item">item to add</param>
        public virtual void Add(T item)
        {
            Append(item);
        }

        /// <summary>
        /// (Overloaded) Method to check if a provided item exists in the collection
        /// </summary>
        /// <param name="item">item to look for</param>
        /// <returns>flag to identify if the item exists</returns>
        public virtual bool Contains(T item)
        {
            // Compares with Equals on the stored items and skips null items, so Contains(null) is
            // false.
            foreach (var sub_item in this)
            {
                if (sub_item != null)
                {
                    if (sub_item.Equals(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies all items in the collection to an array item, starting from the provided index
        /// </summary>
        /// <param name="array">array to copy the collection to</param>
        /// <param name="arrayIndex">offset of array to start with</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies only as many items as fit from arrayIndex on. The rest are left out without
            // an exception.
            foreach (var item in this)
            {
                if (array.Length > arrayIndex)
                {
                    array[arrayIndex++] = item;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Method to find out if the current collection is read-only or not
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// (Overloaded) Method to remove a provided item from the collection
        /// </summary>
        /// <param name="item">item to remove</param>
        /// <returns>flag to identify if the item was removed</returns>
        public virtual bool Remove(T item)
        {
            // The node is found under one lock and unlinked under a second. In between, another
            // thread may change the list, so the node is checked again below.
            Node<T> node = Find(item);
            if (node == null)
            {
                return false;
            }
            lock (SyncRoot)
            {
                if ((node == null) || (node.Value == null))
                    return false;
                if (node == this._first)
                {
                    this._first = node.Next;
                }
                else
                {
                    // A node that is not the head but has no Previous is no longer linked, so
                    // nothing is changed and false is returned.
                    if (node.Previous == null)
                        return false;
                    node.Previous.Next = node.Next;
                }

                if (node == this._last)
                {
                    this._last = node.Previous;
                }
                else
                {
                    node.Next.Previous = node.Previous;
                }

                this._count--;
                // Disposed only after it has been unlinked and the count lowered.
                node.Dispose();

                return true;
            }
        }

        /// <summary>
        /// Mechanism to perform start of read-only access on a given node
        /// </summary>
        /// <param name="node">node on which perform read-only access</param>
        private bool BeginRead(Node<T> node)
        {
            if (node == null) return false;
            node.BeginRead();
            return true;
        }

        /// <summary>
        /// Mechanism to perform start of read-write access on a given node
        /// </summary>
        /// <param name="node">node on which perform read-write access</param>
        private bool BeginWrite(Node<T> node)
        {
            if (node == null) return false;
            node.BeginWrite();
            return true;
        }

        /// <summary>
        /// Mechanism to perform end of read-only access on a given node
        /// </summary>
        /// <param name="node">node on which perform read-only access</param>
        private bool EndRead(Node<T> node)
        {
            if (node == null) return false;
            node.EndRead();
            return true;
        }

        /// <summary>
        /// Mechanism to perform end of read-write access on a given node
        /// </summary>
        /// <param name="node">node on which perform read-write access</param>
        private bool EndWrite(Node<T> node)
        {
            if (node == null) return false;
            node.EndWrite();
            return true;
        }
       
        /// <summary>
        /// Searches from the end, under the lock, calling item.Equals. item must not be null when
        /// the list has items.
        /// </summary>
        public bool Has(T item)
        {
            if (this.Count == 0)
                return false;

            lock (this.SyncRoot)
            {
                for (Node<T> node = this._last; node != null; node = node.Previous)
                {
                    if ((node.Value != null) && item.Equals(node.Value))
                        return true;
                }
            }

            return false;
        }

        private Node<T> Find(T item)
        {
            if (this.Count == 0)
                return null;

            lock (this.SyncRoot)
            {
                for (Node<T> node = this._first; node != null; node = node.Next)
                {
                    // Returns the first match from the head, so Remove takes out the first equal
                    // item. Null values never match, so Remove(null) finds nothing.
                    if ((node.Value != null) && node.Value.Equals(item))
                        return node;
                }
            }

            return null;
        }

        public virtual int Count
        {
            get
            {
                return this._count;
            }
        }

        public void Clear()
        {
            Node<T> current;

            // The chain is detached under the lock, so other threads see an empty list at once.
            // The old nodes are disposed after the lock is released.
            lock (this.SyncRoot)
            {
                current = this._first;
                this._first = null;
                this._last = null;
                this._count = 0;
            }

            while (current != null)
            {
                // Next is taken before the node is disposed.
                Node<T> next = current;
                current = current.Next;
                next.Dispose();
            }
        }

        /// <summary>
        /// Method to find the index of a given item in the bulk
        /// </summary>
        /// <param name="item">object to find the index for</param>
        /// <returns>index to given object</returns>
        public int IndexOf(T item)
        {
            Node<T> node = this._first;
            int current_index = 0;

            while (node != null)
            {
                // Compares references with ==, not Equals. An item equal to, but not the same
                // object as, a stored one gives -1 here while Contains finds it.
                if (node.Value == item)
                    return current_index;
                current_index++;
                node = node.Next;
            }
            return -1;
        }

        /// <summary>
        /// Method to insert a value at a given index
        /// </summary>
        /// <param name="index">index to insert the value to</param>
        /// <param name="item">value to insert</param>
        public void Insert(int index, T item)
        {
            // A negative index, or one at or past Count, appends at the end. Index 0 puts the item
            // first.
            InsertAt(index, item);
        }

        /// <summary>
        /// Method to remove item at given index. Basically same implementation
        /// as "DeleteAt" method
        /// </summary>
        /// <param name="index">index of item to remove</param>
        public void RemoveAt(int index)
        {
            DeleteAt(index);
        }

        /// <summary>
        /// Method to get the item by a given index value
        /// </summary>
        /// <param name="index">index at which to get the item</param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                lock (this.SyncRoot)
                {
                    Node<T> node = Get(index);
                    if (node == null)
                        return default(T);
                    return node.Value;
                }
            }
            set
            {
                lock (this.SyncRoot)
                {
                    Node<T> node = Get(index);
                    // The setter throws for an index out of range, while the getter returns null.
                    if (node == null)
                        throw new Exception("Index out of bounds");
                    node.Value = value;
                }
            }
        }

        #endregion

        #region "First" / "Last" Access

        /// <summary>
        /// Method to access the current first item in thread safe manner
        /// </summary>
        private Node<T> First
        {
            get
            {
                Node<T> return_value = null;
                lock (this.SyncRoot)
                {
                    return_value = this._first;
                }
                return return_value;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this._first = value;
                }
            }
        }

        /// <summary>
        /// Method to access current last item in thread safe manner
        /// </summary>
        private Node<T> Last
        {
            get
            {
                Node<T> return_value = null;
                lock (this.SyncRoot)
                {
                    return_value = this._last;
                }
                return return_value;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this._last = value;
                }
            }
        }

        /// <summary>
        /// (Overloaded) Method to get item by a given index value
        /// </summary>
        /// <param name="index">index of object to get</param>
        /// <returns></returns>
        private Node<T> Get(int index)
        {
            lock (this.SyncRoot)
            {
                // Walks from the nearer end. With 10 items, index 3 steps forward from _first.
                // Index 7 steps back from _last, raising index at each node (7, 8, 9) until it
                // equals 9, which is the third node from the end. An index out of range finds
                // nothing and gives null.
                if (index < this._count / 2)
                {
                    for (Node<T> x = this._first; x != null; x = x.Next)
                    {
                        if (index-- == 0)
                            return x;
                    }
                }
                else
                {
                    for (Node<T> x = this._last; x != null; x = x.Previous)
                    {
                        if (index++ == this._count - 1)
                            return x;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// (Overloaded) Method to insert a given item at a given index value
        /// </summary>
        /// <param name="index">index to insert item at</param>
        /// <param name="value">item to insert</param>
        /// <returns>index where inserted item is placed (overloaded method so wasn't able to
        /// remove it from function signature)</returns>
        private int InsertAt(int index, T value)
        {
            int current_index = 0;
            lock (this.SyncRoot)
            {
                // First takes SyncRoot again. Monitor locks are reentrant for the thread that
                // holds them, so this does not block. When no position matches, the item is
                // appended after the loop, and Append returns the new item's index.
                for (Node<T> current = First; current != null; current = current.Next)
                {
                    if (current_index++ == index)
                    {
                        // The new node points back to current's previous node and forward to
                        // current. The two links that point to it are set next.
                        Node<T> newNode = new Node<T>(value, current.Previous, current);

                        if (current.Previous == null)
                            this._first = newNode;
                        else
                            current.Previous.Next = newNode;

                        current.Previous = newNode;
                        this._count++;

                        // Returns the requested index, which is now the new item's position.
                        return index;
                    }
                }
            }
            // return the index of inserted item
            return Append(value);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Purges all items from the bulk
        /// </summary>
        public void Dispose()
        {
            this.Clear();
        }

        #endregion

        #region Obsoleted Members

        #region IList Members

        /// <summary>
        /// Method to add a value to the bulk
        /// </summary>
        /// <param name="value">value to add</param>
        /// <returns>index value at which new item is placed</returns>
        [Obsolete("Call .Add instead")]
        public int Add(Object value)
        {
            // A value that is not a T is added as null.
            return Append(value as T);
        }

        /// <summary>
        /// Method to check if a given value exists in the bulk
        /// </summary>
        /// <param name="value">value to check existence for</param>
        /// <returns>flag to identify if object exists</returns>
        [Obsolete("Call .Contains instead")]
        public bool Contains(Object value)
        {
            // A value that is not a T is looked up as null, so the answer is false.
            return Contains(value as T);
        }

        /// <summary>
        /// Method to get index value to a given object if it exists in the bulk
        /// </summary>
        /// <param name="value">value to get an index for</param>
        /// <returns>index value of object if it exists in the bulk, -1 if item doesn't exist
        /// or if the object is invalid</returns>
        [Obsolete("Call .IndexOf instead")]
        public int IndexOf(Object value)
        {
            return IndexOf(value as T);
        }

        /// <summary>
        /// Method to insert an object to a given index
        /// </summary>
        /// <param name="index">index where item has to be inserted</param>
        /// <param name="value">value to insert</param>
        [Obsolete("Call .Insert instead")]
        public void Insert(int index, Object value)
        {
            // A value that is not a T is inserted as null.
            InsertAt(index, value as T);
        }

        /// <summary>
        /// Method to identify if the bulk is of fixed size or not (used in interface implementation).
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Method to remove a given from the bulk
        /// </summary>
        /// <param name="value">value to remove</param>
        [Obsolete("Call .Remove instead")]
        public void Remove(Object value)
        {
            // A value that is not a T is looked for as null, so nothing is removed.
            Remove(value as T);
        }

        /// <summary>
        /// (Obsolete) Method to get the object by a given index value
        /// </summary>
        /// <param name="index">index to get the value for</param>
        /// <returns>object corresponding to given index value</returns>
        [Obsolete("Call .this[index] instead")]
        Object IList.this[int index]
        {
            get
            {
                lock (this.SyncRoot)
                {
                    Node<T> node = Get(index);
                    if (node == null)
                        return null;
                    return node.Value;
                }
            }
            set
            {
                lock (this.SyncRoot)
                {
                    Node<T> node = Get(index);
                    if (node == null)
                        throw new Exception("Index out of bounds");
                    // A value that is not a T is stored as null.
                    node.Value = value as T;
                }
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Method to copy/clone current collection to array/clone
        /// </summary>
        /// <param name="array">array to copy the current collection to</param>
        /// <param name="index">offset to copy the objects from</param>
        public void CopyTo(System.Array array, int index)
        {
            // Writes through SetValue, so a too-short array throws here, whereas the generic
            // CopyTo stops when the array is full.
            for (Node<T> current = this._first; current != null; current = current.Next)
                array.SetValue(current.Value, index++);
        }

        /// <summary>
        /// Method to check if the bulk is synchronized or not. Used in interface implementation
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Method to get the sync root object. Used in interface implementation.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                // The list itself is the lock, so an outside lock on the list keeps out all of its
                // own changes.
                return this;
            }
        }
        #endregion

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raised synchronously on the caller's thread. None of the list's own changes raise
            // it. Only callers of OnCollectionChanged do.
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
        }

        public void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action));
        }

        #endregion
    }
}
