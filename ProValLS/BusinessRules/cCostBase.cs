/*
 * Holds the shared answers and calculations for an appraisal cost. Each answer property is tied by
 * a PropID attribute to a number in cPropertyID, and each Calculate method declares with DependsOn
 * and Affects which of those numbers it reads and writes. The totals chain runs from input value
 * and type to Total, through inflation to InflatedAppliedTotal, then to VAT amount and gross
 * total. AddCostRows writes a list of costs into three parallel combined-cashflow row collections,
 * using each cost's allocated amount for the calculator the rows belong to, then syncs and sorts
 * those rows against one ordered ID list.
 */
#region References

using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProValCashflow;
using Newtonsoft.Json;
using System.Reflection;
using Interfaces;
#endregion

namespace ProValLS.BusinessRules
{

    /// <summary>
    /// Base class for appraisal costs. This class should not be instantiated directly. Use any of the derived classes instead.
    /// </summary>

    public abstract class cCostBase : SpreadableBase, INamed, IWarningSource
    {
        /// <summary> The PropIDs of the answers of a cost (DataLinkEnum.Questions.Cost_...).</summary>
        internal enum cPropertyID
        {
            /// <summary>
            /// These numbers link each answer property through its PropID attribute, and the
            /// DependsOn and Affects attributes on the calculation methods refer to the same
            /// numbers, so changing one value changes both links.
            /// </summary>
            AccountCode = 5392,
            Allocation = 5393,
            AppliesTo = 5394,
            Delete = 5401,
            GrossTotal = 5396,
            ID = 5398,
            Index = 5399,
            InflateTo = 5403,
            InflatedAppliedTotal = 5402,
            InflationBaseYear = 5404,
            InflationBaseYearEnd = 5405,
            InflationRate = 5406,
            InflationToYearOfReceipt = 5414,
            InputType = 5407,
            InputValue = 5408,
            Order = 5400,
            SetAside = 5412,
            Total = 5409,
            VatAmount = 5410,
            VatPercent = 5411,
            YearOfReceipt = 5413
        }

        public QueueNode QueueNode_CalculateTotal { get; set; }
        public QueueNode QueueNode_CalculateVatAmount { get; set; }
        public QueueNode QueueNode_CalculateGrossTotal { get; set; }
        public QueueNode QueueNode_CalculateInflatedAppliedTotal { get; set; }
        public QueueNode QueueNode_CalculateInflationBaseYearEnd { get; set; }
        public QueueNode QueueNode_UpdateToStringProperty { get; set; }

        #region Constructor

        /// <summary>
        /// This constructor can only be used to create an instance of a derived type.
        /// Use of this constructor is disallowed.
        /// Creating an instance of this base class will lead to invalid cashflow.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="parentProperty"></param>
        /// <param name="propID"></param>
        public cCostBase(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
        {
            // Every new cost gets a fresh Guid, which is later used as its cashflow row key. It
            // also starts as a lump sum, so CalculateTotal takes the input value unchanged until
            // the input type is altered.
            ID.SetValue(Guid.NewGuid());
            InputType.SetValue(cProValBase.LUMP_SUM);
        }

        /// <summary>
        /// This constructor can only be used to create an instance of a derived type.
        /// Use of this constructor is disallowed.
        /// Creating an instance of this base class will lead to invalid cashflow.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="propID"></param>
        public cCostBase(ICalculator parent, int propID) : base(parent, propID)
        {
            ID.SetValue(Guid.NewGuid());
            InputType.SetValue(cProValBase.LUMP_SUM);
        }

        #endregion

        #region Properties
        #region Private

        /// <summary>
        /// An empty or whitespace value here also counts as a lump sum; see IsBasedOnLumpSum.
        /// </summary>
        [PropID((int)cPropertyID.InputType)]
        public Answer<string> InputType { get; internal set; }

        #endregion

        #region WebService

        /// <summary>
        /// The input type is lowercased and checked for the substrings "per ac", "per hec" or "per
        /// ha". For example, "Per Hectare" becomes "per hectare", which contains "per hec" and so
        /// returns true. A null or empty input type returns false.
        /// </summary>
        [XmlIgnore]
        public bool IsBasedOnSiteArea => InputType.GetValue()?.ToLower() is string type && !string.IsNullOrEmpty(type) && (type.Contains("per ac") || type.Contains("per hec") || type.Contains("per ha"));

        /// <summary>
        /// Delete is excluded from both XML and JSON serialization.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)cPropertyID.Delete)]
        public AnswerLight<bool> Delete { get; internal set; }

        [PropID((int)cPropertyID.Index)]
        public AnswerLight<byte?> Index { get; internal set; }

        [PropID((int)cPropertyID.Order)]
        public AnswerLight<int> Order { get; internal set; }

        #endregion

        #region Public Nullable

        [PropID((int)cPropertyID.AccountCode)]
        public Answer<string> AccountCode { get; internal set; }

        [PropID((int)cPropertyID.InputValue)]
        public Answer<decimal?> InputValue { get; internal set; }

        [PropID((int)cPropertyID.AppliesTo)]
        public Answer<string> AppliesTo { get; internal set; }

        [PropID((int)cPropertyID.InflationBaseYear)]
        public Answer<string> InflationBaseYear { get; internal set; }

        [PropID((int)cPropertyID.InflationBaseYearEnd)]
        public AnswerLight<short?> InflationBaseYearEnd { get; internal set; }

        [PropID((int)cPropertyID.InflationRate)]
        public Answer<decimal?> InflationRate { get; internal set; }

        [PropID((int)cPropertyID.InflateTo)]
        public Answer<string> InflateTo { get; internal set; }

        [PropID((int)cPropertyID.InflatedAppliedTotal)]
        public Answer<decimal?> InflatedAppliedTotal { get; internal set; }

        [PropID((int)cPropertyID.VatPercent)]
        public Answer<decimal?> VatPercent { get; internal set; }

        [PropID((int)cPropertyID.GrossTotal)]
        public Answer<decimal?> GrossTotal { get; internal set; }

        [PropID((int)cPropertyID.Allocation)]
        public Answer<string> Allocation { get; internal set; } //the allocation table

        [PropID((int)cPropertyID.VatAmount)]
        public AnswerLight<decimal?> VatAmount { get; internal set; }

        [PropID((int)cPropertyID.Total)]
        public Answer<decimal?> Total { get; internal set; }

        [PropID((int)cPropertyID.SetAside)]
        public AnswerLight<bool> SetAside { get; internal set; }

        [PropID((int)cPropertyID.YearOfReceipt)]
        public Answer<int?> YearOfReceipt { get; internal set; }

        [PropID((int)cPropertyID.InflationToYearOfReceipt)]
        public AnswerLight<decimal?> InflationToYearOfReceipt { get; internal set; }

        #endregion
        #endregion

        #region Post Calculation

        [DependsOn((int)cPropertyID.YearOfReceipt)]
        [Affects((int)cPropertyID.YearOfReceipt)]
        public virtual void CalculateYearOfReceipt()
        {
            // Turns a calendar year of receipt into a year offset from the long-term cashflow
            // start. When the cashflow end year is 0, the window is taken as start plus
            // Helper.MAX_LTCF_YEARS.
            int start = Appraisal.LongTermCashflowStart.GetValue().Year;
            int fix = Appraisal.LongTermCashflowEnd.GetValue().Year;
            var end = fix == 0 ? start + Helper.MAX_LTCF_YEARS : fix;
            // Negative values, and values above MAX_LTCF_YEARS but below 2000, become 0. Values
            // from 0 to MAX_LTCF_YEARS match no branch and are kept as offsets. Because of this,
            // once start is a calendar year, running the method again on an offset such as 5
            // leaves it unchanged.
            if (YearOfReceipt < 0 || (YearOfReceipt > Helper.MAX_LTCF_YEARS && YearOfReceipt < 2000))
            {
                YearOfReceipt.SetValue(0);
            }
            else if (YearOfReceipt >= start && YearOfReceipt <= end)
            {
                // Example: with start 2020 and a year of receipt of 2025, the stored value becomes
                // 5.
                YearOfReceipt.SetValue(YearOfReceipt - start); //represents the Year Count year int val
            }
            else if ((YearOfReceipt >= 2000 && YearOfReceipt < start) || YearOfReceipt > end)
            {
                // Calendar years from 2000 upward that fall before the start or after the end of
                // the window are reset to offset 0.
                YearOfReceipt.SetValue(0);
            }
        }

        #region Totals
        [DependsOn((int)cPropertyID.InputValue)]
        [DependsOn((int)cPropertyID.InputType)]
        [DependsOn((int)cPropertyID.AppliesTo)]
        [Affects((int)cPropertyID.Total)]
        public virtual void CalculateTotal()
        {
            // A lump-sum cost with an applies-to factor that is null or not above zero keeps this
            // 0 as its total.
            decimal? result = 0m;

            // This factor only gates the lump-sum branch. Non-lump-sum inputs are scaled only by
            // the input type factor.
            decimal? appliesToFactor = CalculateCosts.GetAppliesToFactor(this);

            if (!IsBasedOnLumpSum)
            {
                // Example: an input of 1000 with an input type factor of 2.5 gives 2500. A null
                // input value gives a null total here.
                result = InputValue.GetValue() * CalculateCosts.GetAppliedInputTypeFactor(this);
            }
            else if (appliesToFactor > 0m)
            {
                result = InputValue.GetValue();
            }
            // Math.Round with no mode rounds halves to even, so 12.5 becomes 12 and 13.5 becomes
            // 14. A null result stays null instead of becoming 0.
            Total.SetValue(result == null ? null : new decimal?(Math.Round(result.Value)));
        }

        /// <summary>
        /// Calculate Vat Amount
        /// </summary>
        [DependsOn((int)cPropertyID.InflatedAppliedTotal)]
        [DependsOn((int)cPropertyID.VatPercent)]
        [Affects((int)cPropertyID.VatAmount)]
        public virtual void CalculateVatAmount()
        {
            // VatPercent is used as a fraction: an inflated total of 10000 and a VatPercent of 0.2
            // give a VatAmount of 2000. Unlike the totals, this amount is not rounded.
            if (InflatedAppliedTotal.GetValue() != null)
            {
                if (VatPercent.GetValue() != null)
                {
                    VatAmount.SetValue(InflatedAppliedTotal.GetValue() * VatPercent.GetValue().GetValueOrDefault());
                }
                else
                {
                    // With a total but no VAT rate, the VAT amount is 0 rather than null.
                    VatAmount.SetValue(0m);
                }
            }
            else
            {
                VatAmount.SetValue(null);
            }
        }

        [DependsOn((int)cPropertyID.InflatedAppliedTotal)]
        [DependsOn((int)cPropertyID.VatPercent)]
        [Affects((int)cPropertyID.GrossTotal)]
        public virtual void CalculateGrossTotal()
        {

            // A missing VAT rate counts as 0, so the gross total equals the inflated total. A null
            // inflated total gives a null gross total. Example: 10000 × (1 + 0.2) = 12000, then
            // rounded half-to-even.
            decimal? result = (decimal?)InflatedAppliedTotal * (1 + ((decimal?)VatPercent).GetValueOrDefault());
            GrossTotal.SetValue(result == null ? null : new decimal?(Math.Round(result.Value)));
        }
        #endregion

        #region Inflation
        [DependsOn((int)cPropertyID.Total)]
        [DependsOn((int)cPropertyID.InflationBaseYearEnd)]
        [DependsOn((int)cPropertyID.InflationRate)]
        [DependsOn((int)cPropertyID.InflateTo)]
        [Affects((int)cPropertyID.InflatedAppliedTotal)]
        public virtual void CalculateInflatedAppliedTotal()
        {

            // A null Total is treated as 0, so the inflated total is null only when the inflation
            // factor from CalculateCosts.GetInflation is null. The result is stored without
            // rounding.
            decimal? result = Total.GetValue().GetValueOrDefault() * CalculateCosts.GetInflation(this);
            InflatedAppliedTotal.SetValue(result);

        }

        /// <summary>
        /// Calculate the Inflation Base Year End
        /// </summary>
        [DependsOn((int)cPropertyID.InflationBaseYear)]
        [Affects((int)cPropertyID.InflationBaseYearEnd)]
        public virtual void CalculateInflationBaseYearEnd()
        {
            // An empty base year clears the year end. Otherwise Helper.GetFundingYearEnd derives
            // it from the base year text, and the result is narrowed to short.
            if (String.IsNullOrEmpty(InflationBaseYear.GetValue()))
            {
                InflationBaseYearEnd.SetValue((short?)null);
            }
            else
            {
                InflationBaseYearEnd.SetValue((short)Helper.GetFundingYearEnd(InflationBaseYear.GetValue()));
            }
        }
        #endregion

        #endregion

        #region Dispose
        public override void Dispose()
        {
            // The link to the appraisal is cleared before the base class disposes the rest.
            this.Appraisal = null;
            base.Dispose();
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Returns null during or after disposal so that Description is not read on a disposed
            // object.
            if (IsDisposing || IsDisposed)
            {
                return null;
            }
            // Produces text such as "TypeName - description", using the runtime type name of the
            // derived cost.
            return String.Format("{0} - {1}", this.GetType().Name, this.Description.Value.Value);
        }
        #endregion


        #region 
        /// <summary>
        /// Keeps the description, balance-to-forecast and totals row collections in step: every row
        /// added or updated in one is also written to the other two with the same ID and
        /// editability. The unit row comes first, then an optional extra row, then one row per
        /// cost.
        /// </summary>
        internal static void AddCostRows(CombinedCashflow cashflow
            , CombinedCashflow.SettingsCollection<string> cashflowRowsDescriptions
            , CombinedCashflow.SettingsCollection<decimal> cashflowRowsBalanceToForecast
            , CombinedCashflow.SettingsCollection<decimal> cashflowRowsTotals
            , Guid unitCostID
            , string unitCostName
            , decimal unitCostValue
            , bool unitCostisEditable
            , IEnumerable<cCostBase> costList
            , ICalculatorBase instance
            , Guid? extraID = null
            , string extraName = null
            , decimal? extraValue = null
            , bool extraCostIsEditable = false
        )
        {
            // synchronise and add for the unit / cost
            if (!CombinedCashflowInjector.Contains(cashflowRowsDescriptions, unitCostID))
            {
                // The unit row is only added when its ID is missing from the descriptions. Its
                // total is not refreshed on later calls. Balance-to-forecast rows always start at
                // 0.
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsDescriptions, cashflow, null, unitCostID, unitCostName, unitCostisEditable);
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsBalanceToForecast, cashflow, null, unitCostID, 0m, unitCostisEditable);
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsTotals, cashflow, null, unitCostID, unitCostValue, unitCostisEditable);
            }
            // these may differ including being non-editable.
            var row = cashflowRowsDescriptions.FirstOrDefault(item => item.ID == unitCostID);
            if (row != null)
            {
                // Editability is refreshed on every call, but only on the description row. The
                // balance and totals rows keep the editability they were added with.
                row.IsEditable = unitCostisEditable;
            }

            // The extra row is written only when both an ID and a name are given. Its ID still
            // joins the order list below whenever it is non-null.
            if (extraID != null && !String.IsNullOrEmpty(extraName))
            { // synchronise and add for the costType
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsDescriptions, cashflow, null, extraID.Value, extraName, extraCostIsEditable);
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsBalanceToForecast, cashflow, null, extraID.Value, 0m, extraCostIsEditable);
                CombinedCashflowInjector.UpdateOrAdd(cashflowRowsTotals, cashflow, null, extraID.Value, extraValue.GetValueOrDefault(), extraCostIsEditable); // it may have inflation
            }

            var listAppliedCostIDOrder = new List<Guid> { unitCostID };
            if (extraID != null)
            {
                listAppliedCostIDOrder.Add(extraID.Value);
            }
            // Costs are ordered by Order, then by Description. For example, (2, "Fees"), (1,
            // "Survey") and (1, "Legal") are ordered as Legal, Survey, Fees, after the unit and
            // extra rows.
            listAppliedCostIDOrder.AddRange(costList.OrderBy(cost => cost.Order.GetValue()).ThenBy(cost => cost.Description.GetValue()).Select(i => i.ID.GetValue()).ToList());

            CombinedCashflowInjector.SyncDelete(cashflowRowsDescriptions, listAppliedCostIDOrder);
            CombinedCashflowInjector.SyncDelete(cashflowRowsBalanceToForecast, listAppliedCostIDOrder);
            CombinedCashflowInjector.SyncDelete(cashflowRowsTotals, listAppliedCostIDOrder);

            // Cost rows are written after SyncDelete and before SyncSort, so newly added cost rows
            // are included in the final ordering.
            foreach (cCostBase cost in costList)
            {
                cost.UpdateOrAddAllocatedCashflowRowsForCost(cashflow, cashflowRowsDescriptions, cashflowRowsBalanceToForecast, cashflowRowsTotals, instance);
            }
            CombinedCashflowInjector.SyncSort(cashflowRowsDescriptions, listAppliedCostIDOrder);
            CombinedCashflowInjector.SyncSort(cashflowRowsBalanceToForecast, listAppliedCostIDOrder);
            CombinedCashflowInjector.SyncSort(cashflowRowsTotals, listAppliedCostIDOrder);
        }

        internal void UpdateOrAddAllocatedCashflowRowsForCost(CombinedCashflow cashflow, CombinedCashflow.SettingsCollection<string> cashflowRowsDescriptions, CombinedCashflow.SettingsCollection<decimal> cashflowRowsBalanceToForecast, CombinedCashflow.SettingsCollection<decimal> cashflowRowsTotals, ICalculatorBase instance)
        {
            // Cost rows pass this cost as their owner, while unit and extra rows pass null. A cost
            // row is editable only when its spread method is Manual.
            decimal costAllocated = GetAllocatedCost(instance);
            CombinedCashflowInjector.UpdateOrAdd(cashflowRowsDescriptions, cashflow, this, ID, GetName(), SpreadMethod == Interfaces.SpreadMethods.Manual);
            CombinedCashflowInjector.UpdateOrAdd(cashflowRowsBalanceToForecast, cashflow, this, ID, 0m, SpreadMethod == Interfaces.SpreadMethods.Manual);
            CombinedCashflowInjector.UpdateOrAdd(cashflowRowsTotals, cashflow, this, ID, costAllocated, SpreadMethod == Interfaces.SpreadMethods.Manual);
        }

        private decimal GetAllocatedCost(ICalculatorBase instance)
        {
            // Chooses the allocated amount by the kind of calculator that receives the rows. A
            // consolidation always gets 0, and a business appraisal gets the full gross total. Any
            // other type breaks in debug builds and throws ArgumentException.
            if (instance is cConsolidation)
            {
                return 0m;
            }
            else if (instance is cBusinessAppraisal businessAppraisal)
            {
                // The cast selects the typed overload below, not this method again.
                return GetAllocatedCost(instance as cBusinessAppraisal);
            }
            else if (instance is cUnitType cUnitType)
            {
                return GetAllocatedCost(instance as cUnitType);
            }
            else if (instance is cLoan cLoan)
            {
                return GetAllocatedCost(instance as cLoan);
            }
            else
            {
                LandscapeHelper.DebugOnlyBase.Break();
                throw new ArgumentException(String.Format("GetAllocatedCost => Type {0} not expected.", instance.GetType()));
            }
        }

        private decimal GetAllocatedCost(cBusinessAppraisal instance)
        {
            return GrossTotal.GetValue().GetValueOrDefault();
        }

        private decimal GetAllocatedCost(cUnitType instance)
        {
            var parentCost = GrossTotal.GetValue().GetValueOrDefault();
            // The unit type splits the gross total according to this cost's Allocation table and
            // AppliesTo value. A null gross total is passed in as 0.
            return instance.GetAllocation(Allocation, AppliesTo, parentCost);
        }

        private decimal GetAllocatedCost(cLoan instance)
        {
            var parentCost = GrossTotal.GetValue().GetValueOrDefault();
            var calculatedValue = 0m;
            // The loan's grandparent must be a business appraisal. If it is not, the loan gets 0.
            if (instance?.ParentElement?.ParentElement is cBusinessAppraisal businessAppraisal)
            {
                foreach (var unitType in businessAppraisal.ValidUnits)
                {
                    if (unitType.LongTermLoanSource?.ID == instance.ID)
                    {
                        // Only valid units whose long-term loan source has this loan's ID
                        // contribute their allocation times their unit count. Example: allocations
                        // of 300 and 500 with unit counts of 4 and 2 give 1200 + 1000 = 2200. A
                        // null product adds 0.
                        calculatedValue += (unitType.GetAllocation(Allocation, AppliesTo, parentCost) * unitType.Units.GetValue()).GetValueOrDefault();
                    }
                }
            }
            return calculatedValue;
        }

        #endregion

        /// <summary>
        /// A null or whitespace input type counts as a lump sum. Any other value is trimmed and
        /// compared with LUMP_SUM, ignoring case.
        /// </summary>
        [XmlIgnore]
        public bool IsBasedOnLumpSum => string.IsNullOrWhiteSpace(InputType.GetValue()) || InputType.GetValue().Trim().IsEquivalentTo(cProValBase.LUMP_SUM, StringComparison.InvariantCultureIgnoreCase);


        #region Public
        /// <summary>
        /// Marked as the key and returned by GetID. AddCostRows and the cashflow rows also identify
        /// the cost by this value.
        /// </summary>
        [KeyID]
        [PropID((int)cPropertyID.ID)]
        public AnswerLight<Guid> ID { get; internal set; }
        #endregion


        public override Guid GetID()
        {
            return ID.GetValue();
        }


        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // A cost loaded with an empty ID gets a new Guid, so that it does not share a cashflow
            // row key with other costs that have an empty ID.
            if (ID.GetValue() == Guid.Empty)
            {
                ID.SetValue(Guid.NewGuid());
            }

            // The calculated totals are recomputed straight after loading instead of being trusted
            // as stored.
            ForceRecalculate();
        }


        /// <summary>
        /// Calls the four total calculations directly in this fixed order. The year of receipt and
        /// the inflation base year end are not recalculated here.
        /// </summary>
        internal void ForceRecalculate()
        {
            CalculateTotal();
            CalculateVatAmount();
            CalculateInflatedAppliedTotal();
            CalculateGrossTotal();
        }



        /// <summary>
        /// Reads and writes InputValue directly. It is virtual so that derived costs can map user
        /// input to a different answer.
        /// </summary>
        public virtual decimal? UserInput
        {
            get
            {
                return this.InputValue.GetValue();
            }
            set
            {
                this.InputValue.SetValue(value);
            }
        }

    }
}
