/*
 * A thread-safe collection of cUnitType that can find a unit either by its Guid ID or by an
 * integer dwelling hash.
 */
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    [PriorityQueue(PriorityQueues.Fast)]
    public class cUnitTypes : ThreadSafeCollection<cUnitType>
    {
        /// <summary>
        /// UnitType uniqueness is a guaranteed by the DRABETRO key
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JsonIgnore]
        [XmlIgnore]
        public cUnitType this[Guid id]
        {
            get
            {
                // A linear search that returns the first match, or null when no unit has that ID.
                return this.FirstOrDefault(unit => unit.ID == id);
            }
        }

        public cUnitType GetUnitByDwelling(int hash)
        {
            // The stored DwellingID is tried first; per-unit hashes are computed only when no
            // stored value matches.
            cUnitType unit = this.FirstOrDefault(_unit => _unit.DwellingID == hash);
            if (unit != null)
            {
                return unit;
            }
            else
            {
                foreach (var _unit in this)
                {
                    // Hashes each unit index from 0 to SafeUnits minus one. For example, units
                    // with 3 and 2 units cost up to 5 GetHashCodeDwelling calls, and a unit with 0
                    // units is skipped.
                    for (int i = 0; i < _unit.SafeUnits; i++)
                    {
                        if (Injection.GetHashCodeDwelling(_unit, i) == hash)
                        {
                            return _unit;
                        }
                    }
                }
            }
            return null;
        }
        public cUnitTypes(ICalculator parent)
            : base(parent)
        {
        }

        public cUnitTypes(ICalculator parent, int myID)
            : base(parent, myID)
        {
        }

        public cUnitTypes(ICalculator parent, PropertyInfo parentProperty)
            : base(parent, parentProperty)
        {
        }

        public cUnitTypes(ICalculator parent, PropertyInfo parentProperty, int myID)
            : base(parent, parentProperty, myID)
        {
        }
    }
}
