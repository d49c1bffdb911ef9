/*
 * Declares the result answers of an appraisal on an abstract partial class that derives from
 * cProValBase. Each property carries a PropID attribute with a numeric ID, and each shown number
 * appears only once. Each property is either an Answer or AnswerLight wrapper around a decimal,
 * int, byte, bool, string or DateTime value, or a ToYears. Every property can be read publicly but
 * has an internal setter, so only code in the same assembly, or in a friend assembly it names, can
 * store a result. Nothing here computes a value, so whatever assigns these properties decides the
 * order in which they are filled.
 */
using System;
using DRABETRO.BL.Core;
using Newtonsoft.Json.Linq;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase
    {
        #region Answer
        /// <summary>
        /// The wrapped type is bool, which has no empty state, unlike the decimal? answers further
        /// down.
        /// </summary>
        [PropID(6261)]
        public Answer<bool> SychronizeDevInterestRates { get; internal set; }

        /// <summary>
        /// Answer and AnswerLight are mixed freely among these values of the same kind. Switching
        /// one property from one wrapper to the other changes its type, so every assignment and
        /// read of it must change as well.
        /// </summary>
        [PropID(5112)]
        public AnswerLight<decimal> NetPresentValueOfNetRentMinusLoan { get; internal set; }

        [PropID(5114)]
        public Answer<decimal> NpvOfDevelopment { get; internal set; }

        [PropID(5113)]
        public Answer<decimal> NetPresentValueOfNetRentPlusCapValMinusLoan { get; internal set; }

        [PropID(5872)]
        public AnswerLight<decimal> TotalNetPresentValue { get; internal set; }

        [PropID(5164)]
        public AnswerLight<decimal> ResidualLandValueFromRentAndGrant { get; internal set; }

        /// <summary>
        /// The total is a plain decimal. The per-unit, per-person and percent variants that follow
        /// are decimal?, so they can be left without a value while the total cannot.
        /// </summary>
        [PropID(5812)]
        public Answer<decimal> SubsidyTotal { get; internal set; }

        [PropID(5811)]
        public AnswerLight<decimal?> SubsidyPerResidentialUnit { get; internal set; }

        [PropID(5810)]
        public AnswerLight<decimal?> SubsidyPerResidentialPerson { get; internal set; }

        [PropID(5809)]
        public AnswerLight<decimal?> SubsidyPercentOfResidentialTotalSchemeCost { get; internal set; }

        [PropID(5736)]
        public AnswerLight<decimal> ResidentialTotalSchemeCost { get; internal set; }

        [PropID(5725)]
        public AnswerLight<decimal> ReceiptsFromInitialSalesPerPerson { get; internal set; }

        [PropID(5724)]
        public AnswerLight<decimal> ReceiptsFromInitialSalesPercentOfTSC { get; internal set; }

        /// <summary>
        /// All three loan adjustment ratios are nullable, and no loan adjustment total of their own
        /// appears in this list.
        /// </summary>
        [PropID(5566)]
        public AnswerLight<decimal?> LoanAdjustmentPerUnit { get; internal set; }

        [PropID(5565)]
        public AnswerLight<decimal?> LoanAdjustmentPerPerson { get; internal set; }

        [PropID(5564)]
        public AnswerLight<decimal?> LoanAdjustmentPercentOfTSC { get; internal set; }

        /// <summary>
        /// Unlike the subsidy ratios above, these three RSL capital contribution ratios are
        /// non-nullable decimals, so readers get a number and have no HasValue to check.
        /// </summary>
        [PropID(5744)]
        public AnswerLight<decimal> RSLCapitalContributionPerUnit { get; internal set; }

        [PropID(5743)]
        public AnswerLight<decimal> RSLCapitalContributionPerPerson { get; internal set; }

        [PropID(5742)]
        public AnswerLight<decimal> RSLCapitalContributionPercentOfTSC { get; internal set; }

        /// <summary>
        /// NetLoan is an Answer, while its per-unit, per-person and percent variants are
        /// AnswerLight, all over plain decimal.
        /// </summary>
        [PropID(5677)]
        public Answer<decimal> NetLoan { get; internal set; }

        [PropID(5683)]
        public AnswerLight<decimal> NetLoanPerUnit { get; internal set; }

        [PropID(5682)]
        public AnswerLight<decimal> NetLoanPerPerson { get; internal set; }

        [PropID(5681)]
        public AnswerLight<decimal> NetLoanPercentOfTSC { get; internal set; }

        /// <summary>
        /// The TotalRSLFunding group has the same shape: one total and three ratios, all
        /// non-nullable decimals.
        /// </summary>
        [PropID(5884)]
        public AnswerLight<decimal> TotalRSLFunding { get; internal set; }

        [PropID(5887)]
        public AnswerLight<decimal> TotalRSLFundingPerUnit { get; internal set; }

        [PropID(5886)]
        public AnswerLight<decimal> TotalRSLFundingPerPerson { get; internal set; }

        [PropID(5885)]
        public AnswerLight<decimal> TotalRSLFundingPercentOfTSC { get; internal set; }

        /// <summary>
        /// Subsidy expressed by percent has its own total and three ratios, kept apart from
        /// SubsidyTotal and its nullable ratios above.
        /// </summary>
        [PropID(5808)]
        public AnswerLight<decimal> SubsidyByPercent { get; internal set; }

        [PropID(5277)]
        public AnswerLight<decimal> SubsidyByPercentPerUnit { get; internal set; }

        [PropID(5276)]
        public AnswerLight<decimal> SubsidyByPercentPerPerson { get; internal set; }

        [PropID(5275)]
        public AnswerLight<decimal> SubsidyByPercentAsPercentOfTSC { get; internal set; }

        [PropID(5141)]
        public AnswerLight<decimal> TotalSpendInTSCAvailable { get; internal set; }

        [PropID(5142)]
        public AnswerLight<decimal> TotalSpendInTSCAvailablePerUnit { get; internal set; }

        /// <summary>
        /// These come in pairs: one percent against TSC and one against MSV, both plain decimals.
        /// </summary>
        [PropID(5461)]
        public Answer<decimal> DevelopmentSubsidyPercentOfTSC { get; internal set; }

        [PropID(5460)]
        public Answer<decimal> DevelopmentSubsidyPercentOfMSV { get; internal set; }

        [PropID(5264)]
        public Answer<decimal> RSLCapitalContributionAtYear1PercentOfTSC { get; internal set; }

        [PropID(5263)]
        public Answer<decimal> RSLCapitalContributionAtYear1PercentOfMSV { get; internal set; }

        /// <summary>
        /// NetLoanBeforeSales is a plain decimal, while its two percent variants are decimal?, so
        /// the ratios can stay empty while the base value cannot.
        /// </summary>
        [PropID(5678)]
        public Answer<decimal> NetLoanBeforeSales { get; internal set; }

        /// <summary>
        /// DeferredSales has its own PropID and sits between the net-loan-before-sales value and
        /// its percentages.
        /// </summary>
        [PropID(6274)]
        public AnswerLight<decimal> DeferredSales { get; internal set; }

        [PropID(5680)]
        public Answer<decimal?> NetLoanBeforeSalesPercentOfTsc { get; internal set; }

        [PropID(5679)]
        public Answer<decimal?> NetLoanBeforeSalesPercentOfMsv { get; internal set; }

        /// <summary>
        /// Each of these nullable answers can be absent on its own. Code that reads one percentage
        /// must not assume its partner value is present.
        /// </summary>
        [PropID(5696)]
        public Answer<decimal?> NPVOfNetRentOnly { get; internal set; }

        [PropID(5675)]
        public Answer<decimal?> MsvAsPercentOfNetLoan { get; internal set; }

        [PropID(5695)]
        public Answer<decimal?> NPVOfNetRentAsPercentOfNetLoan { get; internal set; }

        [PropID(6244)]
        public Answer<decimal?> UserSpecifiedValueAppraisal { get; internal set; }

        [PropID(6245)]
        public Answer<decimal?> UserSpecValueAsPercentOfNetLoan { get; internal set; }

        /// <summary>
        /// The loan on rent is a plain decimal, while the loans on the NPV appraisal and on the
        /// user-specified value are nullable.
        /// </summary>
        [PropID(5380)]
        public Answer<decimal> AffordableLoanOnRent { get; internal set; }

        [PropID(5379)]
        public Answer<decimal?> AffordableLoanOnNPVAppraisal { get; internal set; }

        [PropID(5381)]
        public Answer<decimal?> AffordableLoanOnUserSpecValue { get; internal set; }

        /// <summary>
        /// Latitude and Longitude are nullable decimals, so a scheme can have no position stored.
        /// </summary>
        [PropID(5540)]
        public Answer<decimal?> Latitude { get; internal set; }

        [PropID(5583)]
        public Answer<decimal?> Longitude { get; internal set; }

        /// <summary>
        /// Nullable&lt;DateTime&gt; is the same type as DateTime?. The two spellings are mixed
        /// throughout and mean nothing different.
        /// </summary>
        [PropID(5570)]
        public AnswerLight<Nullable<DateTime>> LoanRepaymentDate { get; internal set; }

        /// <summary>
        /// A byte holds only 0 to 255, so this year can never be a four-digit calendar year, while
        /// other year answers such as PeakCumulativeDebtYear are int?.
        /// </summary>
        [PropID(5572)]
        public Answer<byte?> LoanRepaymentYear { get; internal set; }

        [PropID(5718)]
        public AnswerLight<Nullable<DateTime>> PeakLoanDate { get; internal set; }

        [PropID(5458)]
        public AnswerLight<Nullable<DateTime>> DateRevenueFirstExceedsCosts { get; internal set; }

        /// <summary>
        /// The peak cumulative debt is stored three ways: as a plain decimal amount, an int? year
        /// and a DateTime? date, under separate IDs.
        /// </summary>
        [PropID(5715)]
        public Answer<decimal> PeakCumulativeDebt { get; internal set; }

        [PropID(5716)]
        public Answer<int?> PeakCumulativeDebtYear { get; internal set; }

        [PropID(5714)]
        public AnswerLight<Nullable<DateTime>> PeakCumulativeDebtDate { get; internal set; }

        /// <summary>
        /// The first breakeven date and its year are paired, as are the last breakeven date at 191
        /// and its year at 218. The members of each pair are not adjacent in the list.
        /// </summary>
        [PropID(5105)]
        public Answer<DateTime?> FirstCumulativeBreakevenDate { get; internal set; }

        [PropID(6355)]
        public Answer<int?> FirstCumulativeBreakevenYear { get; internal set; }

        [PropID(5538)]
        public Answer<DateTime?> LastCumulativeBreakevenDate { get; internal set; }

        /// <summary>
        /// This run of 634x IDs mixes a bool flag with plain decimals. NetMargin is the only
        /// nullable one among them.
        /// </summary>
        [PropID(6346)]
        public Answer<decimal> TargetSurplus { get; internal set; }

        [PropID(6347)]
        public Answer<decimal> NPVAtTargetIRR { get; internal set; }

        [PropID(6345)]
        public Answer<bool> IsScotland { get; internal set; }

        [PropID(6344)]
        public Answer<decimal> ResidualLoan { get; internal set; }

        [PropID(6343)]
        public Answer<decimal> InvestmentShortfall { get; internal set; }

        [PropID(6342)]
        public Answer<decimal> InvestmentSurplus { get; internal set; }

        [PropID(6340)]
        public Answer<decimal> RecoverableGrant { get; internal set; }

        [PropID(6341)]
        public Answer<decimal?> NetMargin { get; internal set; }

        [PropID(6356)]
        public Answer<int?> LastCumulativeBreakevenYear { get; internal set; }

        /// <summary>
        /// The maximum annual deficit has a nullable date, a plain decimal amount and two nullable
        /// per-rented ratios, and its year sits separately further down as MaxAnnualDeficitYear.
        /// </summary>
        [PropID(5668)]
        public AnswerLight<Nullable<DateTime>> MaxAnnualDeficitDate { get; internal set; }

        [PropID(5667)]
        public Answer<decimal> MaxAnnualDeficit { get; internal set; }

        [PropID(5670)]
        public AnswerLight<decimal?> MaxAnnualDeficitPerRentedUnit { get; internal set; }

        [PropID(5669)]
        public AnswerLight<decimal?> MaxAnnualDeficitPerPersonInRentedUnits { get; internal set; }

        [PropID(5691)]
        public Answer<decimal> NPV { get; internal set; }

        /// <summary>
        /// Unlike the auto-properties around it, this property reads and writes through the named
        /// field _NPVatFirstHandover.
        /// </summary>
        [PropID(6264)]
        public Answer<decimal> NPVatFirstHandover
        {
            get { return _NPVatFirstHandover; }
            internal set
            {
                // The setter stores the value straight into the field with no check or conversion,
                // so a read returns exactly the last value set.
                _NPVatFirstHandover = value;
            }
        }


        /// <summary>
        /// The property names here are used as spelled. The land acquisition variant is nullable,
        /// while the scheme completion one is not.
        /// </summary>
        [PropID(6265)]
        public Answer<decimal> TotalNetPresentValueAtSchemeCompletition { get; internal set; }

        [PropID(6266)]
        public Answer<decimal?> TotalNetPresentValueAtLandAcquisitionDate { get; internal set; }


        /// <summary>
        /// The three NPV ratios are nullable AnswerLight decimals, apart from NPV itself, which is
        /// a plain Answer.
        /// </summary>
        [PropID(5692)]
        public AnswerLight<decimal?> NPVPercentTSC { get; internal set; }

        [PropID(5693)]
        public AnswerLight<decimal?> NPVPerUnit { get; internal set; }

        [PropID(5694)]
        public AnswerLight<decimal?> NPVPerPerson { get; internal set; }

        /// <summary>
        /// These counts are non-nullable int, so zero is the only way they can show no units or
        /// persons.
        /// </summary>
        [PropID(5706)]
        public AnswerLight<int> NumberOfRentedUnits { get; internal set; }

        [PropID(5705)]
        public AnswerLight<int> NumberOfPersonsInRentedUnits { get; internal set; }

        [PropID(5878)]
        public AnswerLight<decimal> TotalRentedNPV { get; internal set; }

        /// <summary>
        /// The rented NPV ratios are nullable, while the rented total above them is a plain
        /// decimal.
        /// </summary>
        [PropID(5700)]
        public AnswerLight<decimal?> NPVPerRentedUnit { get; internal set; }

        [PropID(5699)]
        public AnswerLight<decimal?> NPVPerPersonInRentedUnits { get; internal set; }

        [PropID(6315)]
        public AnswerLight<DateTime?> CashflowStartDate { get; internal set; }

        /// <summary>
        /// There are eight milestone dates, all nullable, so any single milestone can be missing
        /// while the others are set.
        /// </summary>
        [PropID(5097)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_ExchangeOfContracts { get; internal set; }

        [PropID(5102)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_LegalCompletion { get; internal set; }

        [PropID(5098)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_StartOnSite { get; internal set; }

        [PropID(5099)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_FirstHandover { get; internal set; }

        [PropID(5100)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_FirstSale { get; internal set; }

        [PropID(5103)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_PracticalCompletion { get; internal set; }

        [PropID(5104)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_Retention { get; internal set; }

        [PropID(5101)]
        public AnswerLight<Nullable<DateTime>> MilestoneDate_LastSale { get; internal set; }


        /// <summary>
        /// IRR and the breakeven year are nullable, so either can be left unset.
        /// </summary>
        [PropID(5531)]
        public Answer<decimal?> IRR { get; internal set; }

        [PropID(5532)]
        public Answer<int?> NPVBreakevenYear { get; internal set; }

        /// <summary>
        /// Like NPVatFirstHandover, this property goes through a named field,
        /// _NetPresentValueAppraisal, and its setter stores the value unchanged.
        /// </summary>
        [PropID(5684)]
        public Answer<decimal> NetPresentValueAppraisal
        {
            get { return _NetPresentValueAppraisal; }
            internal set
            {
                _NetPresentValueAppraisal = value;
            }
        }

        [PropID(5685)]
        public AnswerLight<decimal> NetPresentValueAppraisalPerUnit { get; internal set; }

        /// <summary>
        /// The custom milestone value is an Answer, while its per-unit and per-person neighbours
        /// are AnswerLight.
        /// </summary>
        [PropID(5686)]
        public Answer<decimal> NetPresentValueAtCustomMilestone { get;  internal set; }

        [PropID(5687)]
        public AnswerLight<decimal> NetPresentValueAppraisalPerPerson { get; internal set; }

        /// <summary>
        /// TotalResidentialSchemeCost is a nullable decimal with its own ID, separate from
        /// ResidentialTotalSchemeCost at 41, which is a plain decimal. The two must not be swapped.
        /// </summary>
        [PropID(5880)]
        public AnswerLight<decimal?> TotalResidentialSchemeCost { get; internal set; }

        /// <summary>
        /// Residential units are int? while commercial units are plain int, so only the residential
        /// count can be absent.
        /// </summary>
        [PropID(5881)]
        public AnswerLight<int?> TotalResidentialUnits { get; internal set; }

        [PropID(5848)]
        public AnswerLight<int> TotalCommercialUnits { get; internal set; }

        [PropID(5879)]
        public AnswerLight<decimal> TotalResidentialMSV { get; internal set; }

        [PropID(5571)]
        public Answer<string> LoanRepaymentMethodName { get; internal set; }

        /// <summary>
        /// PeakLoanYear is a plain int, unlike the nullable year answers elsewhere, so it always
        /// holds a number.
        /// </summary>
        [PropID(5719)]
        public Answer<int> PeakLoanYear { get; internal set; }

        [PropID(5717)]
        public Answer<decimal> PeakLoan { get; internal set; }

        /// <summary>
        /// RevenueFirstExceedsCosts has a different ID from DateRevenueFirstExceedsCosts at 173,
        /// even though both wrap the same nullable date type.
        /// </summary>
        [PropID(5740)]
        public AnswerLight<Nullable<DateTime>> RevenueFirstExceedsCosts { get; internal set; }

        [PropID(5741)]
        public Answer<int?> RevenueFirstExceedsCostsYear{ get; internal set; }

        [PropID(5569)]
        public Answer<Nullable<DateTime>> LoanRepaidBy { get; internal set; }

        /// <summary>
        /// DiscountPeriod is an int, while DiscountPeriods and DiscountRates at 474 hold strings.
        /// </summary>
        [PropID(5463)]
        public Answer<int> DiscountPeriod { get; internal set; }

        [PropID(5464)]
        public Answer<string> DiscountPeriods { get; internal set; }

        [PropID(5671)]
        public Answer<int?> MaxAnnualDeficitYear { get; internal set; }

        /// <summary>
        /// The deficit total is an Answer and its two ratios are AnswerLight, all plain decimals.
        /// </summary>
        [PropID(5446)]
        public Answer<decimal> CapNetRevenueDeficit { get; internal set; }

        [PropID(5447)]
        public AnswerLight<decimal> CapNetRevenueDeficitPerUnit { get; internal set; }

        [PropID(5448)]
        public AnswerLight<decimal> CapNetRevenueDeficitPerPerson { get; internal set; }

        /// <summary>
        /// The cumulative surplus year, amounts and ratios are all nullable, so any of them can be
        /// unset on its own.
        /// </summary>
        [PropID(5455)]
        public Answer<int?> CumulativeSurplusYear { get; internal set; }

        [PropID(5453)]
        public Answer<decimal?> CumulativeSurplus { get; internal set; }

        [PropID(5454)]
        public Answer<decimal?> CumulativeDeficit { get; internal set; }

        [PropID(5707)]
        public AnswerLight<decimal?> CumulativeSurplusPerUnit { get; internal set; }

        [PropID(5708)]
        public AnswerLight<decimal?> CumulativeSurplusPerPerson { get; internal set; }

        [PropID(5709)]
        public Answer<decimal?> TotalSetAsideReceipts { get; internal set; }
        /// <summary>
        /// There are twelve margin properties here, all typed ToYears rather than wrapped in Answer
        /// or AnswerLight, even though they sit inside the Answer region.
        /// </summary>
        [PropID(5739)]
        public ToYears ResRentInflationMargin { get; internal set; }

        [PropID(5450)]
        public ToYears ComRentInflationMargin { get; internal set; }

        [PropID(5504)]
        public ToYears GroundRentInflationMargin { get; internal set; }

        [PropID(5505)]
        public ToYears OtherIncomeInflationMargin { get; internal set; }

        [PropID(5783)]
        public ToYears ServicesInflationMargin { get; internal set; }

        [PropID(5738)]
        public ToYears ResMsvMargin { get; internal set; }

        [PropID(5449)]
        public ToYears ComMsvMargin { get; internal set; }

        [PropID(5666)]
        public ToYears ManagementMargin { get; internal set; }

        [PropID(5664)]
        public ToYears MaintenanceMargin { get; internal set; }

        [PropID(5728)]
        public ToYears ReinstatementMargin { get; internal set; }

        [PropID(5712)]
        public ToYears OtherAllowanceMargin { get; internal set; }

        [PropID(5665)]
        public ToYears MajorRepairsMargin { get; internal set; }

        /// <summary>
        /// The scheme handover date can be empty, unlike FirstHandoverDate and LastHandoverDate
        /// further down, which wrap non-nullable DateTime.
        /// </summary>
        [PropID(5748)]
        public Answer<Nullable<DateTime>> SchemeHandoverDate { get; internal set; }

        /// <summary>
        /// The start and end months are plain ints, while the cashflow variant of the start month
        /// is held as a string.
        /// </summary>
        [PropID(6321)]
        public AnswerLight<int> FinancialYearStartMonth { get; internal set; }

        [PropID(6323)]
        public Answer<string> FinancialYearStartMonthCashflow { get; internal set; }

        [PropID(6322)]
        public AnswerLight<int> FinancialYearEndMonth { get; internal set; }

        /// <summary>
        /// FirstHandoverDate always holds a date, while DCFirstHandoverDate and
        /// MilestoneDate_FirstHandover are nullable, so these three are not interchangeable.
        /// </summary>
        [PropID(5473)]
        public Answer<DateTime> FirstHandoverDate { get; internal set; }

        [PropID(5262)]
        public AnswerLight<DateTime> PracticalCompletionDate { get; internal set; }

        [PropID(5203)]
        public AnswerLight<DateTime?> DCFirstHandoverDate { get; internal set; }

        [PropID(5256)]
        public AnswerLight<DateTime?> DCPracticalCompletionDate { get; internal set; }

        [PropID(5106)]
        public Answer<DateTime> LastHandoverDate { get; internal set; }

        [PropID(5474)]
        public AnswerLight<int> FirstHandoverMonth { get; internal set; }

        /// <summary>
        /// LongTermInterest is a plain decimal, while the capital value, growth rate and discounted
        /// value after it are nullable.
        /// </summary>
        [PropID(5584)]
        public Answer<decimal> LongTermInterest { get; internal set; }

        [PropID(5445)]
        public Answer<decimal?> CapitalValueOfScheme { get; internal set; }

        [PropID(5443)]
        public Answer<decimal?> CapitalGrowthRate { get; internal set; }

        [PropID(5462)]
        public Answer<decimal?> DiscountedCapitalValue { get; internal set; }

        [PropID(5466)]
        public Answer<string> DiscountRates { get; internal set; }

        /// <summary>
        /// Both totals wrap Nullable&lt;decimal&gt;, so they can be left without a value.
        /// </summary>
        [PropID(5467)]
        public Answer<Nullable<decimal>> TotalServiceCharges { get; internal set; }

        [PropID(5468)]
        public Answer<Nullable<decimal>> TotalGroundRentPA { get; internal set; }

        /// <summary>
        /// These ten RLV_ answers use IDs 5154 to 5163. Only RLV_TotalResidualLandValue is
        /// nullable; its per-acre figure at 508 is a plain decimal.
        /// </summary>
        [PropID(5159)]
        public Answer<decimal> RLV_TotalResidualLoan { get; internal set; }

        [PropID(5162)]
        public Answer<decimal> RLV_TotalTotalIncome { get; internal set; }

        [PropID(5161)]
        public Answer<decimal> RLV_TotalTotalExpenditure { get; internal set; }

        [PropID(5156)]
        public Answer<decimal> RLV_TotalInternalSubsidy { get; internal set; }

        [PropID(5160)]
        public Answer<decimal> RLV_TotalSalesIncome { get; internal set; }

        [PropID(5155)]
        public Answer<decimal> RLV_TotalGrant { get; internal set; }

        [PropID(5163)]
        public Answer<decimal> RLV_TotalTSC { get; internal set; }

        [PropID(5157)]
        public Answer<decimal?> RLV_TotalResidualLandValue { get; internal set; }
        [PropID(5154)]
        public Answer<decimal> RLV_FeesAndInterests { get; internal set; }
        [PropID(5158)]
        public Answer<decimal> RLV_TotalResidualLandValuePerAcre { get; internal set; }
        #endregion Answer

        #region AnswerLight
        /// <summary>
        /// The six inflation summaries are AnswerLight strings with the consecutive IDs 5197 to
        /// 5202, grouped in their own region.
        /// </summary>
        [PropID(5197)]
        public AnswerLight<string> InflationBaseRateSummary { get; internal set; }

        [PropID(5198)]
        public AnswerLight<string> InflationRentRateSummary { get; internal set; }

        [PropID(5199)]
        public AnswerLight<string> InflationMSVRateSummary { get; internal set; }

        [PropID(5200)]
        public AnswerLight<string> InflationManagementRateSummary { get; internal set; }

        [PropID(5201)]
        public AnswerLight<string> InflationMaintenanceRateSummary { get; internal set; }

        [PropID(5202)]
        public AnswerLight<string> InflationMajorRepairsRateSummary { get; internal set; }

        #endregion AnswerLight
    }
}
