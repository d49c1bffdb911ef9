/*
 * Holds calculators in a locked list and is itself a calculator, so that an item added, removed,
 * moved or replaced reaches both bound listeners and dependent calculations. Each change is made
 * under the lock, then OnChange raises CollectionChanged through Notify and calls
 * RecalcDependents. The notify overloads and PopWithoutNotify let a caller make many changes
 * silently and then report them once with NotifyRebuild. Serialization writes the items inside an
 * "Items" element, named by their runtime type. Reading it back creates each item from that name
 * and adds it only once the next element starts or saxElementRead is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A collection of calculators (or answers) that is itself a calculator: a change of its items,
    /// or of a property of one of them, reaches the methods that depend on the collection.
    /// The items are written inside an element named <see cref="_CollectionItemsTag"/>.
    /// </summary>
    public class ThreadSafeCollection<T> : CalculatorBase, IThreadSafeCollection, IList<T>, INotifyCollectionChanged
        where T : class, ICalculatorBase
    {
        public const string _CollectionItemsTag = "Items";

        /// <summary>
        /// Guarded by locking on itself; ICollection.SyncRoot hands out this same list.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        public ThreadSafeCollection(ICalculator parent) : this(parent, null, 0)
        {
        }

        public ThreadSafeCollection(ICalculator parent, int propID) : this(parent, null, propID)
        {
        }

        public ThreadSafeCollection(ICalculator parent, PropertyInfo parentProperty) : this(parent, parentProperty, 0)
        {
        }

        public ThreadSafeCollection(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Tells the change to those bound to the collection, and to the calculations that depend on it.
        /// </summary>
        protected virtual void OnChange(NotifyCollectionChangedEventArgs eventArgs)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
                Notify(() => handler(this, eventArgs));
            // Dependents are recalculated on every reported change, whether or not anyone listens
            // to the event.
            RecalcDependents();
        }

        #region IList<T>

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
                // The Replace event carries the new item, the old one and their shared index.
                OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public int Count { get { lock (_items) return _items.Count; } }

        /// <summary>
        /// The item whose [KeyID] answer has the value <paramref name="key"/>, or null.
        /// </summary>
        public virtual T this[string key]
        {
            get
            {
                foreach (T item in this)
                {
                    // The key property is found by reflection for each item, so items of different
                    // types may use different [KeyID] properties.
                    PropertyInfo keyProperty = item.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttributes(typeof(KeyIDAttribute), true).Length > 0);
                    AnswerLightBase answer = keyProperty == null ? null : keyProperty.GetValue(item, null) as AnswerLightBase;
                    // The answer is formatted with "{0}" and compared ignoring case, so a key
                    // "abc" matches an answer holding "ABC"; the first match wins.
                    if (answer != null && string.Equals(string.Format("{0}", answer.GetAnswer()), key, StringComparison.InvariantCultureIgnoreCase))
                        return item;
                }
                return null;
            }
        }

        /// <summary>
        /// The item at <paramref name="index"/>, or null when there is none.
        /// </summary>
        public T GetItem(int index)
        {
            // An index of -1 or Count gives null rather than throwing.
            lock (_items)
                return index >= 0 && index < _items.Count ? _items[index] : null;
        }

        /// <summary>
        /// The first item, or null when there is none.
        /// </summary>
        public T FirstItem { get { return GetItem(0); } }

        public bool IsReadOnly { get { return false; } }

        public virtual void Add(T item)
        {
            Add(item, true);
        }

        public virtual void Add(T item, bool notify)
        {
            int index;
            lock (_items)
            {
                index = _items.Count;
                _items.Add(item);
            }
            // With notify false, neither the event nor the recalculation of dependents happens.
            if (notify)
                OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public virtual void Insert(int index, T item)
        {
            Insert(index, item, true);
        }

        public virtual void Insert(int index, T item, bool notify)
        {
            lock (_items)
                _items.Insert(index, item);
            if (notify)
                OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public virtual bool Remove(T item)
        {
            return Remove(item, true);
        }

        public virtual bool Remove(T item, bool notify)
        {
            int index;
            lock (_items)
            {
                index = _items.IndexOf(item);
                // An item not in the list gives false and nothing is reported.
                if (index < 0)
                    return false;
                _items.RemoveAt(index);
            }
            if (notify)
                OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (_items)
            {
                // An index out of range throws here, before anything is changed.
                item = _items[index];
                _items.RemoveAt(index);
            }
            OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Move(int oldIndex, int newIndex)
        {
            T item;
            lock (_items)
            {
                item = _items[oldIndex];
                // The new index is taken in the list already shortened: with A, B, C, Move(0, 2)
                // gives B, C, A.
                _items.RemoveAt(oldIndex);
                _items.Insert(newIndex, item);
            }
            OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        /// <summary>
        /// Takes the last item out without telling anyone.
        /// </summary>
        public T PopWithoutNotify()
        {
            lock (_items)
            {
                // Empty gives null; neither listeners nor dependents hear of the removal.
                if (_items.Count == 0)
                    return null;
                T item = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                return item;
            }
        }

        /// <summary>
        /// The items have been rebuilt: tells it as a reset of the collection.
        /// </summary>
        public void NotifyRebuild()
        {
            // Reports silent changes, such as Add with notify false or PopWithoutNotify, as one
            // reset.
            OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Clear()
        {
            lock (_items)
            {
                // Clearing an empty collection returns early and raises no event.
                if (_items.Count == 0)
                    return;
                _items.Clear();
            }
            OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual bool Contains(T item)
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
            lock (_items)
                copy = _items.ToArray();
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IList

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        bool IList.IsFixedSize { get { return false; } }

        int IList.Add(object value)
        {
            Add((T)value);
            // With equal items in the list, this gives the index of the first of them, not of the
            // one just added.
            return IndexOf((T)value);
        }

        bool IList.Contains(object value)
        {
            // A value that is not a T, null included, is simply not contained.
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
                Remove((T)value);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (_items)
                ((ICollection)_items).CopyTo(array, index);
        }

        /// <summary>
        /// Callers locking SyncRoot block every change and read of the items for as long as they
        /// hold it.
        /// </summary>
        bool ICollection.IsSynchronized { get { return true; } }

        object ICollection.SyncRoot { get { return _items; } }

        #endregion

        /// <summary>
        /// Validates the items again.
        /// </summary>
        public virtual void ReValidate()
        {
            // Only items that implement IRevalidate are validated.
            foreach (T item in this)
                if (item is IRevalidate)
                    (item as IRevalidate).ReValidate();
        }

        protected override IEnumerable<CalculatorBase> children()
        {
            // Items that are not CalculatorBase are left out of the children.
            return base.children().Concat(this.OfType<CalculatorBase>());
        }

        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            base.Serialize(writer);
            writer.WriteStartElement(_CollectionItemsTag);
            foreach (T item in this)
                item.Serialize(writer, item.GetType().Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The element of the items is read into the collection itself; each element in it becomes a
        /// new item of the type it names (<typeparamref name="T"/> or a type derived from it), added once read.
        /// </summary>
        public override ICalculatorBase saxDeserialiseElement(string name)
        {
            // Returning the collection itself makes the item elements inside "Items" come back to
            // this method.
            if (name == _CollectionItemsTag)
                return this;
            // Elements that name a property of the collection are read by the base class, not as
            // items.
            if (!string.IsNullOrEmpty(saxGetElementPropertyName(name)))
                return base.saxDeserialiseElement(name);

            // T itself is used when the name is its own; otherwise the first non-abstract type of
            // T's assembly with that name and assignable to T.
            Type type = typeof(T).Name == name && !typeof(T).IsAbstract ? typeof(T)
                : typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
                type = defaultItemType();
            // An element whose type cannot be resolved is not read as an item.
            if (type == null)
                return null;
            T item = CreateInstance(this, null, type, PropertyID, CalculationWorker) as T;
            // The item read before this one is complete now, so it is added before the new one is
            // held.
            addRead();
            _read = item;
            return item;
        }

        // an item is added once it has been read, so that the collection can place it by what it holds (ToYearsBase.Add)
        private T _read;

        private void addRead()
        {
            T item = _read;
            // The field is cleared before Add so that a later call cannot add the same item twice.
            _read = null;
            if (item != null)
                Add(item);
        }

        protected override void saxElementRead()
        {
            addRead();
        }

        /// <summary>
        /// The item type that [DefaultGenericType] names, on the parent's property or on the collection's class.
        /// </summary>
        private Type defaultItemType()
        {
            // The parent property's attribute takes precedence over the class's; its type is used
            // only if it is non-abstract and assignable to T.
            Attributes.DefaultGenericTypeAttribute attr = (ParentProperty == null ? null
                : ParentProperty.GetCustomAttributes(typeof(Attributes.DefaultGenericTypeAttribute), true).FirstOrDefault() as Attributes.DefaultGenericTypeAttribute)
                ?? GetType().GetCustomAttributes(typeof(Attributes.DefaultGenericTypeAttribute), true).FirstOrDefault() as Attributes.DefaultGenericTypeAttribute;
            if (attr != null && typeof(T).IsAssignableFrom(attr.Type) && !attr.Type.IsAbstract)
                return attr.Type;
            return null;
        }

        public override void Dispose()
        {
            T[] items;
            lock (_items)
            {
                // Items are copied and cleared under the lock, but disposed outside it; no change
                // event is raised.
                items = _items.ToArray();
                _items.Clear();
            }
            foreach (T item in items)
                item.Dispose();
            CollectionChanged = null;
            base.Dispose();
        }
    }
}
