/*
 * Stores a month-by-month series of optional decimal amounts, each item pairing a Month index with
 * a Value. Saving writes a Count attribute and then, in month order, only the items whose value is
 * non-null and larger than 0.1 in magnitude. Loading reads Count back and lets the base load the
 * written items. saxFinishCustomDeserialization then inserts a placeholder for every missing
 * month, so the series again runs from month 0 to Count minus 1.
 */
using DRABETRO.BL.Core;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ProValCashflow;

namespace ProValLS.BusinessRules
{
    public class ManualSpreadingItem : cProValBase
    {
        public ManualSpreadingItem(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }
        public ManualSpreadingItem(ICalculator parent, int propID) : base(parent, propID) { }

        [PropID(5389)]
        public Answer<int> Month { get; internal set; }

        [PropID(5390)]
        public Answer<decimal?> Value { get; internal set; }
    }

    public class ManualSpreadingData
        : ThreadSafeCollection<ManualSpreadingItem>
    {
        /// <summary>
        /// Count read from the saved attribute. It stays null when no Count attribute was read, and
        /// then the gap filling after load is skipped.
        /// </summary>
        private int? _count;
        public ManualSpreadingData(ICalculator parent) : base(parent) { }
        public ManualSpreadingData(ICalculator parent, int myID) : base(parent, myID) { }

        public ManualSpreadingData(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
        public ManualSpreadingData(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID) { }

        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            writer.WriteStartElement(_CollectionItemsTag);
            // Count is the full item count, including items skipped below, so that loading can
            // rebuild the series to its original length.
            writer.WriteAttributeString("Count", Count.ToString());

            foreach (var thisVal in GetSortedItems())
            {
                var val = thisVal.Value.GetValue();
                // Null values and values within 0.1 of zero are not written; on load they come
                // back as placeholders that carry just a Month.
                if (val != null && Math.Abs(val.Value) > 0.1m)
                {
                    thisVal.Serialize(writer, thisVal.GetType().Name);
                }
            }

            writer.WriteEndElement();
        }

        public override bool saxDeserialiseAttribute(string name, string value)
        {
            if (name == "Count")
            {
                // int.Parse throws on text that is not a whole number.
                _count = int.Parse(value);
                return true;
            }
            return base.saxDeserialiseAttribute(name, value);
        }
        
        public override bool saxCustomDeserialize()
        {
            return true;
        }
        
        public override void saxFinishCustomDeserialization()
        {
            if (_count != null)
            {
                var monthsUsed = this.Select(manualItem => manualItem.Month.GetValue()).OrderBy(month => month).ToList();
                // Count is added as a final stop so that months after the last saved item, up to
                // Count minus 1, are filled too.
                if (!monthsUsed.Contains(_count.Value))
                {
                    monthsUsed.Add(_count.Value);
                }

                // Example: saved months 2 and 5 with Count 7 give monthsUsed [2, 5, 7].
                // Placeholders for months 0, 1, 3, 4 and 6 are inserted at indices equal to their
                // month, and counter steps over 2 and 5, leaving seven items in month order.
                // Inserting by index relies on the loaded items already being in month order, as
                // Serialize writes them.
                int counter = 0;
                foreach (var month in monthsUsed)
                {
                    for (; counter < month; counter++)
                    {
                        var newItem = new ManualSpreadingItem(this, 5391);
                        newItem.Month.SetValue(counter);
                        Insert(counter, newItem);
                    }
                    counter++;
                }
            }
        }

        /// <summary>
        /// Clears each value to null but keeps every item, so the series length and months stay
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            foreach (var thisSpreading in this)
            {
                //should keep the ID!
                thisSpreading.Value.SetValue(null);
            }
        }

        /// <summary>
        /// Returns values in the collection's current order, not re-sorted by month; placeholders
        /// filled in after load are included.
        /// </summary>
        public decimal?[] ToArray()
        {
            return this.Select(manualItem => manualItem.Value.GetValue()).ToArray();
        }

        private ManualSpreadingItem[] GetSortedItems()
        {
            return this.OrderBy(manualItem => manualItem.Month.GetValue()).ToArray();
        }


    }
}
