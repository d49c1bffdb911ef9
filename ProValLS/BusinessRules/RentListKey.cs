/*
 * Collects the inputs of a unit's rent list as a value key: Equals compares every field, and the
 * hash mixes the same fields, so equal keys hash alike and can find a stored list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// The inputs a unit's rent list is worked out from: equal keys give the same list.
    /// </summary>
    public class RentListKey
    {
        public DateTime startDate;
        public DateTime inflationDate;
        public decimal weeksPerYear;
        public int occupancyOffset;
        public bool smoothTennantPayments;
        public List<decimal> yearlyPayments;
        public bool isValid;

        public override bool Equals(object obj)
        {
            var other = obj as RentListKey;
            // A null payment list counts as empty on either side, and the payments must match in
            // the same order.
            return other != null && startDate == other.startDate && inflationDate == other.inflationDate
                && weeksPerYear == other.weeksPerYear && occupancyOffset == other.occupancyOffset
                && smoothTennantPayments == other.smoothTennantPayments && isValid == other.isValid
                && (yearlyPayments ?? new List<decimal>()).SequenceEqual(other.yearlyPayments ?? new List<decimal>());
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-31 mixing wrap on overflow instead of throwing.
            unchecked
            {
                int hash = startDate.GetHashCode();
                hash = hash * 31 + inflationDate.GetHashCode();
                hash = hash * 31 + weeksPerYear.GetHashCode();
                hash = hash * 31 + occupancyOffset;
                hash = hash * 31 + smoothTennantPayments.GetHashCode();
                hash = hash * 31 + isValid.GetHashCode();
                // Payments are folded in order, with null treated as empty, as Equals does.
                foreach (decimal payment in yearlyPayments ?? new List<decimal>())
                    hash = hash * 31 + payment.GetHashCode();
                return hash;
            }
        }
    }
}
