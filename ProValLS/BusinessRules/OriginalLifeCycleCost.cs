/*
 * Holds named life-cycle cost schedules whose yearly amounts are stored as one comma-separated
 * text value, and keeps each collection in step with a process-wide cache in cProValBase.
 * OriginalLifeCycleCost parses that text into a per-year decimal array on first use, and
 * GetCostByYear reads from it by year number. OriginalLifeCycleCosts runs CompleteLoading only
 * from its four-argument constructor, under a lock on the shared cache. A non-empty cache is
 * copied in by re-serializing each schedule and replacing any entry with the same key. An empty
 * cache is filled from this collection's own entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;

using DRABETRO.BL.Core;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public class OriginalLifeCycleCost : cProValBase, ILifeCycleCost
    {
		public cAppraisalSharedProperies Appraisal;

        public OriginalLifeCycleCost(ICalculator parent, int propID) : this(parent, null, propID) { }
        public OriginalLifeCycleCost(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID, null, null) { }

        [PropID(5321)]
        public Answer<string> Name { get; internal set; }

        [PropID(5322)]
        public Answer<string> CostString { get; internal set; }


        protected override void PrepareInitialisation(ICalculator parent) { }

        #region ILifeCycleCost Members

        /// <summary>
        /// Years are 1-based: year 1 reads AnnualCosts[0], and year Helper.MAX_LTCF_YEARS reads the
        /// last slot.
        /// </summary>
        public decimal GetCostByYear(byte year)
        {
            return AnnualCosts[year - 1];
        }

        public string Key { get { return Name.GetValue(); } }

        public override string ToString()
        {
            return Key;
        }

        decimal[] costsByYear;
        /// <summary>
        /// Parsed once from CostString with the invariant culture and cached in costsByYear, so
        /// later reads return that same array. The array has Helper.MAX_LTCF_YEARS slots, and years
        /// missing from the string stay 0. For example, "100,250" gives 100 for year 1, 250 for
        /// year 2 and 0 after that. The string must not hold more values than there are slots.
        /// </summary>
        public decimal[] AnnualCosts
        {
            get
            {
                if (costsByYear == null)
                {
                    int i = 0;
                    costsByYear = new decimal[Helper.MAX_LTCF_YEARS];
                    foreach (var cost in CostString.GetValue().Split(new char[] { ',' }))
                    {
                        costsByYear[i++] = decimal.Parse(cost, CultureInfo.InvariantCulture);
                    }
                }
                return costsByYear;
            }
        }

        #endregion ILifeCycleCost Members

    } // end class OriginalLifeCycleCost

    public class OriginalLifeCycleCosts : ThreadSafeCollection<OriginalLifeCycleCost>
    {
        public OriginalLifeCycleCosts(ICalculator parent) : base(parent) { }
        public OriginalLifeCycleCosts(ICalculator parent, int myID) : base(parent, myID) { }
        public OriginalLifeCycleCosts(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
        public OriginalLifeCycleCosts(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
            CompleteLoading();
        }

        public void CompleteLoading()
        {
            lock (cProValBase.AllLifeCycleCostData)
            {
                if (cProValBase.AllLifeCycleCostData.Any())
                {
                    foreach (var allData in cProValBase.AllLifeCycleCostData.Values)
                    {
                        OriginalLifeCycleCost tmp = new OriginalLifeCycleCost(this, -1);
                        tmp.Name.SetValue(allData.Key);
                        var sb = new StringBuilder();
                        // Rebuilds the cost text from year 1 through Helper.MAX_LTCF_YEARS with
                        // the invariant culture, so AnnualCosts on the copy parses back to the
                        // same values.
                        sb.Append(allData.GetCostByYear(1).ToString(CultureInfo.InvariantCulture));
                        for (byte i = 2; i <= Helper.MAX_LTCF_YEARS; i++)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, ",{0}", allData.GetCostByYear(i));
                        }
                        tmp.CostString.SetValue(sb.ToString());
                        var existing = this.FirstOrDefault(item => item.Key == allData.Key);
                        if (existing != null)
                        {
                            this.Remove(existing);
                        }
                        this.Add(tmp);
                    }
                }
                else
                {
                    foreach (var item in this)
                    {
                        cProValBase.AllLifeCycleCostData.Add(item.Key, item);
                    }
                }
            }
        }
    } // end class OriginalLifeCycleCosts
}
