/*
 * Groups the per-unit allowance schedules, each a ToYears series: managing agent, management,
 * maintenance, service costs, reinstatement, other allowance and voids.
 */
using DRABETRO.BL.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cUnitAllowances : cProValBase
    {
        public cUnitAllowances(ICalculator parent, int propID) : this(parent, (PropertyInfo)null, propID) { }
        public cUnitAllowances(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }

        [PropID(5347)]
        public ToYears ManagingAgent { get; internal set; }

        [PropID(5348)]
        public ToYears ManagementAllowance { get; internal set; }

        [PropID(5349)]
        public ToYears MaintenanceAllowance { get; internal set; }

        [PropID(5350)]
        public ToYears ServiceCosts { get; internal set; }

        /// <summary>
        /// Property IDs do not follow declaration order: Reinstatement uses 5352 and OtherAllowance
        /// uses 5351.
        /// </summary>
        [PropID(5352)]
        public ToYears Reinstatement { get; internal set; }

        [PropID(5351)]
        public ToYears OtherAllowance { get; internal set; }

        [PropID(5353)]
        public ToYears Voids { get; internal set; }
    }
}
