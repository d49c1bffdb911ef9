/*
 * Holds the shared event queue, and a linked-list queue that refuses duplicates by hash code.
 * EventsQueue<T> mirrors its items' hashes in a dictionary, so Contains is a key lookup and Add
 * drops any item whose hash is already recorded. Pop and Remove erase the hash so an equal item
 * can be queued again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace DRABETRO.BL.Core
{
	/// <summary>
	/// Value can be set only from inside this assembly.
	/// </summary>
	public class ValueContainer<T>
	{
		public T Value { get; internal set;}

		public ValueContainer()
		{}
	}
	public class BindableHelper
	{
		public static EventsQueue eventsQueue { get; set; }
	}
	public class EventsQueue<T> : ThreadSafeLinkedList<T> where T : class
	{
		private IDictionary<int, int> _hashes = new ConcurrentDictionary<int, int>();

		public override bool Contains(T item)
		{
			if (item == null)
				return false;

			// Two different items with the same hash count as present.
			return _hashes.ContainsKey(item.GetHashCode());
		}

		public override void Add(T item)
		{
			lock (_hashes)
			{
				try
				{
					int itemHash = item.GetHashCode();
					if (_hashes.ContainsKey(itemHash) == false)
					{
						_hashes.Add(itemHash, itemHash);
						base.Add(item);
					}		
				}
				catch (ArgumentException e)
				{
					HelperFuncs.Writeline(e);
				}
				catch (Exception e)
				{
					HelperFuncs.Writeline(e);
				}

			}
		}

		public override bool Remove(T item)
		{
			lock (_hashes)
			{
				try
				{
					int itemHash = item.GetHashCode();
					if (_hashes.ContainsKey(itemHash) == true)
					{
						_hashes.Remove(item.GetHashCode());
						return base.Remove(item);
					}
				}
				catch (ArgumentException e)
				{
					HelperFuncs.Writeline(e);
				}
				catch (Exception e)
				{
					HelperFuncs.Writeline(e);
				}
			}
			return false;
		}

		public override T Pop()
		{
			T item;
			lock (_hashes)
			{
				item = base.Pop();
				// A null from the base pop is returned as is, and the hash table is left
				// untouched.
				if (item == null)
					return null;

				int itemHash = item.GetHashCode();
				// Remove the first occurance!
				_hashes.Remove(itemHash);
			}
			return item;
		}

	}
	public class EventsQueue : EventsQueue<EventQueueArgs>
	{
		public EventsQueue() { }
	}
}
