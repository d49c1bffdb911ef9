/*
 * Keeps a list of rent entries ordered by the year each entry runs to, and answers which entry
 * applies to a given year. A new entry goes in at its year's position, or overwrites the fields of
 * an existing entry for the same year. ReBuild renumbers start years, pushes out-of-order years
 * forward and drops entries past the maximum cashflow year. It also makes sure an entry ends at
 * that maximum and fills unset entries from the entry that covers them. ReBuild runs at
 * construction, after deserialization and through the dependency registered in the constructor.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    [PriorityQueue(PriorityQueues.UI)]
    public class cRents : ThreadSafeCollection<cRent>
    {
        /// <summary>
        /// CalcMethod value that marks an entry whose figures have not been chosen. GetValueForYear
        /// skips such entries and ReBuild fills them in.
        /// </summary>
        public const string IgnoredKeyword = "Not set";

        public cRents(ICalculator parent, int propID) : this(parent, (PropertyInfo)null, propID) { }

        public cRents(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            // The dependency is handed a MethodInfo, so ReBuild is found by name through
            // ReBuildMethod; renaming ReBuild breaks this lookup.
            RegisterDependency(propID, 6383, new MethodInstance() { method = ReBuildMethod });
            ReBuild();
        }

        private static MethodInfo _ReBuildMethod;
        private static MethodInfo ReBuildMethod
        {
            get
            {
                if (_ReBuildMethod == null)
                {
                    _ReBuildMethod = typeof(cRents).GetMethod("ReBuild", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                }
                return _ReBuildMethod;
            }
        }


        public cRent AddNew(short year)
        {
            return AddNew(year, null);
        }

        public cRent AddNew(short year, int? idx)
        {
            cRent newItem = new cRent(this, 6663);
            // New entries start as Not set, so ReBuild copies figures into them from the entry
            // that covers their year.
            newItem.CalcMethod.SetValue(IgnoredKeyword);
            newItem.Year.SetValue(year);
            if (idx != null)
            {
                Insert(idx.Value, newItem, !IsDeserializing);
            }
            else
            {
                Add(newItem);
            }
            return newItem;
        }

        public override void Add(cRent item)
        {
            // When the year already exists, the existing entry takes the new entry's Value,
            // CalcMethod, Amount and AmountFormat, and the passed item itself is not added.
            if (ContainsToYear(item.Year))
            {
                SetValueForYear(item.Year, item);
            }
            else
            {
                // Otherwise the item goes before the first entry with a later year, or at the end,
                // which keeps the list in year order.
                int counter = 0;
                // Only if this item is new do we add it at the correct index. 
                // otherwise we will just change the attributes of the existing item.
                foreach (var thisItem in this)
                {
                    if (thisItem.Year > item.Year)
                    {
                        base.Insert(counter, item, !IsDeserializing);
                        return;
                    }

                    counter++;
                }

                base.Add(item, !IsDeserializing);
            }
        }

        public override void AfterDeserialize()
        {
            // do not remove, we need to force a rebuild after deserialization.
            base.AfterDeserialize();
            ReBuild();
        }

        /// <summary>
        /// A missing year met before a later entry is inserted directly at that position. Only when
        /// every entry has an earlier year does the item fall through to Add.
        /// </summary>
        public void SetValueForYear(short toYear, cRent newValue)
        {
            int counter = 0;

            // look for the one where the year is the one we want.
            foreach (cRent thisC in this)
            {
                if (thisC.Year.GetValue() == toYear)
                {
                    thisC.Value.SetValue(newValue.Value.GetValue());
                    thisC.CalcMethod.SetValue(newValue.CalcMethod.GetValue());
                    thisC.Amount.SetValue(newValue.Amount.GetValue());
                    thisC.AmountFormat.SetValue(newValue.AmountFormat.GetValue());
                    return;
                }
                if (thisC.Year.GetValue() > toYear)
                {
                    Insert(counter, newValue, !IsDeserializing);
                    return;
                }
                counter++;
            }

            Add(newValue);
        }

        public bool ContainsToYear(short year)
        {
            // Null entries are skipped. Any exception during the scan is logged and reported as
            // not found.
            try
            {
                foreach (var item in this)
                {
                    if (item == null) continue;
                    if (year == item.Year.GetValue())
                        return true;
                }
            }
            catch (Exception exp)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Converter.WriteToLog(() => exp.Message);
            }

            return false;
        }

        public cRent GetValueForYear(int year)
        {
            // Casting through byte wraps the year modulo 256, so 300 looks up year 44 and -1 looks
            // up year 255.
            return GetValueForYear((short)(byte)year);
        }

        /// <summary>
        /// Returns a new list sorted by year. If sorting throws, the error is written out and a
        /// copy in the current order is returned instead.
        /// </summary>
        public List<cRent> Sorted()
        {
            try
            {
                return this.OrderBy(ty => ty.Year.GetValue()).ToList();
            }
            catch (Exception e)
            {
                HelperFuncs.Writeline(e);
            }
            return this.ToList();
        }

        /// <summary>
        /// Picks the first set entry, in year order, whose year is at or after the requested year.
        /// Example: with set entries to years 5 and 10, year 3 gives the 5 entry and year 7 gives
        /// the 10 entry. Year 12 finds none and falls back to the last entry in list order, which
        /// may be Not set. On an exception the failure is logged and whatever was found so far,
        /// normally null, is returned.
        /// </summary>
        public cRent GetValueForYear(short year)
        {
            cRent rv = null;
            try
            {
                short? toYear = null;
                foreach (var rent in Sorted())
                {
                    if (rent == null || rent.Value == null || rent.CalcMethod.GetValue() == IgnoredKeyword)
                        continue;
                    if (year <= rent.Year.GetValue())
                    {
                        toYear = (short)rent.Year.GetValue();
                        rv = rent;
                        break;
                    }
                }

                if (toYear == null)
                {
                    rv = this.LastOrDefault();
                }
            }
            catch (Exception exp)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Converter.WriteToLog(() => exp.Message);

            }
            return rv;
        }
        
        /// <summary>
        /// Entries cover consecutive ranges. The first starts at year 1 and each later one starts
        /// the year after the previous entry's Year; after an entry to year 10 the next starts at
        /// 11.
        /// </summary>
        public byte GetFromYearAtIndex(int index)
        {
            if (index == 0)
            {
                return 1;
            }
            return (byte)(this[index - 1].Year.GetValue() + 1);
        }

        /// <summary>
        /// With isPercent, an amt of 5 scales both Amount and Value by 1.05; otherwise amt is added
        /// to both. A null Value stays null.
        /// </summary>
        public void AdjustBy(decimal amt, bool isPercent)
        {
            foreach (var rent in this)
            {
                if (isPercent)
                {
                    rent.Amount.SetValue(rent.Amount.GetValue() * (1 + (amt / 100)));
                    rent.Value.SetValue(rent.Value.GetValue() * (1 + (amt / 100)));
                }
                else
                {
                    rent.Amount.SetValue(rent.Amount.GetValue() + amt);
                    rent.Value.SetValue(rent.Value.GetValue() + amt);
                }
            }
        }


        /// <summary>
        /// Uses the first entry in list order. An empty list gives 0, and a first entry with a null
        /// Value throws InvalidOperationException.
        /// </summary>
        public double AsDouble()
        {
            if (Count > 0)
                return (double)this.First().Value.GetValue().Value;
            else
                return 0;
        }

        public QueueNode QueueNode_ReBuild { get; set; }

        /// <summary>
        /// Skipped while deserializing because AfterDeserialize calls it once loading ends.
        /// </summary>
        public void ReBuild()
        {
            if (IsDeserializing)
                return;

            lock (this)
            {
                var itemsToRemove = new List<cRent>();
                var foundExtraItems = false;
                byte lastYear = 0;
                foreach (var rent in this)
                {
                    // Each entry starts the year after the previous entry's Year, as it stood
                    // after the previous pass; the first starts at 1.
                    rent.FromYear.Value.Value = (short)(byte)(lastYear + 1);
                    if (foundExtraItems)
                    {
                        itemsToRemove.Add(rent);
                        continue;
                    }
                    // An entry that reaches MAX_LTCF_YEARS is kept, but every entry after it is
                    // collected for removal.
                    if ((byte)rent.Year.GetValue() >= (byte)Helper.MAX_LTCF_YEARS)
                    {
                        foundExtraItems = true;
                    }
                    else
                    {
                        // An entry whose year is below the previous one is moved to the previous
                        // year plus one, except when the previous year was 1. Example: years 5, 3,
                        // 12 become 5, 6, 12, with start years 1, 6, 7.
                        if (lastYear != 1)
                        {
                            if (rent.Year.GetValue() < lastYear)
                            {
                                byte newYear = (byte)(lastYear + 1);
                                rent.Year.Value.Value = (short)newYear;
                                if (newYear >= (byte)Helper.MAX_LTCF_YEARS)
                                {
                                    foundExtraItems = true;
                                }
                            }
                        }
                    }
                    lastYear = (byte)rent.Year.GetValue();
                }

                foreach (var thisRent in itemsToRemove)
                {
                    Remove(thisRent);
                }
                // Guarantees the list ends at the maximum year. The added entry is Not set, and
                // the next loop fills it.
                if (this.ContainsToYear((short)Helper.MAX_LTCF_YEARS) == false)
                {
                    this.AddNew((short)(byte)Helper.MAX_LTCF_YEARS);
                }
                foreach (var rent in this)
                {
                    // A Not set entry takes the figures of the entry GetValueForYear picks for its
                    // year. That lookup skips Not set entries, so the entry copies the next set
                    // entry at or after it, or the last entry when none follows.
                    if (rent.CalcMethod.GetValue() == IgnoredKeyword)
                    {
                        rent.Amount.SetValue(GetValueForYear((short)rent.Year).Amount.GetValue());
                        rent.Value.SetValue(GetValueForYear((short)rent.Year).Value.GetValue());
                        rent.AmountFormat.SetValue(GetValueForYear((short)rent.Year).AmountFormat.GetValue());
                        rent.CalcMethod.SetValue(GetValueForYear((short)rent.Year).CalcMethod.GetValue());
                    }
                }
            }
        }
    }
}
