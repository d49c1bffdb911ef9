/*
 * Declares the per-unit answers that cUnitType holds for an appraisal. These cover rents, incomes,
 * allowances and the acquisition, works, fees and other cost lines, plus result figures named for
 * IRR, NPV, loans, subsidy, repairs and equity. Each property carries a PropID attribute with a
 * numeric identifier and wraps its value in an Answer, AnswerLight, ToYears, cRents or cLoan
 * object. Every setter is internal, so code outside the assembly can read these objects but cannot
 * swap them for others. The only logic is ShouldAnchorRents, which decides whether rents are tied
 * to unit handover. It uses a shared configuration flag, then either the rent calculation method
 * or the AnchorRentToUnitHandover answer.
 */
using System;
using System.Linq;
using DRABETRO.BL.Core;
using Interfaces;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using ProValCashflow;
using LandscapeHelper;
using ZenveVel;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        #region Input properties
        /// <summary>
        /// RealIRR, TargetIRR and NPVAtTargetIRR use nullable decimals, so each can hold no value
        /// at all. Code reading them must handle that case rather than treat it as zero.
        /// </summary>
        [PropID(6193)]
        public Answer<decimal?> RealIRR { get; internal set; }

        [PropID(6200)]
        public Answer<decimal?> TargetIRR { get; internal set; }

        [PropID(6199)]
        public Answer<decimal?> NPVAtTargetIRR { get; internal set; }

        #region Allowances
        /// <summary>
        /// Unlike the IRR answers above, this one is typed as a non-nullable decimal, so it cannot
        /// carry a missing value.
        /// </summary>
        [PropID(6239)]
        public Answer<decimal> Year1Allowances { get; internal set; }

        #endregion

        #region Incomes (Other)
        /// <summary>
        /// The ten year-one income and cost lines from here to Year1OtherAllowance all use
        /// AnswerLight&lt;decimal&gt; rather than Answer. Their PropIDs cover 5970 to 5979 but not
        /// in declaration order, so find a line by its attribute, not by its position.
        /// </summary>
        [PropID(5975)]
        public AnswerLight<decimal> Year1Management { get; internal set; }

        [PropID(5976)]
        public AnswerLight<decimal> Year1Maintenance { get; internal set; }

        [PropID(5970)]
        public AnswerLight<decimal> Year1Voids { get; internal set; }

        [PropID(5971)]
        public AnswerLight<decimal> Year1ServiceCharges { get; internal set; }

        [PropID(5972)]
        public AnswerLight<decimal> Year1GroundRent { get; internal set; }

        [PropID(5973)]
        public AnswerLight<decimal> Year1OtherIncome { get; internal set; }

        [PropID(5974)]
        public AnswerLight<decimal> Year1ManagingAgent { get; internal set; }

        [PropID(5977)]
        public AnswerLight<decimal> Year1ServicesCost { get; internal set; }

        [PropID(5978)]
        public AnswerLight<decimal> Year1Reinstatement { get; internal set; }

        [PropID(5979)]
        public AnswerLight<decimal> Year1OtherAllowance { get; internal set; }

        /// <summary>
        /// Read by ShouldAnchorRents only when the shared configuration does not ask for the choice
        /// to be made automatically; otherwise its stored value has no effect on that method's
        /// result.
        /// </summary>
        [PropID(6262)]
        public Answer<bool> AnchorRentToUnitHandover { get; internal set; }

        /// <summary>
        /// Returns whether rents for this unit should be anchored to its handover. When automatic
        /// choice is switched on, the rent calculation method decides. When it is off, the user's
        /// answer decides.
        /// </summary>
        public bool ShouldAnchorRents()
        {
            // The flag is read through the cAppraisalSharedProperies type rather than this
            // instance, so every unit shares one setting, and the result can change between calls
            // if that setting changes.
            if (cAppraisalSharedProperies.Configuration.AutomaticallyChooseRentHandoverInflation)
            {
                // Only the entry at index 0 of ResRentPerWeek is consulted. C# string inequality
                // is ordinal and case-sensitive: a method of exactly "£ per week" gives false,
                // while any other text, including "£ Per Week" or a null value, gives true.
                return this.ResRentPerWeek[0].CalcMethod.GetValue() != "£ per week";
            }

            // With automatic choice off, the stored yes/no answer is returned as it stands, with
            // no reference to the rent method.
            return this.AnchorRentToUnitHandover.GetValue();
        }

        [PropID(6267)]
        public Answer<string> OtherDescription { get; internal set; }

        [PropID(6268)]
        public Answer<string> Year1RentDescription { get; internal set; }

        [PropID(6269)]
        public Answer<string> RentInflateFrom { get; internal set; }

        /// <summary>
        /// "Inflate rent x from year z" - The date that this rent will inflate from
        /// </summary>
        [PropID(6270)]
        public Answer<DateTime> RentInflationBaseDate { get; internal set; }



        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Nullable, so a unit may hold no net floor area; anything dividing by it must check for a
        /// value first.
        /// </summary>
        [PropID(5091)]
        public Answer<decimal?> NetFloorAreaFt2 { get; internal set; }

        [PropID(6056)]
        public Answer<decimal> LocalHousingAllowance { get; internal set; }

        [PropID(5997)]
        public Answer<bool> Commercial { get; internal set; }

        /// <summary>
        /// The year is held as a nullable int, so it can be absent as well as set to a year number.
        /// </summary>
        [PropID(6012)]
        public Answer<int?> GroundRentsSoldAtEndOfYearX { get; internal set; }

        [PropID(6138)]
        public Answer<int> Storeys { get; internal set; }

        [PropID(6130)]
        public Answer<bool> Shared { get; internal set; }

        [PropID(6008)]
        public Answer<bool> ExtendedFamily { get; internal set; }

        [PropID(6005)]
        public Answer<bool> ElderlyCat2Frail { get; internal set; }

        [PropID(6139)]
        public Answer<string> SupportedStayPeriod { get; internal set; }

        [PropID(6028)]
        public Answer<decimal?> Jan99Value { get; internal set; }

        /// <summary>
        /// Held as a double while the money answers around it are decimals. C# has no implicit
        /// conversion between the two types, so mixing them needs an explicit cast.
        /// </summary>
        [PropID(6029)]
        public AnswerLight<double> SetbacksPercent { get; internal set; }

        [PropID(6013)]
        public Answer<int> HabitableRooms { get; internal set; }

        [PropID(6241)]
        public Answer<decimal> Year1NetRent { get; internal set; }

        [PropID(6258)]
        public Answer<decimal> Year1Interest { get; internal set; }

        #region Rent

        /// <summary>
        /// AdditionalArea and AdditionalAreaPercent are separate answers with their own PropIDs;
        /// setting one does not, in this code, change the other.
        /// </summary>
        [PropID(5951)]
        public Answer<decimal> AdditionalArea { get; internal set; }

        [PropID(5952)]
        public Answer<decimal> AdditionalAreaPercent { get; internal set; }

        [PropID(6027)]
        public Answer<bool> IsBedsit { get; internal set; }
        #endregion
        #endregion

        #region Units

        /// <summary>
        /// The Units group mixes Answer and AnswerLight wrappers and nullable and non-nullable
        /// decimals, so check each property's type before reading it as a plain number.
        /// </summary>
        [PropID(5234)]
        public AnswerLight<decimal> ResidentialMarketSalesValue { get; internal set; }

        [PropID(6182)]
        public Answer<decimal> UnitGrantTotal { get; internal set; }

        [PropID(6189)]
        public AnswerLight<decimal> TotalSubsidyPerPerson { get; internal set; }

        [PropID(6190)]
        public AnswerLight<decimal> TotalSubsidyPerM2 { get; internal set; }

        [PropID(6191)]
        public AnswerLight<decimal> TotalSubsidyPerTSC { get; internal set; }

        [PropID(6181)]
        public Answer<bool> UnitGrantSetAside { get; internal set; }

        [PropID(6120)]
        public Answer<decimal> SalesPercentAtOutset { get; internal set; }

        [PropID(5235)]
        public AnswerLight<decimal> ResidentialSoldEquity { get; internal set; }

        [PropID(5236)]
        public AnswerLight<decimal> ResidentialUnsoldEquity { get; internal set; }

        [PropID(6090)]
        public Answer<bool> RentFix { get; internal set; }

        /// <summary>
        /// A single nullable acquisition-cost answer, kept apart from the detailed UnitAcq block
        /// that follows.
        /// </summary>
        [PropID(5242)]
        public AnswerLight<decimal?> UnitAcquisitionCosts { get; internal set; }

        #region AcqCosts
        /// <summary>
        /// The acquisition, fees and other-cost blocks share one layout: an input with its input
        /// type, a VAT figure, base year as text and as a short, an inflate-to text and rate,
        /// total, inflated and VAT amounts, a gross total, a delta and an account code.
        /// </summary>
        [PropID(6159)]
        public Answer<decimal?> UnitAcqInput { get; internal set; }

        [PropID(6160)]
        public Answer<string> UnitAcqInputType { get; internal set; }

        [PropID(6165)]
        public Answer<decimal> UnitAcqVAT { get; internal set; }

        /// <summary>
        /// The base year end is a nullable short, alongside the string UnitAcqCostBaseYear below. A
        /// short holds values up to 32767, which is enough for any calendar year number.
        /// </summary>
        [PropID(6156)]
        public AnswerLight<short?> UnitAcqCostBaseYearEnd { get; internal set; }

        [PropID(6157)]
        public Answer<string> UnitAcqInflateTo { get; internal set; }

        [PropID(6155)]
        public Answer<string> UnitAcqCostBaseYear { get; internal set; }

        [PropID(6158)]
        public Answer<decimal> UnitAcqInflationRate { get; internal set; }

        [PropID(6163)]
        public AnswerLight<decimal?> UnitAcquisitionCost_Total { get; internal set; }

        [PropID(6162)]
        public AnswerLight<decimal?> UnitAcquisitionCost_Inflated { get; internal set; }

        [PropID(6164)]
        public AnswerLight<decimal?> UnitAcquisitionCost_VatAmount { get; internal set; }

        /// <summary>
        /// Of the nullable money figures in this block, only the gross total is an Answer; the
        /// total, inflated and VAT amounts are AnswerLight.
        /// </summary>
        [PropID(6161)]
        public Answer<decimal?> UnitAcquisitionCost_GrossTotal { get; internal set; }

        /// <summary>
        /// The delta is a non-nullable decimal, unlike the nullable totals around it, so it always
        /// holds a number.
        /// </summary>
        [PropID(6324)]
        public AnswerLight<decimal> UnitAcqCostsDelta { get; internal set; }

        [PropID(6154)]
        public AnswerLight<string> UnitAcqAccCode { get; internal set; }

        #endregion
        [PropID(5237)]
        public AnswerLight<decimal?> TotalAcquisitionCostPerPerson { get; internal set; }

        #region WorksCosts
        /// <summary>
        /// The works block follows the acquisition layout but has no input-type answer. Code that
        /// treats the four cost blocks alike must allow for that.
        /// </summary>
        [PropID(6226)]
        public Answer<decimal?> UnitWksInput { get; internal set; }

        [PropID(6228)]
        public Answer<decimal> UnitWksVAT { get; internal set; }

        [PropID(5245)]
        public AnswerLight<short?> UnitWksCostBaseYearEnd { get; internal set; }

        [PropID(6225)]
        public Answer<string> UnitWksCostBaseYear { get; internal set; }

        [PropID(5247)]
        public AnswerLight<decimal?> UnitWorksCost_Total { get; internal set; }

        [PropID(6230)]
        public Answer<string> UnitWorksInflateTo { get; internal set; }

        [PropID(6231)]
        public Answer<decimal> UnitWorksInflationRate { get; internal set; }

        [PropID(5246)]
        public AnswerLight<decimal?> UnitWorksCost_Inflated { get; internal set; }

        [PropID(5248)]
        public AnswerLight<decimal?> UnitWorksCost_VatAmount { get; internal set; }

        [PropID(6229)]
        public Answer<decimal?> UnitWorksCost_GrossTotal { get; internal set; }

        [PropID(6325)]
        public AnswerLight<decimal> UnitWorksCostsDelta { get; internal set; }

        [PropID(6224)]
        public AnswerLight<string> UnitWksAccCode { get; internal set; }

        /// <summary>
        /// Two ratio outputs are kept per unit: works cost per net floor area and per gross floor
        /// area. Both are nullable.
        /// </summary>
        [PropID(5250)]
        public AnswerLight<decimal?> WorksCostPerNetFloorArea { get; internal set; }

        [PropID(5249)]
        public AnswerLight<decimal?> WorksCostPerGrossFloorArea { get; internal set; }
        #endregion

        #region FeesCosts
        /// <summary>
        /// The fees block repeats the acquisition layout member for member, with its own PropIDs.
        /// </summary>
        [PropID(6175)]
        public Answer<decimal?> UnitFeesInput { get; internal set; }

        [PropID(6176)]
        public Answer<string> UnitFeesInputType { get; internal set; }

        [PropID(6177)]
        public Answer<decimal> UnitFeesVAT { get; internal set; }

        [PropID(5243)]
        public AnswerLight<short?> UnitFeesCostBaseYearEnd { get; internal set; }

        [PropID(6172)]
        public Answer<string> UnitFeesCostBaseYear { get; internal set; }

        [PropID(6170)]
        public AnswerLight<decimal?> UnitFeesCost_Total { get; internal set; }

        [PropID(6173)]
        public Answer<string> UnitFeesInflateTo { get; internal set; }

        [PropID(6174)]
        public Answer<decimal> UnitFeesInflationRate { get; internal set; }

        [PropID(6169)]
        public AnswerLight<decimal?> UnitFeesCost_Inflated { get; internal set; }

        [PropID(6171)]
        public AnswerLight<decimal?> UnitFeesCost_VatAmount { get; internal set; }

        [PropID(6168)]
        public Answer<decimal?> UnitFeesCost_GrossTotal { get; internal set; }

        [PropID(6326)]
        public AnswerLight<decimal> UnitFeesDelta { get; internal set; }

        [PropID(6167)]
        public AnswerLight<string> UnitFeesAccCode { get; internal set; }
        #endregion

        #region OtherCosts
        /// <summary>
        /// The other-costs block repeats the same layout. Its names drop the word Cost in some
        /// members, such as UnitOtherCostsBaseYearEnd and UnitOtherInflateTo.
        /// </summary>
        [PropID(6218)]
        public Answer<decimal?> UnitOtherCostsInput { get; internal set; }

        [PropID(6219)]
        public Answer<string> UnitOtherCostsInputType { get; internal set; }

        [PropID(6220)]
        public Answer<decimal> UnitOtherCostsVAT { get; internal set; }

        [PropID(6217)]
        public AnswerLight<short?> UnitOtherCostsBaseYearEnd { get; internal set; }

        [PropID(6216)]
        public Answer<string> UnitOtherCostsBaseYear { get; internal set; }

        [PropID(6214)]
        public AnswerLight<decimal?> UnitOtherCosts_Total { get; internal set; }

        [PropID(6221)]
        public Answer<string> UnitOtherInflateTo { get; internal set; }

        [PropID(6222)]
        public Answer<decimal> UnitOtherInflationRate { get; internal set; }

        [PropID(6213)]
        public AnswerLight<decimal?> UnitOtherCosts_Inflated { get; internal set; }

        [PropID(6215)]
        public AnswerLight<decimal?> UnitOtherCosts_VatAmount { get; internal set; }

        [PropID(6212)]
        public Answer<decimal?> UnitOtherCosts_GrossTotal { get; internal set; }

        [PropID(6327)]
        public AnswerLight<decimal> UnitOtherCostsDelta { get; internal set; }

        [PropID(6211)]
        public AnswerLight<string> UnitOtherAccCode { get; internal set; }
        #endregion

        /// <summary>
        /// Non-nullable, unlike the separate acquisition and works totals, which may be empty.
        /// </summary>
        [PropID(5239)]
        public Answer<decimal> TotalAcqWksCost { get; internal set; }

        [PropID(5240)]
        public AnswerLight<decimal> TotalInterest { get; internal set; }

        [PropID(6150)]
        public AnswerLight<decimal> NetLoan { get; internal set; }

        [PropID(6151)]
        public AnswerLight<decimal> DiscountedOpeningLoan { get; internal set; }

        [PropID(6087)]
        public AnswerLight<decimal> RatioTotalSchemeCostMarketSalesValue { get; internal set; }

        /// <summary>
        /// UserSpecifiedValue and USVOverNetLoan are both nullable decimals, so either can be left
        /// without a value.
        /// </summary>
        [PropID(6237)]
        public Answer<decimal?> UserSpecifiedValue { get; internal set; }

        [PropID(6238)]
        public Answer<decimal?> USVOverNetLoan { get; internal set; }

        #endregion

        #region Units - Summary

        [PropID(5244)]
        public AnswerLight<decimal?> UnitGrantValRcvd { get; internal set; }

        [PropID(5177)]
        public AnswerLight<decimal?> UnitGrantPerPerson { get; internal set; }

        [PropID(5294)]
        public AnswerLight<decimal> UnitGrantInflateAt { get; internal set; }

        [PropID(5295)]
        public AnswerLight<decimal?> UnitGrantPcOfResTSC { get; internal set; }
        #endregion

        #region Output - Scheme

        /// <summary>
        /// Typed as ToYears rather than a single answer, as MajorRepairsInputValue and
        /// RentPcTargetRent are too.
        /// </summary>
        [PropID(6048)]
        public ToYears OtherIncomePerYear { get; internal set; }
        #endregion

        #region Major Repairs
        [PropID(6044)]
        public ToYears MajorRepairsInputValue { get; internal set; }

        [PropID(6045)]
        public Answer<decimal?> MajorRepairsSum { get; internal set; }

        [PropID(5140)]
        public Answer<string> MajorRepairsDescription { get; internal set; }

        /// <summary>
        /// The deferral year is a nullable int, so the answer may name no year at all.
        /// </summary>
        [PropID(6043)]
        public Answer<int?> MajorRepairsDeferStartToYear { get; internal set; }

        /// <summary>
        /// The calculation method is held as free text, and the life-cycle fee, VAT and multiplier
        /// answers below are nullable decimals.
        /// </summary>
        [PropID(6042)]
        public Answer<string> MajorRepairsCalculationMethod { get; internal set; }

        [PropID(6031)]
        public Answer<decimal?> LifeCycleCostingsAddFees { get; internal set; }

        [PropID(6032)]
        public Answer<decimal?> LifeCycleCostingsAddVAT { get; internal set; }

        [PropID(6041)]
        public Answer<decimal?> MajorRepairs_LifeCycleCostMultiplier { get; internal set; }
        #endregion

        #region Financial Summary Calcs
        /// <summary>
        /// The depreciation set is referenced by name as a string.
        /// </summary>
        [PropID(5037)]
        public Answer<string> DepreciationSetName { get; internal set; }

        [PropID(5042)]
        public Answer<decimal> Year1Depreciation { get; internal set; }

        [PropID(5055)]
        public Answer<decimal> TargetSalesMargin { get; internal set; }

        [PropID(5056)]
        public Answer<decimal?> SalesMargin { get; internal set; }

        [PropID(5053)]
        public Answer<decimal> SupportableLoan { get; internal set; }
        #endregion

        #region QS Results
        /// <summary>
        /// The PRA results mix decimals for amounts and rates, ints for year counts and years, and
        /// one bool flag for whether interest is included.
        /// </summary>
        [PropID(5043)]
        public Answer<decimal> Year1PRA { get; internal set; }

        [PropID(5045)]
        public Answer<bool> PRAIncludesInterest { get; internal set; }

        [PropID(5046)]
        public Answer<decimal> PRAInterestRateOnBalance { get; internal set; }

        [PropID(5047)]
        public Answer<int> PRAPeakDeficitYear { get; internal set; }

        [PropID(5048)]
        public Answer<int> PRAYearsInDeficit { get; internal set; }

        [PropID(5049)]
        public Answer<int> PRAYearsInSurplus { get; internal set; }

        [PropID(5050)]
        public Answer<int> PRASummaryYear { get; internal set; }

        [PropID(5051)]
        public Answer<int> PRADeficitAnalysisPeriod { get; internal set; }

        [PropID(5052)]
        public Answer<decimal> CumulativePRASummaryYear { get; internal set; }

        [PropID(5044)]
        public Answer<decimal> Amortization { get; internal set; }
        #endregion

        #region Unsold Equity

        //Staircasing
        [PropID(6135)]
        public Answer<int?> StaircasingSellAtEndOfYear { get; internal set; }

        /// <summary>
        /// The staircasing start year, end year and sell year are all nullable ints. The maximum
        /// equity percent is a nullable decimal, while the yearly percent is a non-nullable
        /// AnswerLight.
        /// </summary>
        [PropID(6136)]
        public Answer<int?> StaircasingStartInYear { get; internal set; }

        [PropID(6132)]
        public Answer<int?> StaircasingEndInYear { get; internal set; }

        [PropID(6133)]
        public Answer<decimal?> StaircasingMaximumEquityPercentToBeSold { get; internal set; }

        [PropID(6134)]
        public AnswerLight<decimal> StaircasingPercentPerYear { get; internal set; }

        //Loan terms and rates
        [PropID(5018)]
        public Answer<string> LongTermLoanSourceID { get; internal set; }

        /// <summary>
        /// The loan object is excluded from XmlSerializer output by XmlIgnore and from
        /// Newtonsoft.Json output by JsonIgnore; the string LongTermLoanSourceID above is held
        /// alongside it.
        /// </summary>
        [CrossLinkPointer]
        [PropID(5017)]
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        [SkipDispose]
        public cLoan LongTermLoanSource { get; internal set; }

        #endregion

        #region Cashflow inputs
        /// <summary>
        /// ShouldAnchorRents reads the CalcMethod of the entry at index 0 of this collection.
        /// </summary>
        [PropID(6098)]
        public cRents ResRentPerWeek { get; internal set; }

        [PropID(6093)]
        public ToYears RentPcTargetRent { get; internal set; }

        /// <summary>
        /// There are two year-one gross rent answers: this non-nullable decimal and the nullable
        /// Year1GrossRent5218 below. They are separate objects with separate PropIDs.
        /// </summary>
        [PropID(6242)]
        public Answer<decimal> Year1GrossRent { get; internal set; }

        [PropID(6100)]
        public Answer<decimal?> Year1GrossRent5218 { get; internal set; }

        [PropID(6353)]
        public AnswerLight<decimal> Year1GrossCommercialRent { get; internal set; }

        /// <summary>
        /// Held as AnswerLight&lt;bool&gt;, as IsAvailableForSale is further down.
        /// </summary>
        [PropID(5279)]
        public AnswerLight<bool> IsRented
        { get; internal set; }

        /// <summary>
        /// UnsoldEquityShare is an AnswerLight and UnsoldEquity an Answer; both are non-nullable
        /// decimals.
        /// </summary>
        [PropID(6236)]
        public AnswerLight<decimal> UnsoldEquityShare { get; internal set; }

        [PropID(6232)]
        public Answer<decimal> UnsoldEquity { get; internal set; }

        #region Loan terms/Rates
        /// <summary>
        /// The loan term is typed as a decimal rather than an integer, and the repayment method is
        /// held as a string.
        /// </summary>
        [PropID(6234)]
        public Answer<decimal> LoanRates_Term { get; internal set; }

        [PropID(6233)]
        public Answer<string> LoanRates_RepaymentMethod { get; internal set; }
        #endregion

        [PropID(5286)]
        public AnswerLight<decimal> PreferredYieldOnUnsoldEquity { get; internal set; }

        [PropID(5278)]
        public AnswerLight<bool> IsAvailableForSale { get; internal set; }

        [PropID(5176)]
        public AnswerLight<decimal> ValueForSaleAtYear1 { get; internal set; }

        [PropID(6128)]
        public Answer<decimal> ServiceCostPW { get; internal set; }
        #endregion

        #region Investor outputs

        /// <summary>
        /// Both ranks are nullable ints, so a unit can hold no rank.
        /// </summary>
        [PropID(5180)]
        public AnswerLight<int?> ResidualLandValueFromSalesRank { get; internal set; }

        [PropID(5288)]
        public AnswerLight<int?> ResidualLandValueFromRentRank { get; internal set; }

        [PropID(6338)]
        public Answer<decimal?> Year1GrossRentPlusServiceChargesAndGroundRent { get; internal set; }

        [PropID(6126)]
        public Answer<decimal?> TotalServiceCharges { get; internal set; }

        [PropID(6127)]
        public Answer<decimal?> TotalGroundRentPA { get; internal set; }

        /// <summary>
        /// A yes/no answer stored next to the nullable service-charge and ground-rent totals.
        /// </summary>
        [PropID(6047)]
        public Answer<bool> MakeServiceChargeEqualCost { get; internal set; }

        [PropID(5960)]
        public Answer<decimal> LoanAdjustment { get; internal set; }

        [PropID(5181)]
        public AnswerLight<decimal> RslCapitalContributionYear1 { get; internal set; }

        [PropID(5174)]
        public AnswerLight<decimal> UnitNpvNetRentMinusLoan { get; internal set; }

        [PropID(5175)]
        public AnswerLight<decimal> UnitNpvNetRentPlusCapValMinusLoan { get; internal set; }

        /// <summary>
        /// The NPV discount rate is nullable, and so are the target surplus and both investment
        /// shortfall answers that follow.
        /// </summary>
        [PropID(6210)]
        public Answer<decimal?> UnitNPVDiscountRate { get; internal set; }

        [PropID(6198)]
        public Answer<decimal?> TargetSurplus { get; internal set; }

        /// <summary>
        /// ResidualLoan is non-nullable, unlike the neighbouring target and shortfall answers.
        /// </summary>
        [PropID(6197)]
        public Answer<decimal> ResidualLoan { get; internal set; }

        [PropID(6196)]
        public Answer<decimal?> InvestmentShortfall { get; internal set; }

        [PropID(6203)]
        public Answer<decimal?> InvestmentShortfallAtTargetSalesMargin { get; internal set; }


        #endregion
    }
}
