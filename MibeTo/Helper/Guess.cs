using System;

namespace MibeTo.Helper
{
	/// <summary>
	/// Finds list items that match a typed string, case-insensitively.
	/// </summary>
	public class Guess
	{
		/// <summary>
		/// Find the best item matching the string
		/// </summary>
		public static int Best(string input, System.Collections.ArrayList list)
		{
			// Throws InvalidCastException when an element of list is not a string.
			return Best(input, (string[])list.ToArray(typeof(string)));
		}
        /// <summary>
		/// Find the best item matching the string
		/// </summary>
		public static int Best(string input, string[] data)
		{
			input = input.ToLower();
       
			// An empty data array returns -1.
			int best = -1;
			int level = -3;

			//level description
			// -3 : Initial
			// -2 : List Item is a superset of Input
            // -1 : Input is a superset of ListItem
             //0 : Part of is a superset of List Item. 


            for (int item = 0; item < data.Length; item++)
			{
				string test = data[item].ToLower();

                // An exact match returns at once. Otherwise a higher level replaces a lower one,
                // and the first item reaching a level keeps it. For input "ab" and items "abc",
                // "a": "abc" gets -2, then "a" gets -1 and wins (index 1).
                if (input == test)
                {
                    return item;
                }
                else if (level < -2 && test.Contains(input))
                {
                    level = -2;
                    best = item;
                }
                else if (level < -1 && input.Contains(test))
                {
                    level = -1;
                    best = item;
                }
	            else if (level < 0 && input.Replace(" ", "").Contains(test))
                {
                    level = 0;
                    best = item;
                }
			}

			if (best > -1)
			{
				return best;
			}

			// Poor match if all else fails
			level = 0;

			// Fallback score: length - start of the first input substring found, longest first, so
			// matches that begin early score higher. For input "xyz" and item "yz": "yz" is found
			// at start 1 with length 2, scoring 1.
			for (int testi = 0; testi < data.Length; testi++)
			{
				string test = data[testi].ToLower();
				for (int start = 0; start < input.Length - level; start++)
				{
					for (int length = input.Length - level - start; length > 0; length--)
					{
						if (test.Contains(input.Substring(start, length)))
						{
                            if (level > length - start)
                            {
                                break;
                            }

							level = length - start;
							best = testi;
							break;
						}

                        // Compares with the spaces removed from both, scoring one less than a
                        // direct hit. The bound keeps Substring within the shorter, spaceless
                        // input.
                        if (start + length <= input.Replace(" ", "").Length && test.Replace(" ", "").Contains(input.Replace(" ", "").Substring(start, length)))
                        {
                            if (level > length - start - 1)
                            {
                                break;
                            }

                            level = length - start - 1;
                            best = testi;
                            break;
                        }
					}
				}
			}

			return best;
		}

        /// <summary>
        /// Score for GetMatches: the length of the longest input substring found in test, or one
        /// less if it is found only with spaces removed. For example, "cash" in "cashflow" scores
        /// 4.
        /// </summary>
        private static int GetLevel(string input, string test)
        {
            int level = 0;
            int length;
            // Starts that cannot beat the current level are not tried.
            for (int start = 0; start < input.Length - level; start++)
            {
                for (length = input.Length - level - start; length > 0; length--)
                {
                    if (test.Contains(input.Substring(start, length)))
                    {
                        if (level <= length)
                        {
                            level = length;
                        }
                    }
                    else if (length + start < input.Replace(" ", "").Length && test.Replace(" ", "").Contains(input.Replace(" ", "").Substring(start, length)) && level <= length - 1)
                    {
                       level = length - 1;
                    }
                }
            }

            return level;
        }

        static System.Collections.IComparer stringComparer  = new MatchComparer<string>();
		static System.Collections.IComparer objectComparer = new MatchComparer<object>();

		/// <summary>
		/// Gets the top matching items from the data 
		/// </summary>
		/// <param name="input">The input we are trying to match with a collection of results.</param>
		/// <param name="data">The results.</param>
		/// <param name="maxHits">The maximum amount of results to return.</param>
		/// <param name="percent">The percentage confidence for relevant results.</param>
		/// <returns>An array of results from the data that best match the input string.</returns>
		public static T[] GetMatches<T>(string input, System.Collections.ICollection data, int maxHits, int percent, int top)
		{
			System.Collections.ArrayList resultSet = new System.Collections.ArrayList();

            foreach (T item in data)
            {
                int level = GetLevel(input.ToLower(), item.ToString().ToLower());

                resultSet.Add(new Match<T>(item, level));
            }

            // Highest level first. ArrayList.Sort is not stable, so equal levels may come in any
            // order.
            resultSet.Sort(new MatchComparer<T>());

			System.Collections.ArrayList testResultSet = new System.Collections.ArrayList();
			int best = 1;
			if (resultSet.Count > 0)
			{
				Match<T> first = (Match<T>)resultSet[0];
                

                // Integer threshold. With top 0, best level 8 and percent 50, it is 4. With top 10
                // it is 5, even though the best level is 8.
                best = Math.Max(top, first.level) * percent / 100;

				// Only the first maxHits sorted entries are tested, so fewer may come back. Empty
				// data gives an empty array.
				for (int x = 0; x < maxHits && x < resultSet.Count; x++)
				{
					Match<T> toTest = (Match<T>)resultSet[x];
					if (toTest.level >= best)
						testResultSet.Add(toTest.value);
				}
            }

            return( (T[])testResultSet.ToArray(typeof(T)));
		}
        /// <summary>
		/// Gets the top matching items from the data 
		/// </summary>
		/// <param name="input">The input we are trying to match with a collection of results.</param>
		/// <param name="data">The results.</param>
		/// <param name="maxHits">The maximum amount of results to return.</param>
		/// <param name="percent">The percentage confidence for relevant results.</param>
		/// <returns>An array of results from the data that best match the input string.</returns>
		public static T[] GetMatches<T>(string input, System.Collections.ICollection data, int maxHits, int percent)
		{
			// With top 0 the threshold depends on the best match alone.
			return GetMatches<T>(input, data, maxHits, percent, 0);
		}
    }

	public class Match<T>
	{
		public int level;
		public T value;

		public Match(T v, int l)
		{
			level = l;
			value = v;
		}
	}

	public class MatchComparer<T> : System.Collections.Generic.IComparer<Match<T>>, System.Collections.IComparer
	{
        /// <summary>
        /// Sorts in descending order of level.
        /// </summary>
        public int Compare(Match<T> x, Match<T> y)
		{
			if (x.level == y.level)
			{
				return 0;
			}
			else if (x.level > y.level)
			{
				return -1;
			}
			else
				return 1;
		}

        int System.Collections.IComparer.Compare(object x, object y)
        {
            // Throws InvalidCastException for anything but a Match<T>.
            return Compare((Match<T>)x , (Match<T>)y); 
        }
    }

	public class QuickFind
	{
		public QuickFind(object item, string text)
		{
			// Each entry gets its own ID, so two entries with the same text still differ.
			ID = System.Guid.NewGuid();
            Item = item;
            Text = text;
            Children = new System.Collections.Generic.List<QuickFind>();
        }

        public QuickFind(object item, string text, object section)
        {
            ID = System.Guid.NewGuid();
            Item = item;
            Text = text;
            Section = section;
            Children = new System.Collections.Generic.List<QuickFind>();
        }

        public QuickFind(int key, object item, string text, object section)
        {
            ID = System.Guid.NewGuid();
            Key = key;
            Item = item;
            Text = text;
            Section = section;
            Children = new System.Collections.Generic.List<QuickFind>();
        }

        public System.Guid ID { get; set; }
        public int Key { get; set; }
        public object Item { get; set; }
        public object Section { get; set; }
        public string Text { get; set; }
		public System.Collections.Generic.List<QuickFind> Children { get; set; }
        /// <summary>
        /// GetMatches scores an item by its ToString, so a QuickFind is matched on Text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
