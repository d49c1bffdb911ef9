/*
 * Values sit in three levels of nested dictionaries, one level per key, each level created on
 * first use by Add; every public method locks the outer dictionary, so calls from several threads
 * run one at a time.
 */
using System.Collections.Generic;
using System.Linq;

namespace LandscapeHelper
{
	/// <summary>
	/// Values stored under three keys at once.
	/// </summary>
	public class MultipleKeyDictionary<TKey1, TKey2, TKey3, TValue>
	{
		private readonly Dictionary<TKey1, Dictionary<TKey2, Dictionary<TKey3, TValue>>> _values = new Dictionary<TKey1, Dictionary<TKey2, Dictionary<TKey3, TValue>>>();

		public void Add(TKey1 key1, TKey2 key2, TKey3 key3, TValue value)
		{
			lock (_values)
			{
				Dictionary<TKey2, Dictionary<TKey3, TValue>> byKey2;
				if (!_values.TryGetValue(key1, out byKey2))
					_values.Add(key1, byKey2 = new Dictionary<TKey2, Dictionary<TKey3, TValue>>());
				Dictionary<TKey3, TValue> byKey3;
				if (!byKey2.TryGetValue(key2, out byKey3))
					byKey2.Add(key2, byKey3 = new Dictionary<TKey3, TValue>());
				// The indexer, not Add: storing again under the same three keys replaces the value
				// instead of throwing.
				byKey3[key3] = value;
			}
		}

		public List<TKey1> GetAllKey1()
		{
			lock (_values)
				return _values.Keys.ToList();
		}

		public List<TValue> GetAll()
		{
			lock (_values)
				return _values.Values.SelectMany(byKey2 => byKey2.Values).SelectMany(byKey3 => byKey3.Values).ToList();
		}
	}
}
