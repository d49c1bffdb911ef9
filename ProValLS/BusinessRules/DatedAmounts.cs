/*
 * A date-ordered map of decimal amounts with value-based equality and a text form of one line per
 * entry. The text form reuses one StringBuilder per thread. The builder is created lazily in the
 * getter because a ThreadStatic field initializer would run only on the first thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProValLS.BusinessRules
{
    public class DatedAmounts : SortedDictionary<DateTime, decimal>
    {
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;
        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        public override string ToString()
        {
            var builder = threadSafeStringBuilder;
            // Clearing first matters because every call on the same thread shares the builder;
            // ToString copies the text out before the next call reuses it.
            builder.Clear();
            foreach (var pair in this)
            {
                builder.AppendFormat("{0}, {1}", pair.Key, pair.Value);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Two maps are equal when they are the same instance, or when the other is a DatedAmounts
        /// with the same count and an equal amount for each date. Decimal equality treats 1.0 and
        /// 1.00 as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                return true;
            }
            var other = obj as DatedAmounts;
            if (other == null)
            {
                return false;
            }
            if (this.Count() != other.Count())
            {
                return false;
            }
            foreach (var pair in this)
            {
                if (!other.ContainsKey(pair.Key))
                {
                    return false;
                }
                if (!other[pair.Key].Equals(pair.Value))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
