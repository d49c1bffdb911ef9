/*
 * Holds subsidy sources that can be spread over the cashflow, with a collection that looks items
 * up by source name. When an item's spread method is Manual, LoadManualSpreading finds the
 * matching subsidy source in the appraisal's cashflow by ID and name. It walks the cashflow's
 * years, quarters and months, writes each month's manual amount into that source's slot and rolls
 * the written amounts up into quarter and year totals. A mismatch between the item and the
 * cashflow lists stops the load with an exception.
 */
using ProValCashflow;
using DRABETRO.BL.Core;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cSubsidyTotalPerUnits
        : ThreadSafeCollection<cSubsidyTotalPerUnit>
    {
        public cSubsidyTotalPerUnits(ICalculator parent) : base(parent) { }
        public cSubsidyTotalPerUnits(ICalculator parent, int myID): base(parent, myID) { }

        public cSubsidyTotalPerUnits(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
        public cSubsidyTotalPerUnits(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID) { }

        /// <summary>
        /// Returns the first item whose Source equals the name, or null if none does; the indexer
        /// is left out of XML and JSON output.
        /// </summary>
        [XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public override cSubsidyTotalPerUnit this[string name]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.Source == name) return item;
                }

                return null;
            }
        }
    }

    public class cSubsidyTotalPerUnit
        : SpreadableBase, IManualSpreadingItem
    {
        public cSubsidyTotalPerUnit(ICalculator parent, int propID) : this(parent, (PropertyInfo)null, propID) { }

        /// <summary>
        /// The Guid identifies the item against the cashflow's subsidy sources; the integer Id
        /// below is a separate value.
        /// </summary>
        private Guid _ID = Guid.Empty;
        private int _Id;
        public cSubsidyTotalPerUnit(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        { }

        [PropID(5211)]
        public Answer<string> Source { get; internal set; }

        [PropID(5212)]
        public Answer<decimal?> Value { get; internal set; }

        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public override Guid GetID()
        {
            return ID;
        }
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        /// <summary>
        /// Gets the manual spreading data underlying this item.
        /// It should be unnecessary to use this method.
        /// </summary>
        public decimal?[] GetManualSpreadingData()
        {
            // Returns values in ManualSpreading's list order, one per month.
            return ManualSpreading.Select(i => i.Value.GetValue()).ToArray();
        }

        public override string GetName()
        {
            return Source.GetValue();
        }

        /// <summary>
        /// Gives the base class the subsidy value collection of a cashflow item.
        /// </summary>
        protected override MTObservableCollection<CombinedCashflowItemSettings<decimal>> findCollection(CashflowItem item)
        {
            return item.SubsidyValues;
        }

        public override void LoadManualSpreading()
        {
            // Nothing happens when there is no manual data or when the spread method is not
            // Manual.
            if (ManualSpreading.Count == 0)
            {
                return;
            }

            if (SpreadMethod.GetValue() != Interfaces.SpreadMethods.Manual)
            {
                return;
            }

            lock (ManualSpreading)
            {
                var cf = Appraisal.Cashflow;
                var cfSubsidySources = cf.SubsidySources;
                // The cashflow's subsidy source must share this item's ID and have a Value equal
                // to Source. Its position in SubsidySources then becomes the index used for every
                // year, quarter and month value collection.
                var settingItem = cfSubsidySources.FirstOrDefault(setting => setting.ID == ID);
                if (settingItem == null || !(string.Equals(settingItem.Value, Source)))
                {
                    throw new Exception("Spreading aborted because lists are out of sync.");
                }
                var settingIndex = cfSubsidySources.IndexOf(settingItem);

                // Each cashflow year advances the month index by 12, so the third year starts at
                // manual month 24.
                var monthIndex = 0;
                foreach (var cfYear in cf)
                {
                    LoadManualSpreading(settingIndex, monthIndex, cfYear);
                    monthIndex = monthIndex + 12;
                }
            }
        }


        /// <summary>
        /// A year's total is the sum of what its quarters wrote. It is stored only when non-zero,
        /// so a year with nothing written keeps its existing value.
        /// </summary>
        private void LoadManualSpreading(int collectionIndex, int monthIndex, CashflowYear year)
        {
            var total = 0m;
            foreach (CashflowQuarter quarter in year.Children)
            {
                total = total + LoadManualSpreading(collectionIndex, monthIndex, quarter);
                // Quarters step by 3, assuming three months each; the third quarter of the second
                // year starts at month 12 + 6 = 18.
                monthIndex = monthIndex + 3;
            }
            if (total != 0)
            {
                var valueCollection = year.SubsidyValues;
                if (valueCollection == null)
                {
                    throw new Exception("Spreading aborted because lists are out of sync.");
                }
                valueCollection[collectionIndex].Value = total;
            }
        }

        private decimal LoadManualSpreading(int collectionIndex, int monthIndex, CashflowQuarter quarter)
        {
            var total = 0m;
            foreach (CashflowMonth month in quarter.Children)
            {
                // Months past the end of the manual data contribute nothing but still advance the
                // index.
                if (monthIndex < ManualSpreading.Count)
                {
                    total = total + LoadManualSpreading(collectionIndex, monthIndex, month);
                }
                monthIndex = monthIndex + 1;
            }
            if (total != 0)
            {
                var valueCollection = quarter.SubsidyValues;
                if (valueCollection == null)
                {
                    throw new Exception("Spreading aborted because lists are out of sync.");
                }
                valueCollection[collectionIndex].Value = total;
            }
            return total;
        }

        private decimal LoadManualSpreading(int collectionIndex, int monthIndex, CashflowMonth month)
        {
            var monthValues = month.SubsidyValues;
            if (monthValues == null)
            {
                throw new Exception("Spreading aborted because lists are out of sync.");
            }
            var monthValue = monthValues[collectionIndex];
            var manualSpreadValue = ManualSpreading[monthIndex].Value.GetValue();

            // A month is written only when its manual value is set and differs from the month's
            // own Value; otherwise it adds 0 to the quarter total.
            if (manualSpreadValue != null && month.Value != manualSpreadValue.Value)
            {
                monthValue.Value = manualSpreadValue.Value;
                return manualSpreadValue.Value;
            }
            return 0;
        }

        /// <summary>
        /// Also clears the manual spreading data whenever that list exists.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ManualSpreading?.Clear();
        }
    }
}
