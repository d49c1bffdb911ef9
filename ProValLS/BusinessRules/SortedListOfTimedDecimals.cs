using System;
using System.Collections.Generic;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Keyed by date, so entries stay in ascending date order and each date holds one total.
    /// </summary>
    public class SortedListOfTimedDecimals : SortedDictionary<DateTime, Decimal>
    {
        /// <summary>
        /// Either add the amount to the existing amount, or create a new entry with this amount.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="value"></param>
        public void TryAdd(DateTime date, Decimal value)
        {
            // A repeated date adds to the existing total instead of throwing as a plain Add would
            // on a duplicate key.
            if (ContainsKey(date))
            {
                this[date] = this[date] + value;
            }
            else
            {
                Add(date, value);
            }
        }

        public void TryRemove(DateTime date)
        {
            // An absent date is ignored.
            if (ContainsKey(date))
            {
                Remove(date);
            }
        }

    }
}
