/*
 * Keeps an ordered sequence of ToYear bands, where each band runs from the year after the previous
 * band's Year up to its own Year and carries one value. It answers per-year questions through
 * arrays that are built lazily up to MaxYear. ReBuild repairs the sequence: it renumbers FromYear,
 * drops bands past the maximum and ensures a closing band at MaxYear. It runs at construction,
 * after deserialization and, through a registered dependency, when another property changes. Every
 * insert path invalidates the cache, so the next lookup rebuilds it under _cacheLock. ToYears is
 * the concrete form: it creates plain ToYear items and pushes answers into each item's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using System.Reflection;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{

    /// <summary>
    /// Base for ToYear collections; subclasses must override CreateNew, because AddNew,
    /// SetValueForYear and ReBuild all build new items through it.
    /// </summary>
    [PriorityQueue(PriorityQueues.Critical)]
    public abstract class ToYearsBase<T> : ThreadSafeCollection<T>
            where T : ToYear
    {
        /// <summary>
        /// Guards building and clearing of the four caches below, so lookups never see a half-built
        /// set.
        /// </summary>
        internal object _cacheLock;
        /// <summary>
        /// Value in effect for each year, indexed 0..MaxYear; null means the collection is not
        /// cached yet, and cache() tests only this field.
        /// </summary>
        internal decimal?[] _fullCache;
        /// <summary>
        /// FromYear values of non-ignored items, clamped so they never exceed the item's Year; used
        /// as a set.
        /// </summary>
        internal Dictionary<short, bool> _fromYearCache;
        internal Dictionary<short, bool> _toYearCache;
        /// <summary>
        /// Item in effect for each year, indexed the same way as _fullCache.
        /// </summary>
        internal T[] _fullToYearInstancesCache;

        /// <summary>
        /// Upper year bound; cache arrays have MaxYear + 1 slots and ReBuild removes or clamps
        /// items beyond it.
        /// </summary>
        public short MaxYear;

        public ToYearsBase(ICalculator parent, int propID) :
            this(parent, null, propID)
        {
            
        }

        public ToYearsBase(ICalculator parent, PropertyInfo parentProperty, int propID) :
            base(parent, parentProperty, propID)
        {
            _cacheLock = new object();
            MaxYear = (short)Helper.MAX_LTCF_YEARS;
            // Registers ReBuild, found by reflection, so it reruns when the dependency identified
            // by these ids fires.
            RegisterDependency(propID, 6383,
                new MethodInstance() { method = ReBuildMethod });
            // On an empty collection this appends a single item whose Year is MaxYear, so a new
            // collection starts with one band covering every year.
            ReBuild();
        }

        /// <summary>
        /// Returns false as soon as any FromYear or Year value appears on more than one item; an
        /// empty collection returns true.
        /// </summary>
        public bool Check()
        {
            bool ret = true;
            foreach (T item in this)
            {
                if (this.Count(ty => ty.FromYear == item.FromYear) > 1) { return false; }
                if (this.Count(ty => ty.Year == item.Year) > 1) { return false; }
            }
            return ret;
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            ReBuild();
        }

        /// <summary>
        /// Static field, so each closed generic type keeps its own cached MethodInfo.
        /// </summary>
        static MethodInfo _ReBuildMethod;
        static private MethodInfo ReBuildMethod
        {
            get
            {
                if (_ReBuildMethod == null)
                {
                    // Looked up once and reused, because ToYearsBase<T> has only one method of
                    // this name.
                    _ReBuildMethod = typeof(ToYearsBase<T>).GetMethod("ReBuild",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance |
                        BindingFlags.FlattenHierarchy | BindingFlags.Static);
                }
                return _ReBuildMethod;
            }
        }

        protected virtual T CreateNew()
        {
            throw new NotImplementedException("CreateNew needs to be overridden.");
        }

        /// <summary>
        /// Add a new to year with a year that is not already taken
        /// </summary>
        /// <returns>The new ToYear Object</returns>
        public T AddNew()
        {
            // Finds the smallest positive year not yet used; with years 1, 2 and 4 present it
            // picks 3.
            int year = 1;
            while (ContainsToYear((short)year)) { year++; }
            return AddNew((short)year,
                null);
        }

        public T AddNew(short year)
        {
            return AddNew(year,
                null);
        }

        /// <summary>
        /// If the year is already present, the existing item is returned unchanged and idx is
        /// ignored; with idx the item goes to that exact position without checking order, otherwise
        /// Add places it by year.
        /// </summary>
        public T AddNew(short year, int? idx)
        {
            if (ContainsToYear(year))
            {
                return GetToYearForYear(year);
            }
            T toYear = CreateNew();
            toYear.Year.SetValue(year);
            if (idx.HasValue)
            {
                Insert(idx.Value, toYear, !IsDeserializing);
            }
            else
            {
                Add(toYear);
            }
            return toYear;
        }

        /// <summary>
        /// Same as AddNew(year, idx), except that an existing year gets its value overwritten with
        /// value, and a new item also receives its value and Ignore flag.
        /// </summary>
        public T AddNew(short year, int? idx, decimal? value, bool ignore = false)
        {
            if (ContainsToYear(year))
            {
                SetValueForYear(year, value);
                return GetToYearForYear(year);
            }
            T toYear = CreateNew();
            toYear.Year.SetValue(year, value.HasValue);
            toYear.Value.SetValue(value, value.HasValue);
            toYear.Ignore.SetValue(ignore);
            if (idx.HasValue)
            {
                Insert(idx.Value, toYear, !IsDeserializing);
            }
            else
            {
                Add(toYear);
            }
            return toYear;
        }

        public IList<T> Sorted()
        {
            // Returns a new ordered list; the collection itself is not reordered.
            return this.OrderBy(c => c.Year.GetValue()).ToList<T>();
        }

        /// <summary>
        /// Keeps items in ascending Year order: with years 5 and 40 present, adding 12 inserts it
        /// at index 1. A duplicate year only copies the new item's value onto the existing one, and
        /// the passed item is not stored.
        /// </summary>
        public override void Add(T item)
        {
            if (ContainsToYear((short)item.Year))
            {
                SetValueForYear((short)item.Year, item.Value);
                return;
            }
            else
            {
                int i = 0;
                foreach (T tmpItem in this)
                {
                    if ((short)tmpItem.Year > (short)item.Year)
                    {
                        Insert(i, item, !IsDeserializing);
                        return;
                    }
                    i++;
                }
                // No existing year is larger, so the item goes at the end.
                Add(item, !IsDeserializing);
            }
        }

        public override void Add(T item, bool notify)
        {
            base.Add(item, notify);
            // Any structural change must clear the caches, or lookups would keep answering from
            // the old layout.
            InvalidateCache();
        }

        public override void Insert(int index, T item)
        {
            base.Insert(index, item);
            InvalidateCache();
        }

        public override void Insert(int index, T item, bool notify)
        {
            base.Insert(index, item, notify);
            InvalidateCache();
        }

        public void InvalidateCache()
        {
            lock (_cacheLock)
            {
                _fromYearCache = null;
                _toYearCache = null;
                _fullToYearInstancesCache = null;
                _fullCache = null;
            }
        }

        /// <summary>
        /// Walks items in order, filling every slot from the current position up to each
        /// non-ignored item's Year with that item's value. Example with MaxYear 40: Year 5 value
        /// 10, then Year 40 value 20 gives slots 0..5 = 10 and 6..40 = 20. Ignored items are
        /// skipped, so their years take the next non-ignored value. The caller must hold
        /// _cacheLock; the lock here is reentrant.
        /// </summary>
        private void cache()
        {
            lock (_cacheLock)
            {
                // Already built; InvalidateCache nulls this field to force a rebuild.
                if (_fullCache != null) { return; }
                _fromYearCache = new Dictionary<short, bool>();
                _toYearCache = new Dictionary<short, bool>();
                _fullToYearInstancesCache = new T[MaxYear + 1];
                _fullCache = new decimal?[MaxYear + 1];
                short i = 0;
                T lastToYear = null;
                decimal? val = null;
                foreach (T ty in this)
                {
                    if (ty == null) { continue; }
                    if (!ty.Ignore.GetValue())
                    {
                        short year = ty.Year.GetValue();
                        if (year > MaxYear) { year = MaxYear; }
                        short fromYear = ty.FromYear.GetValue();
                        if (fromYear > year) { fromYear = year; }
                        val = ty.Value.GetValue();
                        _fromYearCache[fromYear] = true;
                        _toYearCache[year] = true;
                        // Because i only moves forward, an item whose Year is below an earlier
                        // item's Year fills no slots.
                        for (; i <= year && i <= MaxYear; i++)
                        {
                            _fullCache[i] = val;
                            _fullToYearInstancesCache[i] = ty;
                        }
                        lastToYear = ty;
                    }
                }
                // Slots after the last non-ignored item repeat its value and instance; with no
                // such item they stay null.
                while (i <= MaxYear)
                {
                    _fullCache[i] = val;
                    _fullToYearInstancesCache[i] = lastToYear;
                    i++;
                }
            }
        }

        /// <summary>
        /// Shifts the incoming year down one at a time until it is free, then inserts it in year
        /// order through the base methods, passing notify as false while IsDeserializing is set.
        /// </summary>
        new public void DeserialiseAdd(T item)
        {
            IsDeserializing = true;
            while (ContainsToYear((short)item.Year))
            {
                item.Year.SetValue((short)((short)item.Year - 1), false);
            }
            int i = 0;
            foreach (T tmpItem in this)
            {
                if ((short)tmpItem.Year > (short)item.Year)
                {
                    base.Insert(i, item, !IsDeserializing);
                    IsDeserializing = false;
                    return;
                }
                i++;
            }
            base.Add(item, !IsDeserializing);
            IsDeserializing = false;
        }

        /// <summary>
        /// Percent mode multiplies by 1 + amt/100, so amt 10 turns 50 into 55; otherwise amt is
        /// added. Null values stay null through the lifted arithmetic.
        /// </summary>
        public void AdjustBy(decimal amt, bool isPercent)
        {
            foreach (T ty in this)
            {
                ty.Value.SetValue(isPercent ? ty.Value.GetValue() * (1 + (amt / 100)) : ty.Value.GetValue() + amt);
            }
        }

        public double AsDouble()
        {
            if (Count > 0)
            {
                // Reads only the first item's value.
                decimal? d = (this.First() as ToYear).Value.GetValue();
                return (double)(d.Value);
            }
            return 0.0;
        }

        public QueueNode QueueNode_ReBuild { get; set; }

        /// <summary>
        /// Fixes any errors in the sequence.  IE Where To Year is not equal to From Year Also, ordering by year required.
        /// </summary>
        public void ReBuild()
        {
            // Skipped while items are being loaded; AfterDeserialize calls it again once loading
            // ends.
            if (IsDeserializing) { return; }
            lock (this)
            {
                // When duplicate years or FromYears exist among more than two items, the first
                // band spanning 1 to MAX_LTCF_YEARS is removed.
                if (!Check() && Count > 2)
                {
                    List<T> ruleOutYears = new List<T>();
                    foreach (T item in this)
                    {
                        if ((short)item.FromYear == 1 && (short)item.Year == Helper.MAX_LTCF_YEARS)
                        {
                            ruleOutYears.Add(item);
                            break;
                        }
                    }
                    foreach (T item in ruleOutYears)
                    {
                        Remove(item);
                    }
                }

                List<T> idsToRemove = new List<T>();
                bool max = false;
                short lastID = 0;
                // Recomputes each FromYear from the previous Year: years 5, 12 and 40 become bands
                // 1–5, 6–12 and 13–40. Once an item reaches MaxYear, every later item is removed,
                // as is any item beyond MaxYear.
                foreach (T item in this)
                {
                    item.FromYear.Value.Value = (short)(lastID + 1);
                    if (max || item.Year > MaxYear)
                    {
                        idsToRemove.Add(item);
                    }
                    else if (item.Year >= MaxYear)
                    {
                        max = true;
                    }
                    else if (lastID != 1 && item.Year.GetValue() < lastID && ((short)(lastID + 1) >= (short)Helper.MAX_LTCF_YEARS))
                    {
                        max = true;
                    }
                    // Set even for items queued for removal, so the next FromYear follows them.
                    lastID = item.Year;
                }
                foreach (T item in idsToRemove)
                {
                    Remove(item);
                }
                T last = this.LastOrDefault();
                // The sequence must end exactly at MaxYear; a last Year of 0 or beyond MaxYear is
                // clamped, otherwise a closing item copying the last value is appended.
                if (last == null || (short)last.Year != MaxYear)
                {
                    if (last != null)
                        if (last.Year.GetValue() == 0 || last.Year.GetValue() > MaxYear)
                        {
                            last.Year.SetValue(MaxYear);
                            // The goto leaves the lock block, which releases the lock, and skips
                            // appending because the last item now ends at MaxYear.
                            goto insertRatesChangedBlob;
                        }
                    T toYear = CreateNew();
                    toYear.Year.Value.Value = MaxYear;
                    toYear.Value.Value.Value = last == null ? (decimal?)null : last.Value.GetValue();
                    Add(toYear);
                }
            }
        insertRatesChangedBlob:
            foreach (T toYear in this)
            {
                // Items with no value take what GetValueForYear reports for their year, which is 0
                // where the cached slot is null.
                decimal? val = toYear.Value.GetValue();
                if (!val.HasValue)
                {
                    decimal nVal = GetValueForYear((short)toYear.Year);
                    toYear.Value.SetValue(nVal);
                }
            }
            NotifyRebuild();
        }

        /// <summary>
        /// Sets the value for a year
        /// </summary>
        /// <param name="toYear">The ToYear to be set</param>
        /// <param name="val">The value to set</param>
        public void SetValueForYear(int toYear, decimal? val)
        {
            SetValueForYear((short)toYear, val);
        }

        /// <summary>
        /// Sets the value for a year
        /// </summary>
        /// <param name="toYear">The ToYear to be set</param>
        /// <param name="val">The value to set</param>
        public void SetValueForYear(short toYear, decimal? val)
        {
            // Updates the item with this exact year, or inserts a new one before the first larger
            // year so the order holds; if none is larger, Add places it at the end.
            int i = 0;
            foreach (T ty in this)
            {
                if (ty.Year.GetValue() == toYear)
                {
                    ty.Value.SetValue(val);
                    return;
                }
                else if (ty.Year.GetValue() > toYear)
                {
                    T toAdd = CreateNew();
                    toAdd.Year.SetValue(toYear);
                    toAdd.Value.SetValue(val);
                    Insert(i, toAdd);
                    return;
                }
                i++;
            }
            T toAdd2 = CreateNew();
            toAdd2.Year.SetValue(toYear);
            toAdd2.Value.SetValue(val);
            Add(toAdd2);
        }

        public decimal GetValueForYear(int year)
        {
            return GetValueForYear((short)year);
        }

        /// <summary>
        /// Gets the value for a year.
        /// </summary>
        /// <param name="year">The year for which to get the value.</param>
        /// <returns>The Value For Year</returns>
        public decimal GetValueForYear(short year)
        {
            // Years at or above MaxYear + 1 return 0; a negative year passes the length test,
            // fails when indexing, and the catch also returns 0.
            try
            {
                lock (_cacheLock)
                {
                    cache();
                    if (_fullCache.Length > year)
                    {
                        return _fullCache[year] ?? 0.0M;
                    }
                }
            }
            catch (Exception exp)
            {
                HelperFuncs.Writeline(exp.Message);
                DebugOnly.Break(exp);
            }
            return 0.0M;
        }

        /// <summary>
        /// Returns true if the sequence contains a ToYear from the specified year.
        /// </summary>
        /// <param name="year">The from year to check for existence of.</param>
        /// <returns>True if the sequence contains From year year, false if not</returns>
        public bool ContainsFromYear(short year)
        {
            // Year 1 counts as present even when empty, since the first band always starts there.
            if (year == 1) { return true; }
            try
            {
                lock (_cacheLock)
                {
                    cache();
                    return _fromYearCache.ContainsKey(year);
                }
            }
            catch (Exception exp)
            {
                DebugOnly.Break();
                Converter.WriteToLog(() => exp.Message);
            }
            return false;
        }
        /// <summary>
        /// Gets the ToYear that applies to the given year
        /// </summary>
        /// <param name="year">Year to get the to year for</param>
        /// <returns>The ToYear covering the year, or the last one</returns>
        public T GetToYearForYear(short year)
        {
            try
            {
                lock (_cacheLock)
                {
                    cache();
                    // Out-of-range years fall through and return the last item, or null on an
                    // empty collection.
                    if (_fullToYearInstancesCache.Length > year)
                    {
                        return _fullToYearInstancesCache[year];
                    }
                }
            }
            catch (Exception exp)
            {
                HelperFuncs.Writeline(exp.Message);
                DebugOnly.Break(exp);
            }
            return this.LastOrDefault();
        }

        /// <summary>
        /// Check if thes sequence contains given year in the 'year' of the ToYear part
        /// </summary>
        /// <param name="year"></param>
        /// <returns>True if the sequence contains a ToYear Instance where ToYear Year is Year</returns>
        public bool ContainsToYear(short year)
        {
            // Scans items directly rather than the cache, so ignored items and unclamped years
            // count here.
            return this.Any(item => (short)item.Year == year);
        }

        /// <summary>
        /// Unlike ContainsToYear, this uses the cache, so only non-ignored items count and years
        /// above MaxYear appear as MaxYear.
        /// </summary>
        public bool ContainsValidToYear(short year)
        {
            try
            {
                lock (_cacheLock)
                {
                    cache();
                    return _toYearCache.ContainsKey(year);
                }
            }
            catch (Exception exp)
            {
                DebugOnly.Break();
                Converter.WriteToLog(() => exp.Message);
            }
            return false;
        }
    }

    [PriorityQueue(PriorityQueues.Critical)]
    public class ToYears : ToYearsBase<ToYear>, IAnswerSummaryBase
    {

        public ToYears(ICalculator parent, int propID) :
            this(parent, null, propID)
        {

        }

        public ToYears(ICalculator parent, PropertyInfo parentProperty, int propID) :
            base(parent, parentProperty, propID)
        {

        }

        protected override ToYear CreateNew()
        {
            // Each item is created with this collection as its parent and property id 6381.
            return new ToYear(this, 6381);
        }

        public void SetAnswer(object answer)
        {
            // The same answer goes to every band's value.
            foreach (ToYear to in this)
            {
                to.Value.SetAnswer(answer);
            }
        }
    }
}
