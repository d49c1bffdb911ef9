/*
 * Computes summary values over a set of cUnitType records and stores each one in a matching child
 * summary row. SummariseItem is the entry point. It filters the units by ProductTypeID, refreshes
 * the unit, person and area totals, then computes the item value in one of two ways: a
 * unit-weighted numerator/divisor formula whose properties are found by reflection, or a
 * CalculateSummary_ method found by reflection and invoked with the filtered units. The PRA,
 * shortfall, surplus, IRR, NPV, breakeven and loan repayment methods weight every per-unit figure
 * by SafeUnits, and several of them search by doubling, bisection or linear interpolation.
 * Reflection lookups are cached in static dictionaries shared by all instances.
 */
using DRABETRO.BL.Core;
using Interfaces;
using ProValCashflow;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Windows.Media;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// A summary of kind Unit that is also enumerable over cSummaryBaseItem rows; SummariseItem
    /// finds or adds the row for each item and writes the computed value and its format into it.
    /// </summary>
    [PriorityQueue(PriorityQueues.Questions)]
    public class cUnitSummaryData : cSummaryBase
    {
        #region Instance Variables
        /// <summary>
        /// The appraisal passed at construction. Its site country is read when relabelling the PRA
        /// rows, and the appraisal-level interest and scheme cost summaries read their values from
        /// it; those summaries return null when it is null.
        /// </summary>
        private cAppraisalSharedProperies _Appraisal_;
        /// <summary>
        /// Upper bound on the number of passes in the bisection loop of FindCostDeltaPRAYears, and
        /// one of the limits on the bisection loop in FindCostDeltaPRA.
        /// </summary>
        private const int MAX_PRA_ITERATIONS = 20;
        /// <summary>
        /// A threshold of 0.5 with three uses: NPV counts as zero in the IRR search, the low/high
        /// gap counts as closed in FindCostDeltaPRA, and it is the split fraction that decides
        /// which IRR bracket end is replaced.
        /// </summary>
        private const decimal TOLERANCE = 0.5m;
        #endregion

        #region Public Properties

        public bool IsAppraisalSummary { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Overload with no parent property; it forwards to the full constructor with null.
        /// </summary>
        public cUnitSummaryData(ICalculator parent, int propID, cAppraisalSharedProperies appraisal)
            : this(parent, null, propID, appraisal)
        {
        }

        /// <summary>
        /// Children is created before ResetAllProperties runs. That method walks every public
        /// answer property by reflection and empties it, except ProductTypeID and Title.
        /// </summary>
        public cUnitSummaryData(ICalculator parent, PropertyInfo parentProperty, int propID, cAppraisalSharedProperies appraisal)
            : base(parent, parentProperty, propID, SummaryKind.Unit)
        {
            // Set the appraisal for unit summary
            _Appraisal_ = appraisal;

            IsAppraisalSummary = false;
            IsVisible.SetValue(true);
            // Create the child collection.
            Children = new cUnitSummaryDatas(this, 5365);

            ResetAllProperties();
        }

        /// <summary>
        /// Fills ExtraUnitProperties with the items this class can compute. The count check inside
        /// the lock makes repeated or concurrent calls return without adding anything, so each key
        /// is added to a given dictionary only once; Dictionary.Add would throw on a duplicate key.
        /// </summary>
        public override void InitialiseExtraProperties()
        {
            lock (ExtraUnitProperties)
            {
                if (ExtraUnitProperties.Count > 0) return;

                // SummariseItem reads each item as the sum over unit types of Numerator1 ×
                // Numerator2, divided by the sum of Divisor1 × Divisor2 when Divisor1 is set; the
                // name "Units" resolves to SafeUnits. "Persons" is therefore the total persons: 10
                // units of 3 persons plus 5 units of 4 gives 50.
                ExtraUnitProperties.Add("Persons", new SummaryItem(false) { siNumerator1QuestionName = "Persons", siNumerator2QuestionName = "Units" });
                ExtraUnitProperties.Add("HabRooms", new SummaryItem(false) { siNumerator1QuestionName = "HabitableRooms", siNumerator2QuestionName = "Units" });

                // Numerator and divisor both carry Units, which gives a unit-weighted average: 0.8
                // on 10 units and 0.5 on 30 units gives (8 + 15) / 40 = 0.575.
                ExtraUnitProperties.Add("RatioTotalSchemeCostMarketSalesValue", new SummaryItem(false) { siNumerator1QuestionName = "TSCpcMSV", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                ExtraUnitProperties.Add("NPV", new SummaryItem(false) { siNumerator1QuestionName = "NetPresentValueAtFirstHandover", siNumerator2QuestionName = "Units" });
                // Items with siCustomFunction bypass the formula. SummariseItem looks up a public
                // method by this name, or by the name with CalculateSummary_ prefixed, and invokes
                // it with the filtered units.
                ExtraUnitProperties.Add("IRR", new SummaryItem(false) { siCustomFunction = "CalculateSummary_UnitIRR" });
                ExtraUnitProperties.Add("MSV", new SummaryItem(false) { siNumerator1QuestionName = "MarketValue", siNumerator2QuestionName = "Units" });
                ExtraUnitProperties.Add("GrossArea", new SummaryItem(false) { siNumerator1QuestionName = "GrossArea", siNumerator2QuestionName = "Units" });

                ExtraUnitProperties.Add("LoanRepaidYear", new SummaryItem(false) { siCustomFunction = "CalculateSummary_LoanRepaymentYear" });
                ExtraUnitProperties.Add("CumDeficit", new SummaryItem(false) { siCustomFunction = "CalculateSummary_CumulativeDeficit" });

                // Summary_Economics properties
                {
                    // Every cost group follows one pattern. Total is cost × units; PerUnit divides
                    // by total units; PerPerson by units × persons; PcMSV by units × market value;
                    // PcTSC by units × total scheme cost. Example PerPerson: 10 units at 100,000
                    // with 3 persons each and 5 units at 200,000 with 4 persons each give
                    // 2,000,000 / 50 = 40,000.
                    ExtraUnitProperties.Add("TotalAcquisitionCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalAcquisitionCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalAcquisitionCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalAcquisitionPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalAcquisitionPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });
                    ExtraUnitProperties.Add("TotalAcquisitionPcHabRoom", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcquisitionCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "HabitableRooms" });

                    ExtraUnitProperties.Add("TotalWorkCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalWorksCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalWorkCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalWorksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalWorkCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalWorksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalWorkPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalWorksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalWorkPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalWorksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalFeeCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalFeeCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalFeeCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalFeePcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalFeePcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalFeesCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalOtherCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCosts", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalOtherCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCosts", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalOtherCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCosts", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalOtherPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCosts", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalOtherPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalOtherCosts", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalAcquisitionAndWorkCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqWksCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalAcquisitionAndWorkCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqWksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalAcquisitionAndWorkCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqWksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalAcquisitionAndWorkPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqWksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalAcquisitionAndWorkPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalAcqWksCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalInterestCost", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalInterestCostPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalInterestCostPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalInterestPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalInterestPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalInterestCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCost", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TSCPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TSCPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TSCPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "TotalSchemeCost", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });

                    ExtraUnitProperties.Add("MSVPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "MarketValue", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("MSVPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "MarketValue", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("MSVPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "MarketValue", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("OpeningLoan", new SummaryItem(false) { siNumerator1QuestionName = "AllocatedOpeningLoan", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("OpeningLoanPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "AllocatedOpeningLoan", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("OpeningLoanPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "AllocatedOpeningLoan", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("OpeningLoanPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "AllocatedOpeningLoan", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("OpeningLoanPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "AllocatedOpeningLoan", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("Month1Sales", new SummaryItem(false) { siNumerator1QuestionName = "Month1Sales", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("Month1SalesPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "Month1Sales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("Month1SalesPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "Month1Sales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("Month1SalesPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "Month1Sales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("Month1SalesPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "Month1Sales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("FutureSales", new SummaryItem(false) { siNumerator1QuestionName = "FutureSales", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("FutureSalesPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "FutureSales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("FutureSalesPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "FutureSales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("FutureSalesPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "FutureSales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("FutureSalesPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "FutureSales", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalYear1Rent", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siNumerator2QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalYear1RentPerUnit", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units" });
                    ExtraUnitProperties.Add("TotalYear1RentPerPerson", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "Persons" });
                    ExtraUnitProperties.Add("TotalYear1RentPcMSV", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "MarketValue" });
                    ExtraUnitProperties.Add("TotalYear1RentPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "Year1NetRent", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    ExtraUnitProperties.Add("TotalSubsidy", new SummaryItem(false) { siNumerator1QuestionName = "TotalSubsidy", siNumerator2QuestionName = "Units" });
                    // The subsidy group has only the total and PcTSC forms.
                    ExtraUnitProperties.Add("TotalSubsidyPcTSC", new SummaryItem(false) { siNumerator1QuestionName = "TotalSubsidy", siNumerator2QuestionName = "Units", siDivisor1QuestionName = "Units", siDivisor2QuestionName = "TotalSchemeCost" });

                    // There is no Units numerator here, so per-type gross areas are added
                    // unweighted, unlike the "GrossArea" item above, which multiplies by units.
                    ExtraUnitProperties.Add("GrossFloorArea", new SummaryItem(false) { siNumerator1QuestionName = "GrossArea" });
                }
            }
        }

        #endregion

        #region Public Properties - Unit Summary exclusive

        /// <summary>
        /// When non-empty, SummariseItem uses only the unit types whose DrabetroProductType equals
        /// it; when empty, every unit type is used. ResetAllProperties leaves it unchanged.
        /// </summary>
        [PropID(6446)]
        public AnswerLight<string> ProductTypeID { get; internal set; }

        /// <summary>
        /// Child summaries created in the constructor.
        /// </summary>
        [PropID(6542)]
        public cUnitSummaryDatas Children { get; internal set; }

        /// <summary>
        /// Excluded from ResetAllProperties, together with ProductTypeID.
        /// </summary>
        [PropID(6445)]
        public AnswerLight<string> Title { get; internal set; }

        /// <summary>
        /// Set by SummariseItem to the sum of SafeUnits × persons per unit type; a missing persons
        /// value counts as 0.
        /// </summary>
        [PropID(6454)]
        public AnswerLight<int> Persons { get; internal set; }

        // GrossArea in m2
        [PropID(6460)]
        public AnswerLight<decimal> GrossArea { get; internal set; }

        /// <summary>
        /// Set by SummariseItem to the same SafeUnits total as Units.
        /// </summary>
        [PropID(6453)]
        public AnswerLight<int> SummaryUnits { get; internal set; }

        /// <summary>
        /// Total SafeUnits across the filtered unit types, refreshed on every SummariseItem call.
        /// </summary>
        [PropID(6452)]
        public AnswerLight<int> Units { get; internal set; }

        /// <summary>
        /// Writes the base summary first, then appends ExtraPropertyData verbatim when present.
        /// WriteRaw neither escapes nor checks that text, so it must already fit the writer's
        /// position.
        /// </summary>
        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            base.Serialize(writer);

            //This is here just because i can't put in the proper way of serializing
            if (ExtraPropertyData != null)
                writer.WriteRaw(ExtraPropertyData);
        }

        [PropID(6449)]
        public AnswerLight<bool> IsVisible { get; internal set; }

        [PropID(6450)]
        public AnswerLight<bool> IsSelected { get; internal set; }

        [PropID(6537)]
        public Bindable<Brush> Colour { get; internal set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Casts data to IEnumerable&lt;cUnitType&gt;. Data of any other type becomes null;
        /// SummariseItem then throws inside its try block, logs the exception and returns null.
        /// </summary>
        public override object Summarise(Interfaces.ISummaryItem summaryItem, object data)
        {
            var i = data as IEnumerable<cUnitType>;
            return SummariseItem(summaryItem, i);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Per-type caches mapping a name to a MethodInfo or a PropertyInfo. Failed lookups are
        /// cached as null too, so a missing name is reflected on only once. Being static, the
        /// caches are shared by every instance.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, MethodInfo>> methodNames = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static Dictionary<Type, Dictionary<string, PropertyInfo>> propertyNames = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Resolves a question name to a public property of type, dropping a leading "UnitType_" so
        /// that "UnitType_MarketValue" and "MarketValue" find the same property. Blank names return
        /// null without being cached; other results are cached under the name as passed, prefix
        /// included.
        /// </summary>
        private static PropertyInfo GetPropertyFromName(Type type, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Set up the type if it isn't there already.
            if (!propertyNames.ContainsKey(type))
                propertyNames.Add(type, new Dictionary<string, PropertyInfo>());


            // If we have already cached the name, return that instead.
            if (propertyNames[type].ContainsKey(name))
                return propertyNames[type][name];


            PropertyInfo p = null;
            var propertyName = name;
            var prefix = "UnitType_";
            // The prefix test is case-sensitive.
            if (name.StartsWith(prefix))
                propertyName = name.Substring(prefix.Length);

            p = type.GetProperty(propertyName);

            // Cache the property
            propertyNames[type].Add(name, p);
            return p;
        }

        /// <summary>
        /// Tries the trimmed name as a public method first, then with "CalculateSummary_" prefixed,
        /// so "UnitIRR" and "CalculateSummary_UnitIRR" find the same method. The result, found or
        /// null, is cached under the untrimmed name.
        /// </summary>
        private static MethodInfo GetMethodFromName(Type type, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Set up the type if it isn't there already.
            if (!methodNames.ContainsKey(type))
                methodNames.Add(type, new Dictionary<string, MethodInfo>());

            // If we have already cached the name, return that instead.
            if (methodNames[type].ContainsKey(name))
                return methodNames[type][name];

            var methodName = name.Trim();

            // Get the method.
            var m = type.GetMethod(methodName);
            if (m == null)
            {
                methodName = "CalculateSummary_" + methodName;
                m = type.GetMethod(methodName);
            }

            // Cache the method
            methodNames[type].Add(name, m);

            return m;
        }

        /// <summary>
        /// The Units property on cUnitType is an answer object, while SafeUnits is a plain int.
        /// Mapping the name makes the ratios weight by SafeUnits. The comparison ignores case, so
        /// "units" maps as well.
        /// </summary>
        private string sanitisePropertyName(string propertyName)
        {
            if (string.Equals("Units", propertyName, StringComparison.InvariantCultureIgnoreCase))
                return "SafeUnits";
            return propertyName;
        }

        /// <summary>
        /// Returns the computed value, or "Error" when the formula has no usable numerator, and
        /// also stores it in the matching child row. Any exception is logged, a Reset change
        /// notification is raised and null is returned; the notification is raised only on that
        /// failure path.
        /// </summary>
        public object SummariseItem(Interfaces.ISummaryItem summaryItem, IEnumerable<cUnitType> units)
        {
            try
            {
                IEnumerable<cUnitType> safeUnits = null;
                if (string.IsNullOrEmpty(ProductTypeID.GetValue()))
                    safeUnits = units;
                else
                    safeUnits = units.Where((cUnitType u) => u.DrabetroProductType.GetValue() == ProductTypeID.GetValue());
                
                // The totals are refreshed before the value is computed, so they describe the same
                // filtered set. The Where above is lazy, so every Sum and loop below applies the
                // product filter again.
                SummaryUnits.SetValue(safeUnits.Sum(u => u.SafeUnits));
                Units.SetValue(safeUnits.Sum(u => u.SafeUnits));
                // A null persons value on a unit type contributes nothing.
                Persons.SetValue(safeUnits.Sum(u => u.SafeUnits * u.Persons.GetValue().GetValueOrDefault()));
                // Example: 4 units of 70 m² add 280 m².
                GrossArea.SetValue(safeUnits.Sum(u => u.SafeUnits * u.GrossArea.GetValue()));

                object obj = null;
                bool hasErrors = false;
                // A null custom function counts as none, and surrounding spaces are ignored.
                var trimmedCustomFunction = (summaryItem.siCustomFunction ?? "").Trim();

                if (!string.IsNullOrEmpty(trimmedCustomFunction))
                {
                    // A name with no matching method leaves obj null, so the row receives a null
                    // value rather than "Error".
                    var summaryMethod = GetMethodFromName(this.GetType(), trimmedCustomFunction);
                    if (summaryMethod != null)
                    {
                        // The method receives the filtered units as its only argument. A method
                        // with a different parameter list makes Invoke throw, and the outer catch
                        // logs it.
                        obj = summaryMethod.Invoke(this, new object[] { safeUnits });
                    }
                }
                else
                {
                    // Formula path: each of the four question names is resolved to a cUnitType
                    // property, with "Units" mapped to SafeUnits.
                    Type type = typeof(cUnitType);

                    var numerator1 = GetPropertyFromName(type, sanitisePropertyName(summaryItem.siNumerator1QuestionName));
                    var numerator2 = GetPropertyFromName(type, sanitisePropertyName(summaryItem.siNumerator2QuestionName));
                    var divisor1 = GetPropertyFromName(type, sanitisePropertyName(summaryItem.siDivisor1QuestionName));
                    var divisor2 = GetPropertyFromName(type, sanitisePropertyName(summaryItem.siDivisor2QuestionName));
                    
                    // Fallback factors. A blank name gives 1, so an absent Numerator2 or Divisor2
                    // multiplies by 1. A given name gives 0, so a null value for that property
                    // contributes 0. Only the decimal ratio branch below uses these fallbacks.
                    decimal number1 = string.IsNullOrWhiteSpace(summaryItem.siNumerator1QuestionName) ? 1 : 0;
                    decimal number2 = string.IsNullOrWhiteSpace(summaryItem.siNumerator2QuestionName) ? 1 : 0;
                    decimal div1 = string.IsNullOrWhiteSpace(summaryItem.siDivisor1QuestionName) ? 1 : 0;
                    decimal div2 = string.IsNullOrWhiteSpace(summaryItem.siDivisor2QuestionName) ? 1 : 0;

                    // The checks run in order and only the first failing one is logged. A missing
                    // Numerator1 covers both an empty name and a name with no matching property.
                    if (numerator1 == null)
                    {
                        Converter.WriteToLog(() => string.Format("Summary item {0} is missing a numerator", summaryItem.siDisplay ?? summaryItem.siNumerator1QuestionName));
                        hasErrors = true;
                    }
                    else if (divisor1 == null && divisor2 != null)
                    {
                        // Divisor2 without Divisor1 is rejected, because the ratio branch is
                        // chosen on Divisor1 alone.
                        Converter.WriteToLog(() => string.Format("Summary item {0} is missing a divisor", summaryItem.siDisplay));
                        hasErrors = true;
                    }
                    else if (numerator1 == null && numerator2 != null)
                    {
                        Converter.WriteToLog(() => string.Format("Summary item {0} is missing a numerator", summaryItem.siDisplay));
                        hasErrors = true;
                    }

                    // "Error" becomes the value, and the row's number format is cleared further
                    // down.
                    if (hasErrors)
                        obj = "Error";
                    else
                    {
                        // The type of the Numerator1 property selects the arithmetic. A type that
                        // matches none of the branches leaves obj null.
                        var commonType = getType(numerator1);
                        // Ratio: the sum of numerator products over the sum of divisor products,
                        // gathered in one pass and then handed to Converter.Divide.
                        if (divisor1 != null)
                        {
                            if (commonType == typeof(decimal) || commonType == typeof(decimal?))
                            {
                                decimal? sumNum = 0m;
                                decimal? sumDiv = 0m;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<decimal?>(numerator1, unitType);
                                    var y = getValue<decimal?>(numerator2, unitType);
                                    // Example with Numerator1 TotalSchemeCost and Numerator2
                                    // Units: a type costing 200,000 with 4 SafeUnits adds 800,000.
                                    sumNum += (x ?? number1) * (y ?? number2);

                                    var a = getValue<decimal?>(divisor1, unitType);
                                    if (divisor2 != null)
                                    {
                                        var b = getValue<decimal?>(divisor2, unitType);
                                        sumDiv += (a ?? div1) * (b ?? div2);
                                    }
                                    else
                                    {
                                        sumDiv += (a ?? div1);
                                    }
                                }
                                obj = Converter.Divide(sumNum, sumDiv);
                            }
                            else if (commonType == typeof(int) || commonType == typeof(int?) || commonType == typeof(byte) || commonType == typeof(byte?) || commonType == typeof(short) || commonType == typeof(short?))
                            {
                                // The integer ratio uses GetValueOrDefault, so a null factor makes
                                // its whole product 0; the 1-fallbacks above do not apply here.
                                int? sumNum = 0;
                                int? sumDiv = 0;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<int?>(numerator1, unitType);
                                    var y = getValue<int?>(numerator2, unitType);
                                    sumNum += x.GetValueOrDefault() * y.GetValueOrDefault();

                                    var a = getValue<int?>(divisor1, unitType);
                                    if (divisor2 != null)
                                    {
                                        var b = getValue<int?>(divisor2, unitType);
                                        sumDiv += a.GetValueOrDefault() * b.GetValueOrDefault();
                                    }
                                    else
                                    {
                                        sumDiv += a.GetValueOrDefault();
                                    }
                                }
                                obj = Converter.Divide(sumNum, sumDiv);
                            }
                        }
                        else if (numerator2 != null)
                        {
                            // No divisor but a second numerator: a plain sum of products,
                            // typically a value × its units.
                            if (commonType == typeof(decimal) || commonType == typeof(decimal?))
                            {
                                decimal? sum = 0m;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<decimal?>(numerator1, unitType);
                                    var y = getValue<decimal?>(numerator2, unitType);
                                    // A null value or unit count makes that type's product 0,
                                    // dropping it from the total.
                                    sum += x.GetValueOrDefault() * y.GetValueOrDefault();
                                }

                                obj = sum;

                            }
                            else if (commonType == typeof(int) || commonType == typeof(int?) || commonType == typeof(byte) || commonType == typeof(byte?) || commonType == typeof(short) || commonType == typeof(short?))
                            {
                                int? sum = 0;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<int?>(numerator1, unitType);
                                    var y = getValue<int?>(numerator2, unitType);
                                    sum += x.GetValueOrDefault() * y.GetValueOrDefault();
                                }

                                obj = sum;
                            }
                        }
                        else
                        {

                            // A single numerator is a straight sum over unit types, with nulls
                            // counted as 0.
                            if (commonType == typeof(decimal) || commonType == typeof(decimal?))
                            {
                                decimal? sum = 0m;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<decimal?>(numerator1, unitType);
                                    sum += x ?? 0m;
                                }

                                obj = sum;

                            }
                            else if (commonType == typeof(int) || commonType == typeof(int?) || commonType == typeof(byte) || commonType == typeof(byte?) || commonType == typeof(short) || commonType == typeof(short?))
                            {
                                int? sum = 0;

                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<int?>(numerator1, unitType);
                                    sum += x ?? 0;
                                }

                                obj = sum;
                            }
                            else if (commonType == typeof(string))
                            {
                                // Each text value is appended followed by ", ", including the last
                                // one. A value is skipped when its text already occurs anywhere in
                                // the result, so "A" then "AB" gives "A, AB, " but "AB" then "A"
                                // gives "AB, ".
                                string res = "";
                                foreach (var unitType in safeUnits)
                                {
                                    var x = getValue<string>(numerator1, unitType);
                                    if (!res.Contains(x))
                                        res += x + ", ";
                                }
                                obj = res;
                            }
                        }
                    }
                }

                // Get the summary item to place this value in. 
                if (summaryItem.siID != Guid.Empty)
                {
                    // Values are stored only when the item has a non-empty siID. An existing row
                    // with that ID is reused. Otherwise a row is added only when the item has
                    // display text, so an item with an ID but no display text is returned but not
                    // stored.
                    cSummaryBaseItem p = this.FirstOrDefault((i) => i.ID == summaryItem.siID);
                    if (p == null && !string.IsNullOrWhiteSpace(summaryItem.siDisplay))
                    {
                        p = new cSummaryBaseItem(null, -1);
                        Add(p);
                        p.ID = summaryItem.siID;
                        p.Display.SetValue(summaryItem.siDisplay);
                        p.ReportName.SetValue(summaryItem.siReportName);
                        p.IsVisible.SetValue(summaryItem.siShow);
                    }
                    if (p != null)
                    {

                        // The country checks ignore case and are false without an appraisal. Only
                        // the three PRA labels are rewritten, and only for these two countries;
                        // every other label and country keeps siDisplay.
                        bool isScotlandSchemeLevel = _Appraisal_ != null && string.Equals(_Appraisal_.SiteAddressCountry.GetValue(), "Scotland", StringComparison.InvariantCultureIgnoreCase);
                        bool isEnglandSchemeLevel = _Appraisal_ != null && string.Equals(_Appraisal_.SiteAddressCountry.GetValue(), "England", StringComparison.InvariantCultureIgnoreCase);
                        bool isPRADisplayLabel = string.Equals(summaryItem.siDisplay, "Summary PRA", StringComparison.InvariantCultureIgnoreCase) || string.Equals(summaryItem.siDisplay, "PRA Years in Deficit", StringComparison.InvariantCultureIgnoreCase) || string.Equals(summaryItem.siDisplay, "PRA Years in Surplus", StringComparison.InvariantCultureIgnoreCase);

                        if (isPRADisplayLabel && isScotlandSchemeLevel)
                        {
                            if (string.Equals(summaryItem.siDisplay, "Summary PRA", StringComparison.InvariantCultureIgnoreCase))
                                p.Display.SetValue("Year 1 Revenue/Deficit (per unit)");
                            else if (string.Equals(summaryItem.siDisplay, "PRA Years in Deficit", StringComparison.InvariantCultureIgnoreCase))
                                p.Display.SetValue("Initial Years in Deficit");
                            else
                                p.Display.SetValue("Initial Years in Revenue");
                        }
                        else if (isPRADisplayLabel && isEnglandSchemeLevel)
                        {
                            // The England labels embed the appraisal's PRASummaryYear; a value of
                            // 30 gives "30 year cum unit deficit".
                            if (string.Equals(summaryItem.siDisplay, "Summary PRA", StringComparison.InvariantCultureIgnoreCase))
                                p.Display.SetValue("Peak Deficit Year");
                            else if (string.Equals(summaryItem.siDisplay, "PRA Years in Deficit", StringComparison.InvariantCultureIgnoreCase))
                                p.Display.SetValue($"{_Appraisal_.PRASummaryYear.GetValue()} year cum unit deficit");
                            else
                                p.Display.SetValue($"{_Appraisal_.PRASummaryYear.GetValue()} year cum unit revenue");
                        }

                        // An "Error" value gets a null format; any other value gets the item's
                        // number format.
                        p.Format.SetValue(hasErrors ? null : summaryItem.siNumberFormat);
                        p.Value.SetValue(obj);
                    }
                }

                return obj;
            }
            catch (Exception ex)
            {
                // Logged through a delegate; execution then falls through to the Reset
                // notification below.
                Converter.WriteToLog(() => ex.ToString()); // Writing to log file
            }

            // Reached only after a failure, because the success path returns above. Listeners
            // receive a full reset of the row collection.
            OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return null;
        }

        #endregion Private Method

        #region PRA Stuff

        /// <summary>
        /// A single static ToYears shared by every instance. CalculatePRADetails assigns it to any
        /// summary whose PRADetails is still null, so all such summaries read the same object.
        /// </summary>
        static ToYears DefaultPRADetailsCollection = new ToYears(null, 123412341);
        public ToYears PRADetails { get; internal set; }
        /// <summary>
        /// Only makes sure PRADetails is non-null before the PRA methods index into it; an existing
        /// PRADetails is kept as is.
        /// </summary>
        internal void CalculatePRADetails(IEnumerable<cUnitType> units)
        {
            if (PRADetails == null)
            {
                PRADetails = DefaultPRADetailsCollection;
            }
        }


        /// <summary>
        /// Counts surplus and deficit years across the yearly PRA values and finds the first year
        /// of the deepest deficit; all three outputs are 0 when units is empty. Values +5, +3, −2,
        /// +1 give surplusYears 3 and deficitYears 0, because once the first non-zero year is a
        /// surplus, deficit years are no longer counted. Values −4, −6, +1 give deficitYears 2 and
        /// peakDeficitYear 2.
        /// </summary>
        internal void CalculatePRASurplusAndDeficitYears(IEnumerable<cUnitType> units, out int deficitYears, out int surplusYears, out int peakDeficitYear)
        {
            deficitYears = 0;
            surplusYears = 0;
            peakDeficitYear = 0;
            decimal peakDeficit = 0;

            // cannot continue without units.
            if (!units.Any())
                return;

            // ensure any underlying value has been set
            CalculatePRADetails(units);

            // The period is the longest PRA deficit analysis period among the unit types or, if
            // that is below 1, the longest discount period.
            int discountPeriod = 
            units.Max(unit => unit.PRADeficitAnalysisPeriod.GetValue());
            if (discountPeriod < 1)
                discountPeriod = units.Max(unit => unit.DiscountPeriod.GetValue());

            // go through each period - this is the cumulative cost
            for (int i = 1; i <= discountPeriod; i++)
            {
                decimal levelForNextYear = PRADetails.GetValueForYear(i);

                // A zero year counts as neither surplus nor deficit.
                if (levelForNextYear > 0 && deficitYears == 0)
                    surplusYears += 1;
                else if (levelForNextYear < 0 && surplusYears == 0)
                    deficitYears += 1;

                // The strict comparison keeps the earliest year when the same deepest deficit
                // repeats. With no negative year, peakDeficitYear stays 0.
                if (levelForNextYear < peakDeficit)
                {
                    peakDeficit = levelForNextYear;
                    peakDeficitYear = i;
                }
            }
        }

        /// <summary>
        /// Year-one PRA per unit: the first PRADetails entry divided by total SafeUnits, so 12,000
        /// over 40 units gives 300. Returns null with no units, and 0 when the units sum to zero,
        /// without reading PRADetails.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_Year1PRA(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            int totalUnits = units.Sum(u => u.SafeUnits);
            if (totalUnits == 0)
                return 0;

            // ensure any underlying value has been set
            CalculatePRADetails(units);

            var year1 = (decimal?)PRADetails[0].Value;
            return year1 / (decimal)totalUnits;
        }

        /// <summary>
        /// Cumulative PRA per unit up to the summary year of the first unit type. Entries 0 to year
        /// − 1 are added, nulls as 0, and the sum is divided by total SafeUnits: year 3 with values
        /// −100, −50, 20 over 10 units gives −13.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_DeficitYearPRA(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            int totalUnits = units.Sum(u => u.SafeUnits);
            if (totalUnits == 0)
                return 0;

            // ensure any underlying value has been set
            CalculatePRADetails(units);

            int summaryPRAYear =
            units.First().PRASummaryYear.GetValue();
            
            // Entries are indexed from 0, so year n needs n ≤ Count; a year below 1 or past the
            // end gives null.
            if (summaryPRAYear < 1 || summaryPRAYear > PRADetails.Count)
                return null;

            decimal deficitAtSelectedYear = 0;

            for (int i = 0; i < summaryPRAYear; i++)
            {
                deficitAtSelectedYear += PRADetails[i].Value.GetValue().GetValueOrDefault();
            }


            return deficitAtSelectedYear / (decimal)totalUnits;
        }


        /// <summary>
        /// The surplus year count from CalculatePRASurplusAndDeficitYears; 0 when there are no
        /// units.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_PRASurplusYears(IEnumerable<cUnitType> units)
        {
            int deficitYears, surplusYears, peakYear;
            
            // ensure any underlying value has been set
            CalculatePRASurplusAndDeficitYears(units, out deficitYears, out surplusYears, out peakYear);
            return surplusYears;
        }

        /// <summary>
        /// The deficit year count from the same walk; 0 when there are no units.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_PRADeficitYears(IEnumerable<cUnitType> units)
        {
            int deficitYears, surplusYears, peakYear;
            
            // ensure any underlying value has been set
            CalculatePRASurplusAndDeficitYears(units, out deficitYears, out surplusYears, out peakYear);
            return deficitYears;
        }

        [SummaryMethod]
        public object CalculateSummary_SalesMargin(IEnumerable<cUnitType> units)
        {
            return cAppraisalSharedProperies.CalculateSummary_SalesMargin(units); // Take the shared static method in the appraisal business class
        }

        /// <summary>
        /// Returns the name of the smallest of the four investment shortfalls: "IRR", "PRA",
        /// "Deficit Years" or "Sales Margin". A measure with no value is treated as
        /// decimal.MaxValue and never wins. A tie goes to the measure checked earlier, and when no
        /// measure has a value the result is the empty string.
        /// </summary>
        [SummaryMethod]
        public string CalculateSummary_InvestmentLimit(IEnumerable<cUnitType> units)
        {
            var minInvestment = decimal.MaxValue;
            var minInvestmentType = "";

            // The measures are checked in the order IRR, PRA, Deficit Years, Sales Margin; the PRA
            // and deficit-year measures each run a search.
            var investmentShortfallIrr = SummaryInvestmentShortfallAtTargetIRR(units) ?? decimal.MaxValue;
            if (investmentShortfallIrr < minInvestment)
            {
                minInvestment = investmentShortfallIrr;
                minInvestmentType = "IRR";
            }

            var investmentShortfallPra = SummaryInvestmentShortfallAtTargetPRA(units) ?? decimal.MaxValue;
            if (investmentShortfallPra < minInvestment)
            {
                minInvestment = investmentShortfallPra;
                minInvestmentType = "PRA";
            }

            var investmentShortfallDeficitYears = SummaryInvestmentShortfallAtTargetPRADeficitYears(units) ?? decimal.MaxValue;
            if (investmentShortfallDeficitYears < minInvestment)
            {
                minInvestment = investmentShortfallDeficitYears;
                minInvestmentType = "Deficit Years";
            }

            var investmentShortfallSalesMargin = SummaryInvestmentShortfallAtTargetSalesMargin(units) ?? decimal.MaxValue;
            if (investmentShortfallSalesMargin < minInvestment)
            {
                minInvestment = investmentShortfallSalesMargin;
                minInvestmentType = "Sales Margin";
            }

            return minInvestmentType;
        }

        /// <summary>
        /// The first year of the deepest PRA deficit, or null when no year is negative or there are
        /// no units.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_PRAPeakDeficitYear(IEnumerable<cUnitType> units)
        {
            int deficitYears, surplusYears, peakYear;
            
            // ensure any underlying value has been set
            CalculatePRASurplusAndDeficitYears(units, out deficitYears, out surplusYears, out peakYear);

            if (peakYear < 1)
                return null;

            return peakYear;
        }

        #endregion PRA Stuff

        /// <summary>
        /// Total allocated opening loan: for each unit type, SafeUnits × (AllocatedOpeningLoan + an
        /// interest share), summed.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoan(IEnumerable<cUnitType> units)
        {
            decimal allocatedOpeningLoan = 0m;

            foreach (var unit in units)
            {
                decimal allocatedInterest = 0m;
                // The interest share applies only when three things hold: the unit type's
                // development closing balance is non-zero, its appraisal's development cashflow
                // has a latest date, and the appraisal's own closing balance is non-zero. The last
                // condition also guards the division.
                if (!unit.DevCashClosingBalance.GetValue().IsEquivalentTo(0m))
                {
                    var latestCashflowDate = unit.Appraisal.DevCashflow.LatestDate.GetValue();
                    if (latestCashflowDate != null)
                    {
                        var unitInterest = unit.Appraisal.DevCashClosingBalance.GetValue();
                        if (unitInterest != 0)
                        {
                            // Share = unit balance − remaining forecast × unit balance ÷ appraisal
                            // balance. With a unit balance of 1,000, an appraisal balance of 4,000
                            // and 2,000 remaining, the portion is 500 and the share is 500.
                            var allocatedInterestPortion = unit.Appraisal.TotalRemainingBalanceToForecast.GetValue() * unit.DevCashClosingBalance.GetValue() / unitInterest;

                            allocatedInterest += unit.DevCashClosingBalance.GetValue() - allocatedInterestPortion;
                        }
                    }
                }

                // The interest share is per unit, so it is multiplied by SafeUnits together with
                // the allocated opening loan.
                allocatedOpeningLoan += ((decimal)unit.SafeUnits) * ((decimal)unit.AllocatedOpeningLoan + allocatedInterest);
            }

            return allocatedOpeningLoan;
        }

        /// <summary>
        /// The per-unit, per-person, per-m², per-MSV and per-TSC variants divide the same total by
        /// a denominator built from the raw Units answer, with null as 0, not from SafeUnits. The
        /// cast works because CalculateSummary_AllocatedOpeningLoan returns a boxed decimal.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoanPerUnit(IEnumerable<cUnitType> units)
        {
            var totalUnits = 0;
            foreach (var unit in units)
            {
                totalUnits += unit.Units.GetValue().GetValueOrDefault();
            }
            return Converter.Divide((decimal)CalculateSummary_AllocatedOpeningLoan(units), totalUnits);
        }

        /// <summary>
        /// Here the denominator is Σ units × persons, with nulls as 0.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoanPerPerson(IEnumerable<cUnitType> units)
        {
            var totalPersons = 0;
            foreach (var unit in units)
            {
                totalPersons += unit.Units.GetValue().GetValueOrDefault() * unit.Persons.GetValue().GetValueOrDefault();
            }
            return Converter.Divide((decimal)CalculateSummary_AllocatedOpeningLoan(units), totalPersons);
        }

        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoanPerM2(IEnumerable<cUnitType> units)
        {
            decimal totalGrossArea = 0;
            foreach (var unit in units)
            {
                totalGrossArea += unit.Units.GetValue().GetValueOrDefault() * unit.GrossArea.GetValue();
            }
            return Converter.Divide((decimal)CalculateSummary_AllocatedOpeningLoan(units), totalGrossArea);
        }

        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoanPerMSV(IEnumerable<cUnitType> units)
        {
            decimal sumMarketValue = 0;
            foreach (var unit in units)
            {
                sumMarketValue += unit.Units.GetValue().GetValueOrDefault() * unit.MarketValue.GetValue().GetValueOrDefault();
            }
            return Converter.Divide((decimal)CalculateSummary_AllocatedOpeningLoan(units), sumMarketValue);
        }

        [SummaryMethod]
        public object CalculateSummary_AllocatedOpeningLoanPerTSC(IEnumerable<cUnitType> units)
        {
            decimal sumTSC = 0;
            foreach (var unit in units)
            {
                sumTSC += unit.Units.GetValue().GetValueOrDefault() * unit.TotalSchemeCost.GetValue();
            }
            return Converter.Divide((decimal)CalculateSummary_AllocatedOpeningLoan(units), sumTSC);
        }
        
        
        // Summary_GuideToLimits
        private static decimal? SummaryInvestmentShortfallAtTargetIRR(IEnumerable<cUnitType> units)
        {
            // Only unit types with a target IRR count, each adding SafeUnits × its IRR shortfall,
            // with null as 0. A zero total is returned as null, which the callers map to
            // decimal.MaxValue and so treat as no shortfall.
            decimal investmentShortFall = 0;

            investmentShortFall = units.Where(unit => unit.TargetIRR.GetValue().HasValue).Sum(unit => unit.SafeUnits * (unit.InvestmentShortfallAtTargetIRR.GetValue() ?? 0));

            return investmentShortFall == 0 ? null : (decimal?)investmentShortFall;
        }

        /// <summary>
        /// PRA shortfall for unit types with a target PRA: searches for the cost delta that brings
        /// the pooled PRA to the summed target, then subtracts the current residual loan; a zero
        /// result becomes null. With no such unit types every GetDeltaPRA call returns 0 and the
        /// midpoint of the ±2 bracket is 0, so the result is null.
        /// </summary>
        private static decimal? SummaryInvestmentShortfallAtTargetPRA(IEnumerable<cUnitType> units)
        {
            units = units.Where(unit => unit.TargetPRA.GetValue().HasValue);
            var residualLoan = units.Sum(unit => unit.SafeUnits * unit.ResidualLoan.GetValue());
            var suppLoan = residualLoan + units.Sum(unit => unit.SafeUnits * (unit.InvestmentShortfallAtTargetPRA.GetValue() ?? 0));
            // suppLoan, the residual loan plus the per-unit shortfalls, only sets the starting
            // width of the bracket.
            var req = FindCostDeltaPRA(units.Where(unit => unit.TargetPRA.GetValue().HasValue), suppLoan) - residualLoan;

            return req == 0 ? null : (decimal?)req;
        }

        /// <summary>
        /// Searches for the cost delta at which GetDeltaPRA meets last = Σ SafeUnits × TargetPRA.
        /// The bracket grows by doubling: high until the PRA is at or below the target, low until
        /// it is at or above, each stopping before half the decimal range. The bisection after that
        /// assumes the PRA falls as the cost delta rises.
        /// </summary>
        private static decimal FindCostDeltaPRA(IEnumerable<cUnitType> units, decimal initialGuess)
        {
            var last = units.Sum(unit => (unit.SafeUnits * unit.TargetPRA.GetValue()).GetValueOrDefault());
            // Doubling leaves a zero guess at zero, so the guess starts at 1 instead.
            if (initialGuess == 0)
                initialGuess = 1;

            // Setup the high and low values that we are going to use.
            var high = Math.Abs(initialGuess);
            var low = -high;

            decimal result;
            // Example: a guess of 1,000 tries high values of 2,000, 4,000, 8,000 and so on until
            // GetDeltaPRA(high) ≤ target.
            do
            {
                high *= 2;
                result = GetDeltaPRA(units, high);
            } while (result > last && high < decimal.MaxValue / 2);
            do
            {
                low *= 2;
                result = GetDeltaPRA(units, low);
            } while (result < last && low > decimal.MinValue / 2);

            // Set the low and the high. This is a midpoint of low and high.
            var output = (low / 2) + (high / 2);

            // Each pass evaluates the midpoint and moves the bound on that side. The break below
            // ends the search when the bounds are within TOLERANCE of each other or the result
            // matches the target.
            var i = 0;

            // Keep rebalancing this until we get as close as we can, or we have done the maximum number of iterations.
            while (i++ < MAX_PRA_ITERATIONS || result.IsEquivalentTo(last))
            {
                result = GetDeltaPRA(units, output);


                // If we were able to get a low that went under, but the high was over or equal to
                // get out now as we are unable to find a match.
                if (HelperFuncs.isEquivalentTo(high, low, TOLERANCE) || HelperFuncs.isEquivalentTo(result, last))
                    break;

                // Alter the high or the low depenendant on the direction.
                if (result < last)
                    high = output;
                else if (result > last)
                    low = output;

                // A result below the target means too much cost, so the midpoint became the new
                // high; a result above it became the new low. Halving each bound before adding
                // keeps the sum inside the decimal range.
                output = (high / 2) + (low / 2);
            }

            // Return the output.
            return output;
        }

        /// <summary>
        /// The cost delta that keeps the leading run of deficit years within the largest
        /// TargetPRADeficitYears, with null counted as 0. Returns null when either bracket search
        /// reached half of the decimal range; the caller passes that null through as no shortfall.
        /// </summary>
        private static decimal? FindCostDeltaPRAYears(IEnumerable<cUnitType> units, decimal initialGuess)
        {
            int target = units.Max(unit => unit.TargetPRADeficitYears.GetValue().GetValueOrDefault());
            if (initialGuess == 0)
                initialGuess = 1;

            var high = FindMaximumCostDeltaPRAYears(units, target, Math.Abs(initialGuess));

            if (high > decimal.MaxValue / 2) return null;

            var low = FindMinimumCostDeltaPRAYears(units, target, -Math.Abs(initialGuess));

            if (low < decimal.MinValue / 2) return null;

            return FindCostDeltaPRAYears(units, target, high, low);
        }

        /// <summary>
        /// Bisects for at most MAX_PRA_ITERATIONS passes, or until high and low are within 1. A
        /// midpoint whose deficit years are within the target raises low and one above the target
        /// lowers high, so the result approaches the largest cost delta that still meets the
        /// target.
        /// </summary>
        private static decimal FindCostDeltaPRAYears(IEnumerable<cUnitType> units, int targetYears, decimal high, decimal low)
        {
            var output = (low / 2) + (high / 2);
            var i = MAX_PRA_ITERATIONS;

            while (i-- > 0 && Math.Abs(high - low) > 1)
            {
                // Passing targetYears + 2 makes the count cover years 1 to targetYears + 1, so it
                // can reach one more than the target.
                var result = GetPRAYearsInDeficitWithExtraCost(units, targetYears + 2, output);

                if (result <= targetYears)
                    low = output;

                if (result > targetYears)
                    high = output;

                output = (high / 2) + (low / 2);
            }

            return output;
        }


        /// <summary>
        /// Counts the leading years whose PRA with the extra cost is not positive, checking years 1
        /// to maximumYears − 1 and stopping at the first positive year. Values −3, 0, +2 give 2; a
        /// positive first year gives 0.
        /// </summary>
        private static int GetPRAYearsInDeficitWithExtraCost(IEnumerable<cUnitType> units, int maximumYears, decimal costDelta)
        {
            var deficityYears = 0;
            for (byte year = 1; year < maximumYears; year++)
            {
                var result = GetDeltaPRAForYear(units, costDelta, year, maximumYears);
                if (result > 0)
                    break;
                deficityYears = year;
            }

            return deficityYears;
        }

        /// <summary>
        /// Doubles the negative low bound (−2, −4, −8, …) until the leading deficit-year count,
        /// checked up to targetYears + 2, is no more than the target, or until low passes half of
        /// decimal.MinValue.
        /// </summary>
        private static decimal FindMinimumCostDeltaPRAYears(IEnumerable<cUnitType> units, int targetYears, decimal low)
        {
            var deficitYears = 0;
            do
            {
                low *= 2;
                deficitYears = 0;

                // The count restarts at year 1 on each pass and ends at the first positive year or
                // after targetYears + 2 non-positive years.
                for (byte year = 1; deficitYears < targetYears + 2; year++)
                {
                    var result = GetDeltaPRAForYear(units, low, year, targetYears + 2);
                    if (result > 0)
                        break;
                    deficitYears = year;
                }

            } while (low > decimal.MinValue / 2 && deficitYears > targetYears);

            return low;
        }

        /// <summary>
        /// Doubles high until the leading deficit-year count reaches the target or high reaches
        /// half of decimal.MaxValue; FindCostDeltaPRAYears treats the latter as no result.
        /// </summary>
        private static decimal FindMaximumCostDeltaPRAYears(IEnumerable<cUnitType> units, int targetYears, decimal high)
        {
            var deficitYears = 0;

            do
            {
                high *= 2;

                for (byte year = 1; deficitYears < targetYears + 2; year++)
                {
                    var result = GetDeltaPRAForYear(units, high, year, targetYears + 2);
                    if (result > 0)
                        break;
                    deficitYears = year;
                }

            } while (high < decimal.MaxValue / 2 && deficitYears < targetYears);

            return high;
        }

        /// <summary>
        /// Pooled PRA when costDelta is borrowed on top of the loans, run over the years up to the
        /// largest PRASummaryYear: rent income minus interest minus extra depreciation minus
        /// amortisation on the enlarged loan. Returns 0 for no units or a zero unit total.
        /// </summary>
        private static decimal GetDeltaPRA(IEnumerable<cUnitType> units, decimal costDelta)
        {
            if (!units.Any())
                return 0;

            var sumUnits = units.Sum(unit => unit.SafeUnits);
            if (sumUnits == 0)
                return 0;

            // The extra cost is spread evenly per unit, costDelta ÷ total units, before each
            // type's extra depreciation is worked out.
            var sumDevDepreciation = units.Sum(unit => unit.SafeUnits * unit.GetDeltaDepreciation(costDelta / sumUnits, unit.PRASummaryYear.GetValue()));
            var sumLoan = units.Sum(unit => unit.SafeUnits * (decimal)unit.NetLoan);
            // The number of simulated years is the largest summary year of any unit type.
            var sumDevsChargedToPRA = units.Max(unit => unit.PRASummaryYear.GetValue());

            var balance = sumLoan + costDelta;
            decimal sumDepreciation = 0;
            decimal sumNIncome = 0;

            for (byte year = 1; year <= sumDevsChargedToPRA; year++)
            {
                // The monthly rate for each year comes from the first unit type's loan rates and
                // is applied to the pooled balance.
                var sumLongTermRate = FinancialCalculations.Cashflow.GetMonthlyRate(units.First().GetLoanRates().GetValueForYear((short)year)); // Get the monthly rate for the year
                var rentSum = units.Sum(unit => unit.SafeUnits * unit.GetRentPerYear(year, true, false)); // Get the rent sum for the year
                sumNIncome += rentSum;

                // Calculate the interest.
                // Go through each month in the year.
                for (int m = 0; m < 12; m++)
                {
                    // Interest accrues only on a positive balance and is added to sumDepreciation.
                    // Example: a balance of 120,000 at a monthly rate of 0.005 with rent of 12,000
                    // a year gives interest of 600 and a new balance of 119,600.
                    var interestCost = balance < 0 ? 0 : balance * sumLongTermRate;
                    sumDepreciation += interestCost;
                    // Reduce the cost by monthly rent income, then add on the interest.
                    balance += interestCost - (rentSum / 12);
                }

                // End of the year: Adjust by staircasing.
                var stair = units.Sum(unit => (unit.SafeUnits * unit.GetStaircasingReceipts(year)));
                // The year's staircasing receipts reduce the balance after its twelve months.
                balance -= stair;
            }

            // Unit-weighted average amortisation: 0.02 on 10 units and 0.04 on 30 units gives
            // 0.035.
            var sumAmortization = Converter.Divide(units.Sum(unit => unit.SafeUnits * unit.Amortization.GetValue()), sumUnits).GetValueOrDefault();

            // Amortisation is charged on the starting loan plus delta once per simulated year, not
            // on the running balance.
            return sumNIncome - sumDepreciation - sumDevDepreciation - (sumLoan + costDelta) * sumAmortization * sumDevsChargedToPRA;
        }


        /// <summary>
        /// Calculate the difference in amortization to support <paramref name="costDelta"/> more in the cost for the specific UnitType
        /// </summary>
        /// <param name="units"></param>
        /// <param name="costDelta"></param>
        /// <param name="praYear">The year to affect, this determines if the <paramref name="costDelta"/>is being included in the cost or not</param>
        /// <returns></returns>
        private static decimal GetDeltaPRAForYear(IEnumerable<cUnitType> units, decimal costDelta, byte praYear, int maxYears)
        {
            // Runs the same simulation over maxYears years but counts only praYear's rent and
            // interest. Earlier years still move the balance, so praYear's interest reflects the
            // repayments before it. Returns 0 for a zero unit total.
            var sumUnits = units.Sum(unit => unit.SafeUnits);
            if (sumUnits == 0)
                return 0;

            var costDeltaPerUnit = costDelta / sumUnits;
            var sumDevDepreciation = units.Sum(unit => unit.SafeUnits * unit.GetDeltaDepreciationForYear(costDeltaPerUnit, praYear));

            var sumLoan = units.Sum(unit => unit.SafeUnits * (decimal)unit.NetLoan);

            var balance = sumLoan + costDelta;
            decimal sumDepreciation = 0;
            decimal sumNIncome = 0;

            // Go through each year in the period.
            for (byte year = 1; year <= maxYears; year++)
            {
                var rentSum = units.Sum(unit => unit.SafeUnits * unit.GetRentPerYear(year, true, false)); // Get the rent sum for the year
                var longTermRate = FinancialCalculations.Cashflow.GetMonthlyRate(units.First().GetLoanRates().GetValueForYear((short)year)); // Get the monthly rate for the year
                // Rent in other years still reduces the balance but is not counted as income.
                if (year == praYear)
                    sumNIncome += rentSum;

                // Calculate the interest.
                // Go through each month in the year.
                for (int m = 0; m < 12; m++)
                {
                    var interestCost = balance < 0 ? 0 : balance * longTermRate;
                    if (year == praYear)
                        sumDepreciation += interestCost;
                    // Reduce the cost by monthly rent income, then add on the interest.
                    balance += interestCost - (rentSum / 12);
                }

                // End of the year: Adjust by staircasing.
                balance -= units.Sum(unit => (unit.SafeUnits * unit.GetStaircasingReceipts(year)));

            }

            var sumAmortization = Converter.Divide(units.Sum(unit => unit.SafeUnits * unit.Amortization.GetValue()), sumUnits).GetValueOrDefault();

            // Charges a single year's amortisation on the starting loan plus delta, unlike the
            // multi-year charge in GetDeltaPRA.
            return sumNIncome - sumDepreciation - sumDevDepreciation - sumAmortization * (sumLoan + costDelta);
        }

        private static decimal? SummaryInvestmentShortfallAtTargetPRADeficitYears(IEnumerable<cUnitType> units)
        {
            // Only unit types with a target number of deficit years count, and with none the
            // result is null. A null from the search, or a result equal to the residual loan, also
            // gives null.
            units = units.Where(unit => unit.TargetPRADeficitYears.GetValue().HasValue);

            if (!units.Any())
                return null;

            var residualLoan = units.Sum(unit => unit.SafeUnits * unit.ResidualLoan.GetValue());
            var suppLoan = residualLoan + units.Sum(unit => unit.SafeUnits * unit.InvestmentShortfallAtTargetPRADeficitYears.GetValue().GetValueOrDefault());
            var req = FindCostDeltaPRAYears(units, suppLoan) - residualLoan;

            return req == 0 ? null : (decimal?)req;
        }

        private static decimal? SummaryInvestmentShortfallAtTargetSalesMargin(IEnumerable<cUnitType> units)
        {
            // Unit types with a zero target sales margin are left out. The total shortfall is
            // unit-weighted, and a zero total becomes null.
            units = units.Where(unit => unit.TargetSalesMargin.GetValue() != 0);

            decimal investmentShortFall = 0;

            investmentShortFall = units.Sum(unit => unit.SafeUnits * unit.InvestmentShortfallAtTargetSalesMargin.GetValue().GetValueOrDefault());

            return investmentShortFall == 0 ? null : (decimal?)investmentShortFall;
        }

        /// <summary>
        /// The smallest of the four target shortfalls. Returns null with no units, and 0 without
        /// further work when any unit type is a PFP market sale.
        /// </summary>
        [SummaryMethod]
        public static decimal? CalculateSummary_InvestmentShortfall(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            if (units.Any(unit => unit.IsPFPMarketSale))
                return 0;

            var irrShortfall = SummaryInvestmentShortfallAtTargetIRR(units) ?? decimal.MaxValue;
            var praShortfall = SummaryInvestmentShortfallAtTargetPRA(units) ?? decimal.MaxValue;
            var praDeficitYearsShortfall = SummaryInvestmentShortfallAtTargetPRADeficitYears(units) ?? decimal.MaxValue;
            var salesMarginShortfall = SummaryInvestmentShortfallAtTargetSalesMargin(units) ?? decimal.MaxValue;

            var minShortfall = Math.Min(irrShortfall, praShortfall);
            minShortfall = Math.Min(minShortfall, praDeficitYearsShortfall);
            minShortfall = Math.Min(minShortfall, salesMarginShortfall);

            // No measure produced a value, so the result is the negated total residual loan:
            // 50,000 residual on each of 10 units gives −500,000.
            if (minShortfall == decimal.MaxValue)
            {
                return units.Sum(u => u.SafeUnits * -u.ResidualLoan.GetValue());
            }
            else
            {
                return minShortfall;
            }
        }

        /// <summary>
        /// The economic value less the unit-weighted total scheme cost.
        /// </summary>
        [SummaryMethod]
        public decimal CalculateSummary_SummaryInvestmentSurplus(IEnumerable<cUnitType> units)
        {
            var sumTargetSurplus = units.Sum(unit => unit.TotalSchemeCost.GetValue() * unit.SafeUnits);
            return CalculateSummary_SummaryEconomicValue(units) - sumTargetSurplus;
        }

        /// <summary>
        /// Subsidy + PFP value or sales + supportable loan − target net margin, each weighted by
        /// SafeUnits.
        /// </summary>
        [SummaryMethod]
        public decimal CalculateSummary_SummaryEconomicValue(IEnumerable<cUnitType> units)
        {
            var sumRecoverableGrantAndDevGrant = units.Sum(unit => unit.TotalSubsidy.GetValue() * unit.SafeUnits);
            var addSalesReceived = units.Sum(unit => unit.PFPValueOrSales * unit.SafeUnits);
            // The supportable loan goes through the investment surplus and shortfall, so this call
            // runs the full shortfall searches.
            var supportableLoan = CalculateSummary_SummarySupportableLoan(units);
            var sumTargetMargin = units.Sum(unit => unit.GetTargetNetMargin() * unit.SafeUnits);
            var effectiveValue = sumRecoverableGrantAndDevGrant + addSalesReceived + supportableLoan - sumTargetMargin;
            return effectiveValue;
        }

        /// <summary>
        /// 0 when any unit type is a PFP market sale or shared equity. Otherwise it is scheme cost
        /// less subsidy and sales plus the investment surplus, with null as 0: cost 1,000,000,
        /// subsidy 200,000, sales 100,000 and surplus 50,000 give 750,000.
        /// </summary>
        [SummaryMethod]
        public decimal CalculateSummary_SummarySupportableLoan(IEnumerable<cUnitType> units)
        {
            if (units.Any(unit => unit.IsPFPMarketSale || unit.IsSharedEquity))
                return 0;
            var sumTSC = units.Sum(unit => unit.TotalSchemeCost.GetValue() * unit.SafeUnits);
            var addSalesReceived = units.Sum(unit => unit.PFPValueOrSales * unit.SafeUnits);
            var sumRecoverableGrantAndDevGrant = units.Sum(unit => unit.TotalSubsidy.GetValue() * unit.SafeUnits);
            // CalculateSummary_InvestmentSurplus in turn calls
            // CalculateSummary_InvestmentShortfall.
            var investmentSurplus = CalculateSummary_InvestmentSurplus(units).GetValueOrDefault();

            var supportableLoan = sumTSC - (sumRecoverableGrantAndDevGrant + addSalesReceived) + investmentSurplus;
            return supportableLoan;
        }

        /// <summary>
        /// Shared-equity surplus for a Scotland appraisal: shortfall + target surplus − (scheme
        /// cost − initial sales − recoverable grant − subsidy), all weighted by SafeUnits.
        /// </summary>
        private static decimal GetSharedEquityScotlandInvestmentSurplus(IEnumerable<cUnitType> units)
        {
            var initialShortfall = CalculateSummary_InvestmentShortfall(units).GetValueOrDefault();

            decimal sumTargetSurplus = 0;
            decimal sumInitialSales = 0;
            decimal sumRecoverableGrant = 0;
            decimal sumTotalSubsidy = 0;
            decimal sumTotalScheme = 0;

            foreach (var unit in units)
            {
                sumTargetSurplus += unit.SafeUnits * unit.TargetSurplus.GetValue().GetValueOrDefault();
                sumInitialSales += unit.SafeUnits * unit.InitialSales.GetValue();
                sumRecoverableGrant += unit.SafeUnits * unit.RecoverableGrant.GetValue();
                sumTotalSubsidy += unit.SafeUnits * unit.TotalSubsidy.GetValue();
                sumTotalScheme += unit.SafeUnits * unit.TotalSchemeCost.GetValue();
            }

            return initialShortfall + sumTargetSurplus - (-sumInitialSales - sumRecoverableGrant - sumTotalSubsidy + sumTotalScheme);
        }

        /// <summary>
        /// The same as the Scotland version, with market value in place of initial sales.
        /// </summary>
        private static decimal GetSharedEquityEnglandInvestmentSurplus(IEnumerable<cUnitType> units)
        {
            var initialShortfall = CalculateSummary_InvestmentShortfall(units).GetValueOrDefault();

            decimal sumTargetSurplus = 0;
            decimal sumMarketValue = 0;
            decimal sumRecoverableGrant = 0;
            decimal sumTotalSubsidy = 0;
            decimal sumTotalScheme = 0;

            foreach (var unit in units)
            {
                sumTargetSurplus += unit.SafeUnits * unit.TargetSurplus.GetValue().GetValueOrDefault();
                sumMarketValue += unit.SafeUnits * unit.MarketValue.GetValue().GetValueOrDefault();
                sumRecoverableGrant += unit.SafeUnits * unit.RecoverableGrant.GetValue();
                sumTotalSubsidy += unit.SafeUnits * unit.TotalSubsidy.GetValue();
                sumTotalScheme += unit.SafeUnits * unit.TotalSchemeCost.GetValue();
            }

            return initialShortfall + sumTargetSurplus - (-sumMarketValue - sumRecoverableGrant - sumTotalSubsidy + sumTotalScheme);
        }

        /// <summary>
        /// Shortfall + target surplus − net loan, all weighted by SafeUnits.
        /// </summary>
        private static decimal GetStandardInvestmentSurplus(IEnumerable<cUnitType> units)
        {
            var initialShortfall = CalculateSummary_InvestmentShortfall(units).GetValueOrDefault();

            decimal sumTargetSurplus = 0;
            decimal sumNetLoan = 0;

            foreach (var unit in units)
            {
                sumTargetSurplus += unit.SafeUnits * unit.TargetSurplus.GetValue().GetValueOrDefault();
                sumNetLoan += unit.SafeUnits * unit.NetLoan.GetValue();
            }

            return initialShortfall + sumTargetSurplus - sumNetLoan;
        }


        /// <summary>
        /// Null with no units. The shared-equity formulas apply as soon as any one unit type is
        /// shared equity.
        /// </summary>
        [SummaryMethod]
        public static decimal? CalculateSummary_InvestmentSurplus(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            decimal investmentSurplus = 0;

            // Special calculation for when the scheme has shared equity included in it.
            if (units.Any(unit => unit.IsSharedEquity))
            {
                var appraisal = units.First().Appraisal;
                // The country is taken from the first unit type's appraisal only.
                if (appraisal.IsScotland)
                    investmentSurplus = GetSharedEquityScotlandInvestmentSurplus(units);
                else
                    investmentSurplus = GetSharedEquityEnglandInvestmentSurplus(units);
            }
            else
                investmentSurplus = GetStandardInvestmentSurplus(units);

            return investmentSurplus;
        }
      
        /// <summary>
        /// IRR minus the base rate of the first unit type's appraisal. First() is reached only when
        /// the IRR is non-null, and GetSummaryIRR returns non-null only for a non-empty set.
        /// </summary>
        [SummaryMethod]
        public decimal? CalculateSummary_RealIRR(IEnumerable<cUnitType> units)
        {
            var res = GetSummaryIRR(units);
            return (res != null && units.First() != null) ? (decimal?)(res - units.First().Appraisal.BaseRate.GetValue()) : null;
        }

        /// <summary>
        /// Unit-weighted NPV at first handover; 0 for null or empty input.
        /// </summary>
        public static decimal GetSummaryNPV(IEnumerable<cUnitType> units)
        {
            if (units == null)
                return 0m;

            if (!units.Any())
                return 0;
            return units.Sum(unit => unit.SafeUnits * unit.NetPresentValueAtFirstHandover.GetValue());
        }

        [SummaryMethod]
        public int? CalculateSummary_IncomeFirstExceedsCosts(IEnumerable<cUnitType> units)
        {
            return GetSummaryBreakevenYear(units);
        }

        /// <summary>
        /// Years until income first exceeds costs. Null with no units, or when the first unit type
        /// has no long-term loan source. With the combined cashflow, the first unit type's yearly
        /// cashflow is scanned. Otherwise a single unit type gives its own year, and several use
        /// the scheme loan named like the first type's loan source.
        /// </summary>
        public static int? GetSummaryBreakevenYear(IEnumerable<cUnitType> units)
        {
            if (units.Count() < 1)
                return null;

            var first = units.First();

            var longTermLoan = first.LongTermLoanSource;
            if (longTermLoan == null)
                return null;

            if (first.Appraisal.ShowCombinedCashflow)
            {
                DateTime? breakeven = null;
                foreach (CashflowYear item in first.Cashflow)
                {
                    // Break-even is the first year whose net rent exceeds the negated long-term
                    // interest.
                    if (item.NetRent > -item.LongTermInterest)
                    {
                        breakeven = item.GetCashflowYear();
                        break;
                    }
                }

                if (breakeven == null)
                    return null;

                // Example: break-even in calendar year Y + 4 with start on site in year Y gives 5.
                // No break-even year or no start-on-site date gives null.
                var yearsToBreakEven = 1 + breakeven.Value.Year;
                var milestoneDate = first.Appraisal.MilestoneDate_StartOnSite.GetValue();
                if (!milestoneDate.HasValue)
                    return null;
                return yearsToBreakEven - milestoneDate.Value.Year;
            }

            // A single unit type returns its own precomputed year without any loan lookup.
            if (units.Count() < 2)
                return first.IncomeFirstExceedsCostsYear;

            cLoanLTCF longTermFinance = null;
            // Loan names are matched with InvariantCulture; no match gives null.
            foreach (var item in ((first.Appraisal.GetLTCFBase()) as cSchemeLTCF).Loans)
            {
                if (item.Name.GetValue().IsEquivalentTo(longTermLoan.Name.GetValue(), StringComparison.InvariantCulture))
                {
                    longTermFinance = item;
                    break;
                }
            }

            if (longTermFinance == null)
                return null;

            var incomeFirstExceedsCostsYear = longTermFinance.RevenueFirstExceedsCosts;
            if (incomeFirstExceedsCostsYear == null)
                return null;

            // Counted the same way as above, against the year the long-term cashflow starts.
            var yearsToIncomeExceedsCosts = 1 + incomeFirstExceedsCostsYear.Value.Year;
            var handoverDate = first.Appraisal.LongTermCashflowStart.GetValue();
            return yearsToIncomeExceedsCosts - handoverDate.Year;
        }

        /// <summary>
        /// Null when empty, or when any unit type is a PFP market sale or shared equity. Otherwise
        /// it is the investment surplus plus, for each unit type, SafeUnits × (scheme cost −
        /// subsidy − PFP value or sales).
        /// </summary>
        [SummaryMethod]
        public decimal? CalculateSummary_SupportableLoan(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            if (units.Any(unit => unit.IsPFPMarketSale || unit.IsSharedEquity))
                return null;

            var investmentSurplus = CalculateSummary_InvestmentSurplus(units);
            // Sum up the loan from every unit type.
            foreach (var ut in units)
                investmentSurplus += ut.SafeUnits * (ut.TotalSchemeCost.GetValue() - (ut.TotalSubsidy.GetValue() + ut.PFPValueOrSales));
            return investmentSurplus;
        }




        [SummaryMethod]
        public decimal? CalculateSummary_UnitIRR(IEnumerable<cUnitType> units)
        {
            return GetSummaryIRR(units);
        }


        /// <summary>
        /// Null with no units; the unit type's own IRR when there is exactly one. Otherwise the IRR
        /// is solved from the unit cashflows from first handover when the combined cashflow is
        /// shown, or from a merged rent list when it is not.
        /// </summary>
        public static decimal? GetSummaryIRR(IEnumerable<cUnitType> units)
        {
            var first = units.FirstOrDefault();
            if (first == null)
                return null;
            if (units.Count() == 1)
                return first.UnitIRR.GetValue();
            if(first.Appraisal.ShowCombinedCashflow)
                return GetIRRFromUnitCashflows(units, first.Appraisal.FirstHandoverDate.GetValue());
            return CalculateSummaryIRRFromRentList(units);
        }

        /// <summary>
        /// Unit-weighted NPV at rate. Each unit type's cashflow is valued at its NPV start date
        /// over its discount period with its inflated asset value, then discounted by the months
        /// between present and that start date.
        /// </summary>
        private static decimal GetSummaryNPV(IEnumerable<cUnitType> units, decimal rate, DateTime present)
        {
            return units.Sum(unit =>
            {
                var res = unit.Cashflow.GetNpv(rate, unit.NpvStartDate.GetValue(), unit.DiscountPeriod.GetValue(), unit.GetInflatedAssetValue(), unit.Appraisal.TennantPaysAtEndOfMonth, false);
                var months = Converter.MonthsDifferenceStrict(present, unit.NpvStartDate.GetValue());
                var toPresent = cUnitType.DiscountMonths(res, rate, months);
                return unit.SafeUnits * toPresent;
            });
        }

        /// <summary>
        /// Like GetSummaryNPV, but uses each unit type's own discount rate, the given period and no
        /// asset value.
        /// </summary>
        private static decimal GetSummaryNPVUpToYear(IEnumerable<cUnitType> units, int discountPeriod, DateTime present)
        {
            return units.Sum(unit =>
            {
                var rate = unit.UnitNPVDiscountRate.GetValue().GetValueOrDefault();
                var res = unit.Cashflow.GetNpv(rate, unit.NpvStartDate.GetValue(), discountPeriod, 0, unit.Appraisal.TennantPaysAtEndOfMonth, false);
                var months = Converter.MonthsDifferenceStrict(present, unit.NpvStartDate.GetValue());
                var toPresent = cUnitType.DiscountMonths(res, rate, months);
                return unit.SafeUnits * toPresent;
            });
        }

        /// <summary>
        /// Finds the rate at which the pooled NPV crosses zero between min and max by repeated
        /// linear interpolation, for at most 23 passes. Either end within TOLERANCE of zero is
        /// returned directly. A rate whose magnitude exceeds cBusinessAppraisal.MaxIRR gives null,
        /// and so does a search that does not converge.
        /// </summary>
        private static decimal? GetIRRFromUnitCashflows(IEnumerable<cUnitType> units, DateTime present, decimal min, decimal max)
        {
            var low_irr = min;
            var high_irr = max;
            var low_npv = GetSummaryNPV(units, low_irr, present);

            if (Math.Abs(low_npv) < TOLERANCE)
            {
                // A bracket end is accepted only when it is within MaxIRR.
                if (cBusinessAppraisal.MaxIRR < Math.Abs(low_irr)) return null;
                return low_irr;
            }

            var high_npv = GetSummaryNPV(units, high_irr, present);

            if (Math.Abs(high_npv) < TOLERANCE)
            {
                if (cBusinessAppraisal.MaxIRR < Math.Abs(high_irr)) return null;
                return high_irr;
            }

            var attempts = 24;

            // The loop also stops when the two NPVs are equal, because the interpolation divides
            // by their difference.
            while (--attempts > 0 && high_npv != low_npv)
            {
                var rateSpread = high_npv - low_npv;
                if (rateSpread == 0)
                    return null;

                var irrSpread = high_irr - low_irr;
                // decAdd is the fraction of the way from low to high at which the line through the
                // two NPVs reaches zero. NPV 100 at 0 and −100 at 0.1 give a fraction of 0.5 and a
                // rate of 0.05.
                var decAdd = -low_npv / rateSpread;
                var irrAdd = (decAdd * irrSpread) + low_irr;

                var irrNpv = GetSummaryNPV(units, irrAdd, present);
                if (Math.Abs(irrNpv) < TOLERANCE)
                {
                    if (cBusinessAppraisal.MaxIRR < Math.Abs(irrAdd)) return null;

                    return irrAdd;
                }
                // A fraction below 0.5 replaces the high end; otherwise the low end is replaced.
                if (decAdd < TOLERANCE)
                {
                    high_npv = irrNpv;
                    high_irr = irrAdd;
                }
                else
                {
                    low_npv = irrNpv;
                    low_irr = irrAdd;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs at least one valid unit type, one with income and one with expenditure; these may
        /// be different unit types.
        /// </summary>
        private static bool IsIrrCalculatable(IEnumerable<cUnitType> units)
        {
            if (!units.Any(unit => unit.IsValid))
                return false;

            if (!units.Any(unit => unit.HasIncome))
                return false;

            if (!units.Any(unit => unit.HasExpenditure))
                return false;

            return true;
        }

        /// <summary>
        /// Years until the cumulative present value turns positive, scanning up to 1200 months and
        /// accepting only months after the present. Null with no units or no crossing.
        /// </summary>
        public static int? GetNPVBreakevenFromUnitCashflows(IEnumerable<cUnitType> units, DateTime present)
        {
            if (!units.Any())
                return null;

            var monthsToPresent = Converter.MonthsDifferenceStrict(units.First().Appraisal.Cashflow.StartDate, present);

            decimal sum = 0;
            for (int i = 0; i < 1200; i++)
            {
                sum += GetPresentValueForMonth(i, units, present);

                // Integer division rounds the months past the present up to whole years. With the
                // present at month 6, a crossing at month 30 gives (30 + 11 − 6) / 12 = 2, and one
                // at month 31 gives 3.
                if (sum > 0 && i > monthsToPresent)
                    return (i + 11 - monthsToPresent) / 12;
            }

            return null;
        }

        /// <summary>
        /// Unit-weighted present value of one month. Each unit type's month is taken at the index
        /// plus its cashflow offset, valued at its own discount rate and discounted back to
        /// present.
        /// </summary>
        public static decimal GetPresentValueForMonth(int monthIndex, IEnumerable<cUnitType> units, DateTime present)
        {
            if (!units.Any())
                return 0;

            return units.Sum(unit =>
            {
                var unitDiscountRate = unit.UnitNPVDiscountRate.GetValue().GetValueOrDefault();
                var res = unit.Cashflow.GetPresentValueForMonth(unit.Cashflow.GetMonth(monthIndex + unit.Cashflow.OffsetMonths), unit.NpvStartDate.GetValue(), unit.Appraisal.TennantPaysAtEndOfMonth, unitDiscountRate, false);
                var months = Converter.MonthsDifferenceStrict(present, unit.NpvStartDate.GetValue());
                var toPresent = cUnitType.DiscountMonths(res, unitDiscountRate, months);
                return unit.SafeUnits * toPresent;
            });
        }


        /// <summary>
        /// Null when IsIrrCalculatable fails, and 0 when the NPV at a zero rate is within 0.5 of
        /// zero. Otherwise symmetric brackets are tried in turn and the first result is returned;
        /// an exception in one attempt moves on to the next bracket.
        /// </summary>
        public static decimal? GetIRRFromUnitCashflows(IEnumerable<cUnitType> units, DateTime present)
        {
            if (!IsIrrCalculatable(units))
                return null;

            if (Math.Abs(GetSummaryNPV(units, 0, present)) < 0.5M)
                return 0;

            var yieldMin = 0.025M;
            // Doubling from 0.025 tries ±0.05, ±0.1, ±0.2, ±0.4, ±0.8 and ±1.6, then the loop
            // ends.
            while (yieldMin < 1)
            {
                try
                {
                    yieldMin *= 2M;
                    var res = GetIRRFromUnitCashflows(units, present, -yieldMin, yieldMin);
                    if (res != null)
                        return res;
                }
                catch (System.OverflowException) { }
                catch (System.Exception) { }
            }

            return null;
        }

        /// <summary>
        /// IRR of one cashflow merged from all unit types, scaled by SafeUnits. Each type adds its
        /// net rents up to its NPV end date, shifted 30 days when tenants pay at month end. It also
        /// adds a negative flow at handover for its opening loan including sales, its non-zero
        /// capital receipts and an end value. An IRR beyond ±MaxIRR, no start date, or any
        /// exception gives null.
        /// </summary>
        private static decimal? CalculateSummaryIRRFromRentList(IEnumerable<cUnitType> units)
        {
            var cashflow = new FinancialCalculations.Cashflow();
            try
            {
                DateTime? start = null;
                foreach (var unit in units)
                {
                    // The earliest first handover date across the unit types becomes the IRR start
                    // date.
                    if (start == null || start > unit.Appraisal.FirstHandoverDate)
                        start = unit.Appraisal.FirstHandoverDate;

                    var discountPeriod = unit.DiscountPeriod.GetValue();
                    cashflow.Merge(unit.NetRentList, unit.GetNPVEndDate(discountPeriod), unit.SafeUnits, unit.Appraisal.TennantPaysAtEndOfMonth ? new TimeSpan(30, 0, 0, 0) : (TimeSpan?)null);
                    cashflow.AddFlow(unit.HandoverDate.GetValue(), (-unit.AllocatedOpeningLoanIncSales * unit.SafeUnits));

                    if (unit.CapitalReceiptList != null)
                    {
                        foreach (var item in unit.CapitalReceiptList)
                        {
                            // Receipts are read in list order, and reading stops at the first one
                            // dated on or after the NPV end date.
                            if (item.Key >= unit.GetNPVEndDate(unit.DiscountPeriod))
                                break;
                            if (item.Value == 0)
                                continue;
                            cashflow.AddFlow(item.Key, item.Value * unit.SafeUnits);
                        }
                    }

                    var addZeroOnEnd = 0;
                    // The end value is added only when the year-one asset value or the residual
                    // value is non-zero. It is the asset value inflated over the discount period
                    // plus the residual, dated one day before handover plus that many years;
                    // addZeroOnEnd is 0, so no months are added.
                    if (unit.AssetValueAtYear1.GetValue().GetValueOrDefault() != 0 || unit.ResidualValue.GetValue() != 0)
                    {
                        var year = discountPeriod;
                        var date = unit.HandoverDate.GetValue();
                        date = date.AddYears(year);
                        var sendDate = date.AddMonths(addZeroOnEnd);
                        var assetValue = unit.Appraisal.Inflate(unit.AssetValueAtYear1.GetValue().GetValueOrDefault(), unit.AssetValueInflationRate.GetValue(), (short)year);
                        assetValue += unit.ResidualValue.GetValue();
                        cashflow.AddFlow(sendDate.AddDays(-1), assetValue * unit.SafeUnits);
                    }
                }

                if (start != null)
                {
                    var irr = cashflow.IRR(start.Value);
                    if (irr > cBusinessAppraisal.MaxIRR || irr < -cBusinessAppraisal.MaxIRR)
                        return null;

                    return irr;
                }
                return null;
            }
            catch (System.Exception ex)
            {
                HelperFuncs.Writeline(ex);
                return null;
            }
        }

        [SummaryMethod]
        public object CalculateSummary_CashMarkup(IEnumerable<cUnitType> units)
        {
            return cAppraisalSharedProperies.CalculateSummary_CashMarkup(units);
        }

        [SummaryMethod]
        public object CalculateSummary_LoanRepaidYear(IEnumerable<cUnitType> units)
        {
            return GetSummaryLoanRepaymentYear(units);
        }

        /// <summary>
        /// Null with no units. When every unit type shares the first type's long-term loan name,
        /// the year comes from that loan, using the parent consolidation when the appraisal is part
        /// of one. Otherwise it is the latest year across the unit types.
        /// </summary>
        public static int? GetSummaryLoanRepaymentYear(IEnumerable<cUnitType> units)
        {
            if (!units.Any())
                return null;

            var first = units.First();
            var firstLoan = first.LongTermLoanSource;
            // Loan names are compared with InvariantCulture.
            if (units.All(unit => firstLoan.Name.GetValue().IsEquivalentTo(unit.LongTermLoanSource.Name.GetValue(), StringComparison.InvariantCulture)))
            {
                cAppraisalSharedProperies appraisal = first.Appraisal;
                if (appraisal.IsPartOfConsolidation)
                {
                    var connso = appraisal.ParentElement as cConsolidation;
                    if (connso != null)
                    {
                        appraisal = connso;
                    }
                }
                if (appraisal.ShowCombinedCashflow)
                {
                    // With the combined cashflow, the first loan's own cashflow gives the year,
                    // offset by the months to the milestone.
                    var loan = first.LongTermLoanSource.Cashflow.GetLoanRepaymentYear(appraisal.GetYear1MonthsOffsetForMilestone(firstLoan));
                    if (loan == null)
                        return null;
                    return (int)loan.GetValueOrDefault();
                }
                // Only the first scheme loan with a matching name is tried, and a null year from
                // it leads to null.
                foreach (var loan in ((appraisal.GetLTCF() as cSchemeLTCF).Loans).Where(loan => Converter.IsEquivalentTo((object)loan.Name, (object)firstLoan.Name)))
                {
                    var repydate = GetLoanRepaymentYear(loan);
                    if(repydate != null)
                        return repydate;
                    break;
                }
            }
            else
            {
                var maxRepaymentYear = 0;
                foreach (var unit in units)
                {

                    // Example: repayment month 30 plus a handover offset of 6 gives 36 / 12 = 3,
                    // which is reported as year 4.
                    int? actualRepaymentYear = (int?)Converter.Divide(unit.LTCF.LoanRepaymentMonth.GetValueOrDefault() + unit.HandOverOffset.GetValue(), 12);

                    var repaymentYear = 1 + actualRepaymentYear;

                    // The latest year wins, so years 2 and 4 give 4.
                    maxRepaymentYear = Math.Max(maxRepaymentYear, repaymentYear.Value);
                }
                // A maximum below 1 gives null.
                if (maxRepaymentYear < 1)
                    return null;
                return maxRepaymentYear;
            }
            return null;
        }
        /// <summary>
        /// Null when the loan has no repayment month, or when its last period still closes above
        /// 0.5 and so is not repaid within the cashflow. Otherwise each period closing above 0.5 is
        /// checked, latest first, and the next period's year is returned when that period gets a
        /// handover from the development cashflow or a repayment. Returns 1 when none qualifies.
        /// </summary>
        private static int? GetLoanRepaymentYear(cLoanLTCF loan)
        {
            if (loan.LoanRepaymentMonth == null)
                return null;
            var lastloanpeiod = loan.InternalItems.Last();
            if (lastloanpeiod.GetClosingLoan() > 0.5M)
            {
                return null;
            }
            foreach (var item in ((IEnumerable<ILTCFItemClassic>)loan.InternalItems).Reverse())
            {
                if (item.GetClosingLoan() <= 0.5M)
                    continue;

                if ((item.Next != null && item.Next.GetHandoverFromDevCashflow() != 0) || item.Next.GetLoanRepaymentTotal() > 0)
                {
                    return (int)item.Next.GetYear();
                }
            }
            return 1;
        }

        /// <summary>
        /// The interest and scheme-cost summaries read appraisal-level values and return null
        /// without an appraisal; the unit set does not affect them.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_TotalInterest(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterest.GetValue();
        }

        [SummaryMethod]
        public object CalculateSummary_TotalInterestPerUnit(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterestPerUnit.GetValue();
        }

        [SummaryMethod]
        public object CalculateSummary_TotalInterestPerPerson(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterestPerPerson.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalInterestPerM2(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterestPcM2.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalInterestPerMSV(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterestPcMSV.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalInterestPerTSC(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalInterestPcTSC.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCost(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalSchemeCost.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCostPerUnit(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalSchemeCostPerUnit.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCostPerPerson(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalSchemeCostPerPerson.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCostPerM2(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalSchemeCostPcM2.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCostPerMSV(IEnumerable<cUnitType> units)
        {
            return _Appraisal_?.TotalSchemeCostPcMSV.GetValue();
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalSchemeCostPerTSC(IEnumerable<cUnitType> units)
        {
            // NB: This needs to always be 100%
            return (1);
        }
        
        /// <summary>
        /// Sum over unit types of (fees + other costs + interest) × the Units answer, with null as
        /// 0. The per-X variants below divide it by totals built the same way from Units.
        /// </summary>
        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterest(IEnumerable<cUnitType> units)
        {
            decimal sum = 0m;
            foreach (var unit in units)
            {
                sum += (unit.TotalFeesCost.GetValue() +
                        unit.TotalOtherCosts.GetValue() +
                        unit.TotalInterestCost.GetValue()) * ((unit.Units.GetValue().GetValueOrDefault()));
            }
            return sum;
        }

        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterestPerUnit(IEnumerable<cUnitType> units)
        {
            int total = 0; 
            foreach (var unit in units)
            {
                total += (unit.Units.GetValue().GetValueOrDefault());
            }
            return Converter.Divide((decimal)CalculateSummary_TotalFeesOtherInterest(units), total);
        }

        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterestPerPerson(IEnumerable<cUnitType> units)
        {
            int total = 0;
            foreach (var unit in units)
            {
                total += (unit.Units.GetValue().GetValueOrDefault() * unit.Persons.GetValue().GetValueOrDefault());
            }
            return Converter.Divide((decimal)CalculateSummary_TotalFeesOtherInterest(units), total);
        }
        
        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterestPerM2(IEnumerable<cUnitType> units)
        {
            decimal total = 0;
            foreach (var unit in units)
            {
                total += (unit.Units.GetValue().GetValueOrDefault() * unit.GrossArea.GetValue());
            }
            return Converter.Divide((decimal)CalculateSummary_TotalFeesOtherInterest(units), total);
        }

        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterestPerMSV(IEnumerable<cUnitType> units)
        {
            decimal total = 0;
            foreach (var unit in units)
            {
                total += (unit.Units.GetValue().GetValueOrDefault() * unit.MarketValue.GetValue().GetValueOrDefault());
            }
            return Converter.Divide((decimal)CalculateSummary_TotalFeesOtherInterest(units), total);
        }

        [SummaryMethod]
        public object CalculateSummary_TotalFeesOtherInterestPerTSC(IEnumerable<cUnitType> units)
        {
            decimal total = 0;
            foreach (var unit in units)
            {
                total += (unit.Units.GetValue().GetValueOrDefault() * unit.TotalSchemeCost.GetValue());
            }
            return Converter.Divide((decimal)CalculateSummary_TotalFeesOtherInterest(units), total);
        }

        #region Reset All Properties

        /// <summary>
        /// Empties every public property derived from AnswerLightBase that has a generic answer
        /// type, except ProductTypeID and Title. Properties whose value is still null are skipped,
        /// and a failure on one property is logged without stopping the rest.
        /// </summary>
        public void ResetAllProperties()
        {
            var answerLightType = typeof(AnswerLightBase);
            var type = GetType();
            var specialProperties = new List<string>() { "ProductTypeID", "Title" };
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                if (answerLightType.IsAssignableFrom(prop.PropertyType) && prop.PropertyType.GenericTypeArguments.Length >= 1 && !specialProperties.Contains(prop.Name))
                {
                    try
                    {
                        // Nullable and reference answer types become null, for example
                        // AnswerLight<string>; other value types get their default, so
                        // AnswerLight<int> becomes 0 and AnswerLight<bool> becomes false.
                        var answerIntType = prop.PropertyType.GenericTypeArguments[0];
                        var qp = prop.GetValue(this) as AnswerLightBase;
                        if (qp != null)
                        {
                            // Test that we are not working with a nullable type, and that we are a value, and set to default
                            if (answerIntType.IsGenericType && answerIntType.GetGenericTypeDefinition() == typeof(Nullable<>) || !answerIntType.IsValueType)
                                qp.SetAnswer(null);
                            else
                                qp.SetAnswer(Activator.CreateInstance(answerIntType));
                        }
                    }
                    catch (Exception ex)
                    {
                        Converter.WriteToLog(() => ex.ToString()); // Writing to log file
                    }
                }
            }
        }

        #endregion
    }
}
