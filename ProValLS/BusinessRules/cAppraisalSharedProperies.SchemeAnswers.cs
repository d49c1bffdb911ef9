using ConfigurationSettings;
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;
using DRABETRO.BL.Core;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Base class for Appraisal and Product objects.
    /// </summary>
    public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IHaveAppraisal
    {
        #region Methods

        public event cAddTabEventHandler AddTab;

        /// <summary>
        /// Raises AddTab with this object as sender. It does nothing when there are no subscribers.
        /// </summary>
        public void NotifyAddTab(cAddTabEventArgs e)
        {
            if (AddTab != null)
            {
                AddTab(this, e);
            }
        }

        /// <summary>
        /// This setting is static, so it is shared by every instance. GetValidProductsSummaryItems
        /// reads UsePRA from it.
        /// </summary>
        public static ConfigurationBase Configuration { get; set; }

        /// <summary>
        /// Links a calculation to a unit-type property through the PropIDAttribute IDs of UnitTypes
        /// and of the named cUnitType property. It returns without registering anything when the
        /// name is empty or when a property or its attribute is missing.
        /// </summary>
        internal void RegisterProductSummaryDependency(MethodInstance mi, string questionName)
        {
            // A null or empty question name registers nothing.
            if (string.IsNullOrEmpty(questionName))
            {
                return;
            }

            // questionName is resolved against cUnitType, not against this object.
            var productType = typeof(cUnitType);
            // The runtime type is searched, so a derived class's UnitTypes is found. Renaming the
            // property or dropping its PropIDAttribute silently disables every product summary
            // dependency.
            var unitTypesProp = this.GetType().GetProperty("UnitTypes");
            if (unitTypesProp == null)
            {
                return;
            }
            var unitTypes = unitTypesProp.GetCustomAttributes(typeof(PropIDAttribute), true);
            if (unitTypes.Length == 0)
            {
                return;
            }

            // Only the first PropIDAttribute is used if there are several.
            int unitTypesID = (unitTypes[0] as PropIDAttribute).ID;
            // GetProperty needs the exact, case-sensitive public property name. A misspelt or
            // non-public name silently registers nothing.
            var removeProp = productType.GetProperty(questionName);
            if (removeProp == null)
            {
                return;
            }
            var prop = removeProp.GetCustomAttributes(typeof(PropIDAttribute), true);
            if (prop.Length == 0)
            {
                return;
            }
            // The dependency is keyed by the UnitTypes ID first and the unit property ID second.
            RegisterDependency(unitTypesID, (prop[0] as PropIDAttribute).ID, mi);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets a collection of <see cref="ILTCFItem"/> instances that represent the annual cash flow of the current object.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, JsonIgnore]
        public IEnumerable<ILTCFItem> LTCFEnumerator { get { return GetLTCF().GetLongTermYears(GetYear1MonthsOffset()); } }

        #endregion Properties

        #region Answers

        #region answer [0]
        [PropIDAttribute(5562)]
        /// <summary>
        /// Gets or sets a variable of type decimal named LoanAdjustmentAmount
        /// </summary>
        public AnswerLight<decimal> LoanAdjustmentAmount { get; internal set; }
        #endregion

        #region answer [1]
        [IgnoreDefault]
        [PropIDAttribute(5750)]
        [cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
        /// <summary>
        /// Gets or sets a variable of type string named SchemeName
        /// </summary>
        public Answer<string> SchemeName { get; internal set; }
        #endregion

        #region answer [2]
        [PropIDAttribute(5385)]
        [cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
        /// <summary>
        /// Gets or sets a variable of type string named AppraisalComments
        /// </summary>
        public Answer<string> AppraisalComments { get; internal set; }
        #endregion

        #region answer [3]
        [PropIDAttribute(5720)]
        /// <summary>
        /// Gets or sets a variable of type string named ProjNo
        /// </summary>
        public Answer<string> ProjNo { get; internal set; }
        #endregion

        #region answer [5]
        [PropIDAttribute(5745)]
        /// <summary>
        /// Gets or sets a variable of type decimal named RslContribution
        /// </summary>
        public Answer<decimal> RslContribution { get; internal set; }
        #endregion

        #region answer [6]
        [PropIDAttribute(5370)]
        /// <summary>
        /// Gets or sets a variable of type decimal named AdjustMarketValueEUVSHValuation
        /// </summary>
        public Answer<decimal> AdjustMarketValueEUVSHValuation { get; internal set; }
        #endregion

        #region answer [7]
        [PropIDAttribute(5371)]
        /// <summary>
        /// Gets or sets a variable of type decimal named AlternativeUserSpecifiedNpvNetRent
        /// </summary>
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        public Answer<decimal> AlternativeUserSpecifiedNpvNetRent { get; internal set; }
        #endregion

        #region answer [10]
        [PropIDAttribute(5833)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TargetValueToLoanRatioAppraisal
        /// </summary>
        public Answer<decimal> TargetValueToLoanRatioAppraisal { get; internal set; }
        #endregion

        #region answer [11]
        /// <remarks>
        /// 03/01/2023
        /// 
        /// </remarks>
        [PropIDAttribute(5074)]
        /// <summary>
        /// Gets or sets a variable of type decimal named NetFloorAreaM2
        /// </summary>
        public Answer<decimal> NetFloorAreaM2 { get; internal set; }
        #endregion

        #region answer [12]
        /// <remarks>
        /// 03/01/2023
        /// 
        /// </remarks>
        [PropIDAttribute(5073)]
        /// <summary>
        /// Gets or sets a variable of type decimal named NetArea
        /// </summary>
        public Answer<decimal> NetArea { get; internal set; }
        #endregion

        #region answer [13]
        [PropIDAttribute(5731)]
        /// <summary>
        /// Gets or sets a variable of type int named RepaymentTerm
        /// </summary>
        public Answer<int> RepaymentTerm { get; internal set; }
        #endregion

        #region answer [16]
        [PropIDAttribute(5523)]
        /// <summary>
        /// Gets or sets a variable of type decimal named InterestOnNegativeBalances
        /// </summary>
        public Answer<decimal> InterestOnNegativeBalances { get; internal set; }
        #endregion

        #region answer [17]
        [PropIDAttribute(5524)]
        /// <summary>
        /// Gets or sets a variable of type decimal named InterestOnPositiveBalances
        /// </summary>
        public Answer<decimal> InterestOnPositiveBalances { get; internal set; }
        #endregion

        #region answer [18]
        /// <summary>
        /// XmlIgnore and JsonIgnore keep this property out of XML and Json.NET serialization.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        [PropIDAttribute(6428)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="cInflatables"/> named Inflatables
        /// </summary>
        public cInflatables Inflatables
        {
            get
            {
                return _Inflatables;
            }
            set
            {
                _Inflatables = value;
            }
        }

        private cInflatables _Inflatables { get; set; }
        #endregion

        #region answer [22]
        [PropIDAttribute(5784)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressAddress1
        /// </summary>
        public Answer<string> SiteAddressAddress1 { get; internal set; }
        #endregion

        #region answer [23]
        [PropIDAttribute(5785)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressAddress2
        /// </summary>
        public Answer<string> SiteAddressAddress2 { get; internal set; }
        #endregion

        #region answer [24]
        [PropIDAttribute(5786)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressCounty
        /// </summary>
        public Answer<string> SiteAddressCounty { get; internal set; }
        #endregion

        #region answer [25]
        [PropIDAttribute(5787)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressCountry
        /// </summary>
        public Answer<string> SiteAddressCountry { get; internal set; }
        #endregion

        #region answer [26]
        [PropIDAttribute(5788)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressPostCode
        /// </summary>
        public Answer<string> SiteAddressPostCode { get; internal set; }
        #endregion

        #region answer [27]
        [PropIDAttribute(5797)]
        /// <summary>
        /// Gets or sets a variable of type string named BRMA
        /// </summary>
        public Answer<string> BRMA { get; internal set; }
        #endregion

        #region answer [28]  
        /// <summary>
        /// Like Inflatables, this is left out of XML and Json.NET serialization.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        [PropIDAttribute(5799)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="cBRMAs"/> named BRMAS
        /// </summary>
        public cBRMAs BRMAS { get; internal set; }
        #endregion

        #region answer [29]  
        [PropIDAttribute(5798)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="cBRMA"/> named BRMAObject
        /// </summary>
        public Answer<cBRMA> BRMAObject { get; internal set; }
        #endregion

        #region answer [30]
        [PropIDAttribute(5801)]
        /// <summary>
        /// Gets or sets a variable of type string named LHADate
        /// </summary>
        public Answer<string> LHADate { get; internal set; }
        #endregion

        #region answer [31]
        [PropIDAttribute(5802)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteAddressTown
        /// </summary>
        public Answer<string> SiteAddressTown { get; internal set; }
        #endregion

        #region answer [33]
        [PropIDAttribute(6248)]
        /// <summary>
        /// Gets or sets a variable of type decimal named WeeksPerYear
        /// </summary>
        public Answer<decimal> WeeksPerYear { get; internal set; }
        #endregion

        #region answer [34]
        [PropIDAttribute(5834)]
        /// <summary>
        /// Gets or sets a variable of type bool named TennantPaysAtEndOfMonth
        /// </summary>
        public Answer<bool> TennantPaysAtEndOfMonth { get; internal set; }
        #endregion

        #region answer [35]
        [PropIDAttribute(5806)]
        /// <summary>
        /// Gets or sets a variable of type bool named SmoothTennantPayments
        /// </summary>
        public Answer<bool> SmoothTennantPayments { get; internal set; }
        #endregion

        #region answer [36]
        /// <remarks>
        /// 02/02/2023
        /// <list type="table"/>
        /// </remarks>
        [PropIDAttribute(5075)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="DateTime"/> named LongTermCashflowStart
        /// </summary>
        public Answer<DateTime> LongTermCashflowStart { get; internal set; }
        #endregion

        #region answer [37]
        /// <remarks>
        /// 02/02/2023
        /// <list type="table"/>
        /// </remarks>
        [PropIDAttribute(5076)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="DateTime"/> named LongTermCashflowEnd
        /// </summary>
        public Answer<DateTime> LongTermCashflowEnd { get; internal set; }
        #endregion

        #region answer [39]
        [PropIDAttribute(5539)]
        [DoNotTriggerChange]
        /// <summary>
        /// Gets or sets a variable of type <see cref="DateTime"/> named LastSaved
        /// </summary>
        public Answer<DateTime?> LastSaved { get; internal set; }
        #endregion

        #region answer [42]
        [PropIDAttribute(5830)]
        [cConsolidationBehaviour(cConsolidationBehaviourTypes.Average)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="decimal"/> named TargetInterestCover
        /// </summary>
        public Answer<decimal?> TargetInterestCover { get; internal set; }
        #endregion

        #region answer [43]
        /// <remarks>
        /// 13/01/2023
        /// <div> Update RegionName for consistency March 2020</div>
        /// </remarks>
        [PropIDAttribute(5727)]
        /// <summary>
        /// Gets or sets a variable of type string named RegionName
        /// </summary>
        public Answer<string> RegionName { get; internal set; }
        #endregion

        #region answer [46]
        [PropIDAttribute(5803)]
        /// <summary>
        /// Gets or sets a variable of type string named SiteTenure
        /// </summary>
        public Answer<string> SiteTenure { get; internal set; }
        #endregion

        #region answer [48]
        /// <remarks>
        /// 25/11/2022
        /// <div> Maintain a list of valid inflation base years per product.
        /// </div>
        /// </remarks>
        [PropIDAttribute(5749)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="List{T}"/> containing <see langword="string"/>
        /// </summary>
        public List<string> InflationBaseYears { get; internal set; }
        #endregion

        #region answer [50]
        [PropIDAttribute(5829)]
        /// <summary>
        /// Gets or sets a variable of type int named SumUnits
        /// </summary>
        public Answer<int> SumUnits { get; internal set; }
        #endregion

        #region answer [51]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5690)]
        /// <summary>
        /// Gets or sets a variable of type decimal named NetResFloorArea
        /// </summary>
        public Answer<decimal> NetResFloorArea { get; internal set; }
        #endregion

        #region answer [52]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5676)]
        /// <summary>
        /// Gets or sets a variable of type decimal named NetComFloorArea
        /// </summary>
        public Answer<decimal> NetComFloorArea { get; internal set; }
        #endregion

        #region answer [53]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5502)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossResFloorArea
        /// </summary>
        public Answer<decimal> GrossResFloorArea { get; internal set; }
        #endregion

        #region answer [54]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5500)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossComFloorArea
        /// </summary>
        public Answer<decimal> GrossComFloorArea { get; internal set; }
        #endregion

        #region answer [55]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5498)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossArea
        /// </summary>
        public Answer<decimal> GrossArea
        {
            get
            {
                return _GrossArea;
            }
            set
            {
                _GrossArea = value;
            }
        }
        #endregion

        #region answer [56]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5503)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossResFloorAreaFT2
        /// </summary>
        public Answer<decimal> GrossResFloorAreaFT2 { get; internal set; }
        #endregion

        #region answer [57]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5501)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossComFloorAreaFT2
        /// </summary>
        public Answer<decimal> GrossComFloorAreaFT2 { get; internal set; }
        #endregion

        #region answer [58]
        /// <remarks>
        /// 09/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5499)]
        /// <summary>
        /// Gets or sets a variable of type decimal named GrossAreaFT2
        /// </summary>
        public Answer<decimal> GrossAreaFT2 { get; internal set; }
        #endregion

        #region answer [59]
        [PropIDAttribute(5219)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalUnitsAdditionalArea
        /// </summary>
        public Answer<decimal> TotalUnitsAdditionalArea { get; internal set; }
        #endregion

        #region answer [60]
        [PropIDAttribute(5220)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalUnitsAdditionalAreaPercent
        /// </summary>
        public Answer<decimal> TotalUnitsAdditionalAreaPercent { get; internal set; }
        #endregion

        #region answer [61]
        /// <remarks>
        /// 11/05/2023
        /// </remarks>
        [PropIDAttribute(5847)]
        /// <summary>
        /// Gets or sets a variable of type int named TotalBedrooms
        /// </summary>
        public Answer<int> TotalBedrooms { get; internal set; }
        #endregion

        #region answer [65]
        /// <remarks>
        /// 11/05/2023
        /// </remarks>
        [PropIDAttribute(5876)]
        /// <summary>
        /// Gets or sets a variable of type int named TotalPersons
        /// </summary>
        public Answer<int> TotalPersons { get; internal set; }
        #endregion

        #region answer [70]
        [PropIDAttribute(5734)]
        /// <summary>
        /// Gets or sets a variable of type int named ResidentialRentHabRooms
        /// </summary>
        public Answer<int> ResidentialRentHabRooms { get; internal set; }
        #endregion

        #region answer [72]
        [PropIDAttribute(5735)]
        /// <summary>
        /// Gets or sets a variable of type int named ResidentialSaleHabRooms
        /// </summary>
        public Answer<int> ResidentialSaleHabRooms { get; internal set; }
        #endregion

        #region answer [73]
        [PropIDAttribute(5713)]
        /// <summary>
        /// Gets or sets a variable of type int named OtherHabRooms
        /// </summary>
        public Answer<int> OtherHabRooms { get; internal set; }
        #endregion

        #region answer [74]
        [PropIDAttribute(5860)]
        /// <summary>
        /// Gets or sets a variable of type int named TotalHabRooms
        /// </summary>
        public Answer<int> TotalHabRooms { get; internal set; }
        #endregion

        #region answer [75]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5871)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalMarketSalesValue
        /// </summary>
        public Answer<decimal> TotalMarketSalesValue { get; internal set; }
        #endregion

        #region answer [76]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5722)]
        /// <summary>
        /// Gets or sets a variable of type decimal named RatioTotalSchemeCostDividedByTotalMarketSalesValue
        /// </summary>
        public Answer<decimal> RatioTotalSchemeCostDividedByTotalMarketSalesValue { get; internal set; }
        #endregion

        #region answer [77]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5733)]
        /// <summary>
        /// Gets or sets a variable of type decimal named ResidentialMarketSalesValue
        /// </summary>
        public Answer<decimal> ResidentialMarketSalesValue { get; internal set; }
        #endregion

        #region answer [78]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5170)]
        /// <summary>
        /// Gets or sets a variable of type decimal named CommercialMarketSalesValue
        /// </summary>
        public Answer<decimal> CommercialMarketSalesValue { get; internal set; }
        #endregion

        #region answer [79]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5882)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalResSoldEquity
        /// </summary>
        public Answer<decimal> TotalResSoldEquity { get; internal set; }
        #endregion

        #region answer [80]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5883)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalResUnsoldEquity
        /// </summary>
        public Answer<decimal> TotalResUnsoldEquity { get; internal set; }
        #endregion

        #region answer [81]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5148)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitComSales
        /// </summary>
        public Answer<decimal> TotalInitComSales { get; internal set; }
        #endregion

        #region answer [82]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5861)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitialSales
        /// </summary>
        public Answer<decimal> TotalInitialSales { get; internal set; }
        #endregion

        #region answer [83]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5862)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalMonth1Sales
        /// </summary>
        public Answer<decimal> TotalMonth1Sales { get; internal set; }
        #endregion

        #region answer [84]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5907)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitialSalesPerUnit
        /// </summary>
        public Answer<decimal> TotalInitialSalesPerUnit { get; internal set; }
        #endregion

        #region answer [85]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5908)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitialSalesPerPerson
        /// </summary>
        public Answer<decimal> TotalInitialSalesPerPerson { get; internal set; }
        #endregion

        #region answer [86]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5864)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitialSalesPcTSC
        /// </summary>
        public Answer<decimal> TotalInitialSalesPcTSC { get; internal set; }
        #endregion

        #region answer [87]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5863)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalInitialSalesPcMSV
        /// </summary>
        public Answer<decimal> TotalInitialSalesPcMSV { get; internal set; }
        #endregion

        #region answer [88]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5842)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalAcqCost
        /// </summary>
        public Answer<decimal> TotalAcqCost { get; internal set; }
        #endregion

        #region answer [89]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5905)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalWksCost
        /// </summary>
        public Answer<decimal> TotalWksCost { get; internal set; }
        #endregion

        #region answer [90]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5146)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalFeesCost
        /// </summary>
        public Answer<decimal> TotalFeesCost { get; internal set; }
        #endregion

        #region answer [91]
        /// <remarks>
        /// 13/12/2022
        /// 
        /// </remarks>
        [PropIDAttribute(5149)]
        /// <summary>
        /// Gets or sets a variable of type decimal named TotalOtherCost
        /// </summary>
        public Answer<decimal> TotalOtherCost { get; internal set; }
        #endregion

        #region answer [92]
        [PropIDAttribute(5495)]
        /// <summary>
        /// Gets or sets a variable of type bool named InflateSetAside
        /// </summary>
        public Answer<bool> InflateSetAside { get; internal set; }
        #endregion

        #region answer [93]
        [PropIDAttribute(5496)]
        /// <summary>
        /// Gets or sets a variable of type bool named RentStartsAtFirstHandover
        /// </summary>
        public Answer<bool> RentStartsAtFirstHandover { get; internal set; }
        #endregion

        #region answer [94]
        [PropIDAttribute(5497)]
        /// <summary>
        /// Gets or sets a variable of type bool named InitialSaleAtFirstHandover
        /// </summary>
        public Answer<bool> InitialSaleAtFirstHandover { get; internal set; }
        #endregion

        #region answer [95]
        [PropIDAttribute(5804)]
        /// <summary>
        /// Gets or sets a variable of type string named NpvMilestone
        /// </summary>
        public Answer<string> NpvMilestone { get; internal set; }
        #endregion

        #region answer [96]
        [PropIDAttribute(5805)]
        /// <summary>
        /// Gets or sets a variable of type decimal named NpvAtCustomMilestone
        /// </summary>
        public Answer<decimal> NpvAtCustomMilestone { get; internal set; }
        #endregion

        #region answer [105]
        /// <summary>
        /// This is virtual, and RegisterProductSummaryDependency finds it by name and reads its
        /// PropIDAttribute through reflection.
        /// </summary>
        [PropIDAttribute(5312)]
        /// <summary>
        /// Gets or sets a variable of type <see cref="cUnitTypes"/> named UnitTypes
        /// </summary>
        public virtual cUnitTypes UnitTypes { get; internal set; }
        #endregion

        #endregion


        #region OVERRIDES

        /// <summary>
        /// Gets or sets a value indicating whether editing has started.
        /// </summary>
        public bool StartedEditing { get; set; }

        #endregion OVERRIDES

        #region METHODS

        /// <summary>
        /// Summarises each item against this object, in the order given. The caller decides the
        /// order.
        /// </summary>
        internal void CalculateSummary(IEnumerable<ISummaryItem> summaryItems)
        {
            /// Calculate summary for MAIN APPRAISAL
            foreach (var summaryItem in summaryItems)
            {
                /// Only summarise summary items for the contextualised appraisal)
                SummaryItems.Summarise(summaryItem, this);
            } // endfor foreach summary item
        } // endfunc CalculateSummary

        /// <summary>
        /// Calculate the total set aside value and store the result in <see cref="TotalSetAsideReceipts"/>.
        /// </summary>
        protected void CalculateTotalSetAside()
        {
            // LTCFEnumerator calls GetLTCF().GetLongTermYears each time it is read, so every
            // calculation gets a freshly built sequence. An empty sequence sums to 0.
            TotalSetAsideReceipts.SetValue(LTCFEnumerator.Sum(year => year.GetSetAsideReceipts()));
        } // endfunc CalculateTotalSetAside

        /// <summary>
        /// Calculate the relevant data related to the maximum annual deficit.
        /// </summary>
        protected void CalculateMaxAnnualDeficitData()
        {
            // decimal.MinValue is a sentinel, so any real deficit, including a negative one,
            // replaces it.
            var maxDeficit = decimal.MinValue;
            var maxDeficitYear = 0;
            DateTime? maxDeficitDate = null;
            foreach (var year in LTCFEnumerator)
            {
                // The comparison is strict, so on a tie the earliest year wins. Deficits of 100,
                // 250 and 250 keep the year of the first 250.
                if (year.GetDeficit() > maxDeficit)
                {
                    maxDeficit = year.GetDeficit();
                    maxDeficitYear = year.GetYear();
                    maxDeficitDate = year.GetCashflowYear();
                }
            }

            // The value is still the sentinel only when the cash flow has no years, or every
            // deficit equals decimal.MinValue.
            if (maxDeficit > decimal.MinValue)
            {
                MaxAnnualDeficitYear.SetValue(maxDeficitYear);
                MaxAnnualDeficitDate.SetValue(maxDeficitDate);
                MaxAnnualDeficit.SetValue(maxDeficit);
            }
            else
            {
                // Without a deficit, the year and date are cleared to null but the amount is set
                // to 0, not null.
                MaxAnnualDeficitYear.SetValue(default(int?));
                MaxAnnualDeficitDate.SetValue(default(DateTime?));
                MaxAnnualDeficit.SetValue(0);
            } // endif  has MAD
        } // endproc CalculateMaxAnnualDeficitData


        /// <summary>
        /// Calculate the results of the cashflow and store them relevant output variables.
        /// </summary>
        protected virtual void CalculateCashflowResults()
        {
            // With no valid units every output keeps its previous value, and no consolidation
            // recalculation is triggered.
            if (!ValidUnits.Any()) return;

            // A failure in any step stops the remaining steps. The exception is logged and not
            // rethrown, so callers see no failure. Outputs calculated after the failing step keep
            // their previous values, and the consolidation is not triggered.
            try
            {
                CalculateNpvOfDevelopment();
                CalculateCumulativeSurplusYear();
                CalculateCapNetRevenueDeficit();
                CalculatePeakLoan();
                CalculateMaxAnnualDeficitData();
                CalculateCumulativeSurplusAndDeficit();

                // This is skipped when there is no Cashflow. It always runs before this object's
                // own CalculateRevenueFirstExceedsCosts below.
                Cashflow?.CalculateRevenueFirstExceedsCosts();
                CalculateRevenueFirstExceedsCosts();
                CalculateIRR();
                CalculateNPVBreakevenYear();
                CalculateTotalInterest();
                CalculateTotalSetAside();
                CalculateMinInterestCoverData();
                CalculateLoanRepaymentDate();
                CalculateLoanRepaidBy();
                CalculateTargetInterestCoverFirstMetYear();
                CalculateCumulativeBreakevenData();
                CalculateLastCumulativeBreakevenDate();
                CalculateYear1NetIncome();
                CalculatePRA();
                CalculateYear1GrossRent();
                CalculateYear1GrossRentResidential();
                CalculateYear1GrossRentCommercial();

                // The consolidation is triggered only after every step above has completed without
                // an exception. It is triggered only when this appraisal is part of a
                // consolidation whose parent element is a cConsolidation.
                if (Appraisal != null && Appraisal.IsPartOfConsolidation)
                {
                    var consolidation = (Appraisal as cBusinessAppraisal).ParentElement as cConsolidation;
                    if (consolidation != null)
                    {
                        consolidation.TriggerLTCFCalculation();
                        consolidation.TriggerCombinedCashflowCalculation();

                    } // endif  has parent consolidation

                } // endif  part of consolidation

            } // endtry
            catch (Exception e)
            {
                // The message is passed as a lambda, so the exception text is built only when the
                // logger evaluates it.
                Converter.WriteToLog(() => { return e.ToString(); });
                DebugOnlyBase.Break(e);
            }
        } // endproc CalculateCashflowResults


        /// <summary>
        /// Calculate cumulative surplus and cumulative deficit scheme totals and store the value to <see cref="CumulativeSurplus"/> and <see cref="CumulativeDeficit"/>, respectively.
        /// </summary>
        protected void CalculateCumulativeSurplusAndDeficit()
        {
            // The zero-based DiscountPeriod value indexes the long-term years. It must lie between
            // 0 and the year count minus 1, otherwise ToList()[...] throws
            // ArgumentOutOfRangeException.
            var scheme = LTCFEnumerator.ToList()[DiscountPeriod.GetValue()];
            var cumulativePostDevBalance = scheme.GetCumulativePostDevBalance();

            // A balance is split into two non-negative halves. A balance of -500 gives a surplus
            // of 0 and a deficit of 500. A balance of 300 gives a surplus of 300 and a deficit of
            // 0.
            CumulativeSurplus.SetValue(Math.Max(0, cumulativePostDevBalance));
            CumulativeDeficit.SetValue(Math.Max(0, -cumulativePostDevBalance));
        } // endfunc CalculateCumulativeSurplusAndDeficit

        internal string CalculateExtraPropertyData()
        {
            var xmlBuilder = new StringBuilder();
            SummaryItems.InitialiseExtraProperties();
            /// Calculate summary for Mainappraisal
            foreach (var item in cSummaryBase.ExtraProperties)
            {
                /// Only summarise summary items for the contextualised appraisal)
                var value = SummaryItems.Summarise(item.Value, this);
                // Null results are left out, so an appraisal with no values yields an empty
                // string.
                if (value != null)
                {
                    // Each value produces one line followed by CRLF. For example, key Foo and
                    // value 12.5 give <Foo Value="12.5" />. AppendFormat uses the current culture,
                    // so the decimal separator follows it.
                    xmlBuilder.AppendFormat("<{0} Value=\"{1}\" />\r\n", item.Key, value);
                }
            }
            SummaryItems.ExtraPropertyData = xmlBuilder.ToString();

            // Summaries titled "Appraisal" are skipped. Every other product summary gets its own
            // data from the units whose DrabetroProductType equals its title.
            foreach (var productSummary in ProductsSummaryItems.Where(summary => (string)summary.Title != "Appraisal"))
            {
                CalculateExtraPropertyData(productSummary, ValidUnits.Where(unit => unit.DrabetroProductType.GetValue() == (string)productSummary.Title));
            }

            // Only the appraisal-level text is returned. The product-level text stays on each
            // product summary item.
            return SummaryItems.ExtraPropertyData;
        }

        /// <summary>
        /// Builds the extra-property lines for one product summary from the given units. It
        /// overwrites summaryItem.ExtraPropertyData and returns it.
        /// </summary>
        internal string CalculateExtraPropertyData(cUnitSummaryData summaryItem, IEnumerable<cUnitType> units)
        {
            var xmlBuilder = new StringBuilder();
            foreach (var item in cSummaryBase.ExtraUnitProperties)
            {
                var value = summaryItem.Summarise(item.Value, units);
                // Besides null, values equivalent to "Error" are left out of the product-level
                // data.
                if (value != null && !value.IsEquivalentTo("Error"))
                {
                    xmlBuilder.AppendFormat("<{0} Value=\"{1}\" />\r\n", item.Key, value);
                }
            }
            // With no accepted values this stores an empty string.
            summaryItem.ExtraPropertyData = xmlBuilder.ToString();
            return summaryItem.ExtraPropertyData;
        }

        #region SUMMARIES

        protected void CalculateAppraisalSummary()
        {
            // The appraisal list is built once per instance. Nothing in this class resets it,
            // unlike the products list, so items added to AllSummaryItems afterwards are not
            // picked up here.
            if (appraisalSummaryItems == null)
                appraisalSummaryItems = AllSummaryItems.Values.Where(item => item.siSectionName == "Appraisal summary").OrderBy(item => item.siOrder).ToList();
            CalculateSummary(appraisalSummaryItems);
        }

        /// <summary>
        /// Clearing the cache makes the next CalculateProductsSummary run the PRA and country
        /// filter again with current values.
        /// </summary>
        protected void InvalidateProductSummaryList()
        {
            productsSummaryItems = null;
        }

        /// <summary>
        /// Yields the "Products summary" items in siOrder order. When PRA is in use, it leaves out
        /// the "PRA Peak Deficit Year" item unless the site country is England.
        /// </summary>
        IEnumerable<ISummaryItem> GetValidProductsSummaryItems()
        {
            // OrderBy is stable, so items with equal siOrder keep the order of
            // AllSummaryItems.Values.
            var valid = AllSummaryItems.Values.Where(item => item.siSectionName == "Products summary").OrderBy(item => item.siOrder);

            // This is an iterator, so Configuration and SiteAddressCountry are read only when the
            // sequence is enumerated. Configuration must be set by then, or the first enumeration
            // throws.
            if (!Configuration.UsePRA)
            {
                foreach(var item in valid)
                {
                    yield return item;
                }
            }
            else
            {
                // A null or missing country never equals "England", so the PRA item stays hidden
                // when no country is set.
                string country = SiteAddressCountry.GetValue();
                bool visible = string.Equals(country, "England", StringComparison.InvariantCultureIgnoreCase);

                foreach (var item in valid)
                {
                    // The display name is compared case-insensitively, and only this one item
                    // depends on the country.
                    if(string.Equals(item.siDisplay, "PRA Peak Deficit Year", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if(visible)
                        {
                            yield return item;
                        } // endif PRA is visible
                    } // endif summary item is PRA
                    else
                    {
                        yield return item;
                    }
                }
            } // endif using PRA
        } // endfunc GetValidProductsSummaryItems

        protected void CalculateProductsSummary()
        {
            // The filtered list is built once and cached. A later change to SiteAddressCountry or
            // Configuration.UsePRA has no effect until InvalidateProductSummaryList clears the
            // cache.
            if (productsSummaryItems == null)
                productsSummaryItems = GetValidProductsSummaryItems().ToList();
            CalculateSummary(productsSummaryItems, ProductsSummaryItems);
        }

        protected void CalculateSectionESummary()
        {
            if (sectionESummaryItems == null)
                sectionESummaryItems = AllSummaryItems.Values.Where(item => item.siSectionName == "E: Total Scheme Cost").OrderBy(item => item.siOrder).ToList();
            CalculateSummary(sectionESummaryItems, SectionE);
        }

        /// <summary>
        /// Registers the summary items, then calculates the appraisal, products and section E
        /// summaries, then recalculates the subsidy source totals, in that order.
        /// </summary>
        protected void InternalCalculateProductSummaryList()
        {
            try
            {
                // Summary items are registered before any section is calculated, because each
                // section list is built from AllSummaryItems.
                RegisterSummaryItems();
                CalculateAppraisalSummary();
                CalculateProductsSummary();
                CalculateSectionESummary();
                RecalculateSubsidySourceTotals();
            }
            finally
            {
                // The flag is set even when a step above throws. The exception still propagates to
                // the caller, but the summaries count as loaded however far the steps got.
                SummaryItemsLoaded = true;
            }
        }

        #endregion //SUMMARIES

        /// <summary>
        /// Does nothing when no signal has been assigned.
        /// </summary>
        public void SetProductSummarySignal()
        {
            if (ProductSummarySignal != null)
                ProductSummarySignal.Set();
        }

        #endregion METHODS
    } // endclass cAppraisalSharedProperies
} // endnamespace ProValLS.BusinessRules
