using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using LandscapeHelper;

namespace Landscape.Helper.ThreadedCollections.old
{
	/// <summary>
	/// A locked list of bindable items that is itself bindable: it belongs to a parent under an ID
	/// (the ID of the property that holds it), hears the changes of its items (their [DependsOn]
	/// methods on this collection run) and reports its own additions and removals to its parent
	/// as a change of that ID.
	/// </summary>
	public class ThreadSafeCollection<T> : LightBindingSource, IList<T>, IList, INotifyCollectionChanged
	{
		private readonly List<T> _items = new List<T>();
		/// <summary>
		/// The dispatcher of the constructing thread. When that thread has none, handlers run on
		/// whichever thread changed the collection.
		/// </summary>
		private readonly Dispatcher _owner = Dispatcher.FromThread(Thread.CurrentThread);
		/// <summary>
		/// The ID under which this collection reports its changes to its parent.
		/// </summary>
		private readonly int _myID;

		public ThreadSafeCollection()
			: this(null, 0)
		{
		}

		public ThreadSafeCollection(ILightBindingSource parent)
			: this(parent, 0)
		{
		}

		public ThreadSafeCollection(ILightBindingSource parent, int myID)
		{
			Parent = parent;
			_myID = myID;
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public ILightBindingSource Parent
		{
			get { return ParentElement; }
			set { ParentElement = value; }
		}


		public int Count
		{
			// lock (this) is the same monitor as SyncRoot and Tracer's indexer, so a caller can
			// lock the collection to make several calls atomic.
			get { lock (this) return _items.Count; }
		}

		public T this[int index]
		{
			get { lock (this) return _items[index]; }
			set
			{
				T old;
				lock (this)
				{
					old = _items[index];
					_items[index] = value;
				}
				Detach(old);
				Attach(value);
				Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
			}
		}

		public void Add(T item)
		{
			int index;
			lock (this)
			{
				index = _items.Count;
				_items.Add(item);
			}
			Attach(item);
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		public void Insert(int index, T item)
		{
			lock (this)
				_items.Insert(index, item);
			Attach(item);
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		public bool Remove(T item)
		{
			int index;
			lock (this)
			{
				index = _items.IndexOf(item);
				if (index < 0)
					return false;
				_items.RemoveAt(index);
			}
			Detach(item);
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
			return true;
		}

		public void RemoveAt(int index)
		{
			T item;
			lock (this)
			{
				item = _items[index];
				_items.RemoveAt(index);
			}
			Detach(item);
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
		}

		/// <summary>
		/// Moves the item at oldIndex to newIndex.
		/// </summary>
		public void Move(int oldIndex, int newIndex)
		{
			T item;
			lock (this)
			{
				// newIndex counts after the removal: Move(0, 2) on [a, b, c] gives [b, c, a].
				// Membership is unchanged, so there is no Attach or Detach.
				item = _items[oldIndex];
				_items.RemoveAt(oldIndex);
				_items.Insert(newIndex, item);
			}
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
		}

		public void Clear()
		{
			T[] items;
			lock (this)
			{
				items = _items.ToArray();
				_items.Clear();
			}
			foreach (T item in items)
				Detach(item);
			// Reset carries no items, so listeners must re-read the whole list.
			Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public bool Contains(T item)
		{
			lock (this) return _items.Contains(item);
		}

		public int IndexOf(T item)
		{
			lock (this) return _items.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			lock (this) _items.CopyTo(array, arrayIndex);
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Enumerates a copy, so that other threads may change the collection meanwhile.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			T[] items;
			lock (this) items = _items.ToArray();
			return ((IEnumerable<T>)items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IList (for WPF binding)
		int IList.Add(object value)
		{
			Add((T)value);
			return IndexOf((T)value);
		}

		bool IList.Contains(object value)
		{
			// null is never T under "is", so IList.Contains(null) is false even if the list holds
			// a null.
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

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			lock (this) ((ICollection)_items).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return true; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}
		#endregion

		private void Attach(T item)
		{
			// An item added to two collections reports only to the one it was added to last.
			LightBindingSource child = item as LightBindingSource;
			if (child != null)
				child.ParentElement = this;
		}

		private void Detach(T item)
		{
			LightBindingSource child = item as LightBindingSource;
			// Left alone if another collection has since taken the item.
			if (child != null && child.ParentElement == this)
				child.ParentElement = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseOnOwner(NotifyCollectionChangedEventHandler handler, NotifyCollectionChangedEventArgs e)
		{
			_owner.Invoke(new Action(() => handler(this, e)));
		}

		/// <summary>
		/// Raises CollectionChanged (on the thread that owns the collection, for WPF) and reports
		/// the change to the parent under its ID.
		/// </summary>
		private void Changed(NotifyCollectionChangedEventArgs e)
		{
			NotifyCollectionChangedEventHandler handler = CollectionChanged;
			if (handler != null)
			{
				if (_owner != null && !_owner.CheckAccess())
					RaiseOnOwner(handler, e);
				else
					handler(this, e);
			}
			// "Item[]" is the name WPF listens to for indexer bindings.
			RaisePropertyChanged("Count");
			RaisePropertyChanged("Item[]");
			ILightBindingSource parent = Parent;
			// The parent runs its [DependsOn(_myID)] methods, which is ID 0 for the constructors
			// without an ID.
			if (parent != null)
				parent.OnChildChange(this, _myID, this);
		}
	}
}
