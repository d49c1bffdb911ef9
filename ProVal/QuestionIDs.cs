// The answer IDs that the rules of 010 name in their [DependsOn]/[Affects] attributes: each equals the
// [PropID] of the answer it names (DataLinkEnum.Questions), so that the dependency fires.
namespace ProVal
{
    /// <summary> Answers of the appraisal (and, after nRepeater.Unit, of its units).</summary>
    internal static class nQuestion
    {
        /// <summary>
        /// Every constant here is a compile-time int, so each use is replaced by its number when
        /// the code is built: renaming one changes nothing a rule matches, while changing a number
        /// moves every rule that names it to another answer.
        /// </summary>
        public const int AffordableLoanOnNPVAppraisal = 5379;
        public const int AffordableLoanOnRent = 5380;
        public const int AffordableLoanOnUserSpecValue = 5381;
        /// <summary>
        /// The three Allocated constants carry the same numbers as
        /// AnswerIDs.AllocatedAcquisitionCost, AllocatedSubsidy and AllocatedWorksCost further
        /// down, so naming the constant of either class reaches one and the same answer.
        /// </summary>
        public const int AllocatedAcquisitionCost = 5958;
        public const int AllocatedFeesCost = 5959;
        public const int AllocatedOtherCost = 5967;
        public const int AllocatedSubsidy = 5957;
        public const int AllocatedWorkCosts = 5968;
        public const int BRMA = 5797;
        public const int BRMAObject = 5798;
        /// <summary>
        /// 5997 also appears as Controls.Commercial and AnswerIDs.Commercial.
        /// </summary>
        public const int Commercial = 5997;
        public const int CommercialCostRentPerWeek = 5188;
        public const int DiscountRate = 6210;
        /// <summary>
        /// EstimatedWorksCosts, LandPurchaseCost, OtherCosts and ProfessionalFees share their
        /// numbers with Cost.BusinessWorkCost_Total, BusinessAcquisitionCost_Total,
        /// BusinessOtherCost_Total and BusinessFeesCost_Total, in that order.
        /// </summary>
        public const int EstimatedWorksCosts = 5332;
        public const int GrantValRcvd = 5244;
        public const int IsRented = 5279;
        public const int LHADateStamp = 5796;
        public const int LHAFourBedRate = 5795;
        public const int LHAOneBedRate = 5792;
        public const int LHARoomRate = 5791;
        public const int LHAThreeBedRate = 5794;
        public const int LHATwoBedRate = 5793;
        public const int LandPurchaseCost = 5330;
        /// <summary>
        /// 6328 is also AnswerIDs.AcqCostsOverride, and WorkCostsOverride below matches
        /// AnswerIDs.WorksCostsOverride; ProfessionalFeesOverride and OtherCostsOverride have no
        /// counterpart there.
        /// </summary>
        public const int LandPurchaseCostOverride = 6328;
        public const int MarketRent = 5028;
        /// <summary>
        /// MarketRent and MarketRentWeek hold the same number, 5028, so they name one answer; since
        /// C# forbids two case labels of equal value in one switch, at most one of the two can
        /// label a case there.
        /// </summary>
        public const int MarketRentWeek = 5028;
        /// <summary>
        /// Also AnswerIDs.MarketValue.
        /// </summary>
        public const int MarketValue = 6049;
        public const int MsvAsPercentOfNetLoan = 5675;
        public const int NPV = 5691;
        public const int NPVAssetValue = 6068;
        public const int NPVOfNetRentAsPercentOfNetLoan = 5695;
        public const int NPVOfNetRentOnly = 5696;
        public const int NPVPerPerson = 5694;
        public const int NPVPerPersonInRentedUnits = 5699;
        public const int NPVPerRentedUnit = 5700;
        public const int NPVPerUnit = 5693;
        public const int NPVPercentTSC = 5692;
        public const int NetLoan = 5677;
        public const int NetPresentValueAppraisal = 5684;
        public const int NetPresentValueAppraisalPerPerson = 5687;
        public const int NetPresentValueAppraisalPerUnit = 5685;
        public const int NetPresentValueAtLandAcquisitionDate = 6060;
        public const int NetPresentValueAtSchemeCompletion = 6061;
        public const int NetPresentValueOfCapReceipts = 6071;
        public const int NetPresentValueOfNetRent = 6063;
        public const int NetPresentValueOfNetRentPlusCapValMinusLoan = 5113;
        public const int NumberOfPersonsInRentedUnits = 5705;
        public const int NumberOfRentedUnits = 5706;
        public const int OtherCosts = 5333;
        public const int OtherCostsIP = 5821;
        public const int OtherCostsOverride = 6331;
        /// <summary>
        /// 6086 is also Controls.NumberPersons and AnswerIDs.Persons.
        /// </summary>
        public const int Persons = 6086;
        public const int ProfessionalFees = 5331;
        public const int ProfessionalFeesOverride = 6330;
        public const int RentAtChosenYield = 5183;
        public const int RentCap = 6089;
        public const int ResidentialCostRentPerWeek = 5115;
        public const int ServiceCost = 6124;
        public const int ServiceCostPW2 = 6128;
        /// <summary>
        /// SumUnits and TotalPersons reappear with the same numbers in Metric, and
        /// TotalMarketSalesValue in Sales.
        /// </summary>
        public const int SumUnits = 5829;
        public const int TargetRent = 6142;
        public const int TargetValueToLoanRatioAppraisal = 5833;
        public const int TotalCommercialUnits = 5848;
        public const int TotalFeesArranger = 5817;
        public const int TotalLandPc = 5813;
        public const int TotalMarketSalesValue = 5871;
        public const int TotalNetPresentValueAtLandAcquisitionDate = 6266;
        public const int TotalNetPresentValueAtSchemeCompletition = 6265;
        public const int TotalPersons = 5876;
        public const int TotalRentedNPV = 5878;
        public const int TotalResidentialMSV = 5879;
        public const int TotalResidentialSchemeCost = 5880;
        public const int TotalResidentialUnits = 5881;
        /// <summary>
        /// 5888 is also Cost.TotalSchemeCost; the number that AnswerIDs calls TotalSchemeCost is
        /// 6149, nQuestion.UnitTotalSchemeCost, so a name alone does not fix which answer is meant.
        /// </summary>
        public const int TotalSchemeCost = 5888;
        public const int TotalSchemeCostPcMSV = 5896;
        public const int TotalWorksCostIP = 5824;
        public const int Type = 6121;
        public const int UnitAffordableLoanOnRent = 5955;
        public const int UnitTotalSchemeCost = 6149;
        /// <summary>
        /// 6223 is both AnswerIDs.Units and AnswerIDs.SafeUnits.
        /// </summary>
        public const int Units = 6223;
        public const int UserSpecValueAsPercentOfNetLoan = 6245;
        public const int UserSpecifiedValueAppraisal = 6244;
        public const int WorkCostsOverride = 6329;
        public const int Year1CostRentExServiceCostPerWeek = 5167;
        public const int Year1CostRentIncServiceCostPerWeek = 5169;
        // no answer of these names exists: numbers of their own
        public const int AmountOfLandReceiptMMF = 990002;
        /// <summary>
        /// The numbers of their own form a six-digit block that starts at 990002 here and runs on
        /// through the classes below; none can equal a four-digit answer number, and in this
        /// document each of them is given to one name only.
        /// </summary>
        public const int ContingenciesPercentageHide = 990003;
        public const int ContingencyPc = 990004;
        public const int ContingencyValue = 990005;
        public const int DisregardLandATF = 990006;
        public const int DisregardLandMMF = 990007;
        public const int FinalPurchaseDate = 990009;
        public const int GrantCategory = 990010;
        public const int InternalLendingOn = 990012;
        public const int LandPurchaseCostHidden = 990014;
        public const int LandPurchaser = 990016;
        public const int LandReceiptUsesATF = 990017;
        public const int MarketRentOffSet = 990018;
        public const int OtherCostsHidden = 990023;
        public const int OtherSubsidyHidden = 990025;
        public const int ProfessionalFeesHidden = 990027;
        public const int PurchaserOverride = 990029;
        public const int RentalOffSetPeriod = 990030;
        public const int SubsidyCategory = 990033;
        public const int TotalGrant = 990035;
        public const int TotalUnits = 990037;
        public const int WorkCostsHidden = 990041;
    }

    /// <summary> Collections of the appraisal.</summary>
    internal static class nRepeater
    {
        /// <summary>
        /// 5312 carries five names in this document: this one, EventNames.UnitsPerType and
        /// ValidUnits, Units.UnitTypes and t_PropertyTypes.TYPE_OF_UNIT; all of them name the same
        /// answer.
        /// </summary>
        public const int Unit = 5312;
        // no answer of these names exists: numbers of their own
        public const int OnScreenItem = 990043;
        public const int Purchaser = 990044;
        public const int YearsRow = 990045;
    }

    /// <summary> Answer options.</summary>
    internal static class n
    {
        // no answer of these names exists: numbers of their own
        public const int n_Homes_England = 990046;
        /// <summary>
        /// Each option is a number of its own; nothing here ties n_Yes and n_No together, so a test
        /// against one tells nothing about the other.
        /// </summary>
        public const int n_LDA = 990047;
        public const int n_Local_Authority = 990048;
        public const int n_No = 990049;
        public const int n_Other = 990050;
        public const int n_Specific_Land_Funder = 990051;
        public const int n_Yes = 990052;
    }
}

namespace Questions
{
    /// <summary>
    /// Mostly answer numbers, with five numbers of its own at the end.
    /// </summary>
    internal static class EventNames
    {
        public const int ActualNpvAtCustomMilestone = 5805;
        public const int AddedSubsidyAmount = 5212;
        public const int AppraisalStartDate = 6315;
        public const int ComMSVInfl = 5449;
        public const int ComRentInflation = 5450;
        public const int CombinedCashflow = 4;
        public const int DevCashflow = 5315;
        public const int GrndRentInfl = 5504;
        public const int LTCFInflatables = 6428;
        public const int MajRepInfl = 5665;
        public const int MisInfl = 5666;
        public const int MntcInfl = 5664;
        public const int NpvAtCustomMilestone = 5804;
        public const int OthInfl = 5712;
        public const int OtherIncomeInfl = 5505;
        public const int ReinstInfl = 5728;
        public const int ResMSVInfl = 5738;
        public const int ResRentInflation = 5739;
        public const int ServicesInfl = 5783;
        /// <summary>
        /// 5807 is also Loan.StartDate, while AppraisalStartDate is a separate answer.
        /// </summary>
        public const int StartDate = 5807;
        public const int Subsidy = 5345;
        /// <summary>
        /// Same number as t_PropertyTypes.SUBSIDY_SOURCE_DETAIL.
        /// </summary>
        public const int SubsidySources = 5346;
        /// <summary>
        /// TotalAcquisitionCost, TotalFeeCost, TotalOtherCost and TotalWorkCost match
        /// SCHEME_ACQUISITION_COSTS, SCHEME_FEES_COSTS, SCHEME_OTHER_COSTS and SCHEME_WORKS_COSTS
        /// of t_PropertyTypes; 5842 and 5905 are also Cost.TotalAcqCost and Cost.TotalWksCost.
        /// </summary>
        public const int TotalAcquisitionCost = 5842;
        public const int TotalFeeCost = 5146;
        public const int TotalOtherCost = 5149;
        public const int TotalWorkCost = 5905;
        public const int UnitsPerType = 5312;
        /// <summary>
        /// Equal to UnitsPerType, so the two cannot both label cases of one switch.
        /// </summary>
        public const int ValidUnits = 5312;
        // no answer of these names exists: numbers of their own
        public const int AddedSubsidy = 990054;
        public const int BusinessPlan = 990057;
        public const int BusinessSubsidyItems = 990058;
        public const int BusinessSubsidyProfile = 990059;
        public const int BusinessSubsidyReceiptType = 990060;
    }

    /// <summary>
    /// Eleven answer numbers, then numbers of their own from 990127 up.
    /// </summary>
    internal static class Metric
    {
        public const int AcquisitionAndWorksPerGrossFloorArea = 5367;
        public const int AcquisitionAndWorksPerNetFloorArea = 5368;
        public const int LongTermLoanSource = 5017;
        public const int OpeningLoan = 5964;
        public const int PrivateFinanceNetLoan = 6398;
        /// <summary>
        /// SumUnits, TotalHabRooms and TotalPersons repeat nQuestion.SumUnits,
        /// t_PropertyTypes.TOTAL_HAB_ROOMS and nQuestion.TotalPersons.
        /// </summary>
        public const int SumUnits = 5829;
        public const int TotalHabRooms = 5860;
        public const int TotalPersons = 5876;
        public const int TotalSchemeCostPcM2 = 5071;
        public const int WorksCostPerGrossFloorArea = 6249;
        public const int WorksCostPerNetFloorArea = 6250;
        // no answer of these names exists: numbers of their own
        public const int ApplyBondPostStart = 990127;
        public const int BondServicingAverage = 990128;
        public const int FirstYearToRentAffordable = 990129;
        public const int FirstYearToRentIntermediate = 990130;
        public const int FirstYearToRentMarket = 990131;
        public const int FirstYearToRentSocial = 990132;
        public const int FirstYearToRentSupported = 990133;
        public const int FirstYearToRentUnitsCount = 990134;
        public const int FirstYearToSaleMarket = 990135;
        public const int FirstYearToSaleShared = 990136;
        public const int FirstYearToSaleUnitsCount = 990137;
        public const int GrantAvailable = 990138;
        public const int GrantBorrowingCost = 990139;
        public const int GrantRequired = 990140;
        public const int GrantUnit = 990141;
        public const int InterimInt = 990142;
        public const int LTCFLoan = 990143;
        public const int LTCFOption = 990144;
        public const int MortgageAmount = 990145;
        public const int MortgageRate = 990146;
        public const int MortgageTerm = 990147;
        public const int SchemeBondPostStart = 990149;
        public const int Tenure = 990150;
        public const int TotalDevelopmentCosts = 990151;
        public const int TotalDevelopmentValue = 990152;
        public const int TotalFloorArea = 990153;
        public const int TotalRentalIncome = 990154;
        public const int TotalSchemeLTCFPayment = 990155;
        public const int UnitSalesOffice = 990156;
        public const int UnitTypesStockFlag = 990157;
        public const int UseDefaultLTCFPayment = 990158;
        public const int UseGrantForWorksFlag = 990159;
    }

    internal static class Cost
    {
        public const int BusinessAcquisitionCost_Total = 5330;
        public const int BusinessFeesCost_Total = 5331;
        public const int BusinessOtherCost_Total = 5333;
        public const int BusinessWorkCost_Total = 5332;
        /// <summary>
        /// Total, 5409, appears under no other name in this document.
        /// </summary>
        public const int Total = 5409;
        public const int TotalAcqAndWksCostPcTsc = 5839;
        public const int TotalAcqAndWksCostPcUnit = 5840;
        public const int TotalAcqAndWorks = 5841;
        public const int TotalAcqCost = 5842;
        public const int TotalSchemeCost = 5888;
        public const int TotalSchemeCostAdjustment = 5893;
        public const int TotalSchemeCostAdjustmentPC_MSV = 5894;
        public const int TotalSchemeCostAdjustmentPcSC = 5895;
        public const int TotalWksCost = 5905;
        public const int TotalWorksAsPercOfMarketValue = 5912;
        public const int UnitTotalAcquisitionCosts_GrossTotal = 5933;
        public const int UnitTotalFeesCosts_GrossTotal = 5938;
        public const int UnitTotalOtherCosts_GrossTotal = 5943;
        public const int UseCompundMonthlyInterest = 6337;
        // no answer of these names exists: numbers of their own
        public const int CashflowItemTotals = 990164;
        public const int TotalSchemeCostExInterest = 990167;
    }

    /// <summary>
    /// A single name for 5312, the number shared with nRepeater.Unit.
    /// </summary>
    internal static class Units
    {
        public const int UnitTypes = 5312;
    }

    /// <summary>
    /// Five answer numbers and seven of its own, Amount's 990207 lying apart from the others, which
    /// run from 990170 to 990176.
    /// </summary>
    internal static class Loan
    {
        public const int Description = 6360;
        public const int ID_Count = 5013;
        public const int RepaymentMethod = 6361;
        public const int StartDate = 5807;
        public const int Term = 6363;
        // no answer of these names exists: numbers of their own
        public const int Active = 990170;
        public const int Amount = 990207;
        public const int ArrangementFee = 990171;
        public const int InterestRate = 990173;
        public const int Lender = 990174;
        public const int LoanType = 990175;
        public const int Mortgage = 990176;
    }

    /// <summary>
    /// Only ProductsSummaryItems is an answer number; the seventeen _SingleValue constants run
    /// without gaps from 990177 to 990193.
    /// </summary>
    internal static class Business
    {
        public const int ProductsSummaryItems = 5365;
        // no answer of these names exists: numbers of their own
        public const int ProductSummaryItemBondServicingAverage_SingleValue = 990177;
        public const int ProductSummaryItemGrantAvailable_SingleValue = 990178;
        public const int ProductSummaryItemGrantBorrowingCost_SingleValue = 990179;
        public const int ProductSummaryItemGrantRequired_SingleValue = 990180;
        public const int ProductSummaryItemHasAffordableRent_SingleValue = 990181;
        public const int ProductSummaryItemHasIntermediateRent_SingleValue = 990182;
        public const int ProductSummaryItemHasMarketRent_SingleValue = 990183;
        public const int ProductSummaryItemHasMarketSales_SingleValue = 990184;
        public const int ProductSummaryItemHasOutrightSales_SingleValue = 990185;
        public const int ProductSummaryItemHasRentToBuy_SingleValue = 990186;
        public const int ProductSummaryItemHasResale_SingleValue = 990187;
        public const int ProductSummaryItemHasSharedOwnership_SingleValue = 990188;
        public const int ProductSummaryItemHasSocialRent_SingleValue = 990189;
        public const int ProductSummaryItemHasSupportedRent_SingleValue = 990190;
        public const int ProductSummaryItemNetConstructionCostNPV_SingleValue = 990191;
        public const int ProductSummaryItemProductHasMarketSales_SingleValue = 990192;
        public const int ProductSummaryItemTotalLosses_SingleValue = 990193;
    }

    /// <summary>
    /// GrossArea and NetFloorAreaM2 here (5498, 5074) are other answers than Controls.GrossArea and
    /// Controls.NetFloorAreaM2 (5090, 6055); with equal names, the class prefix decides which
    /// answer a rule names.
    /// </summary>
    internal static class Info
    {
        public const int GrossArea = 5498;
        public const int LoanAdjustmentAmount = 5562;
        public const int NetArea = 5073;
        public const int NetFloorAreaM2 = 5074;
        public const int TotalSchemeCostPcHabRoom = 5072;
        public const int TotalSchemeCostPerPerson = 5897;
        public const int TotalSchemeCostPerUnit = 5898;
    }

    internal static class Sales
    {
        public const int TotalMarketSalesValue = 5871;
    }

    /// <summary>
    /// CapitalContribution, 5077, is the same answer as Finance.CapitalContribution.
    /// </summary>
    internal static class Gifts
    {
        public const int CapitalContribution = 5077;
        public const int RSLContribution = 5745;
    }

    /// <summary>
    /// Its one constant has a number of its own.
    /// </summary>
    internal static class RentalIncome
    {
        // no answer of these names exists: numbers of their own
        public const int MortgageFinancedRentalIncome = 990195;
    }

    internal static class Finance
    {
        public const int CapitalContribution = 5077;
    }

    /// <summary>
    /// TotalInterestCost, 5866, appears under no other name in this document.
    /// </summary>
    internal static class CashflowPhasing
    {
        public const int TotalInterestCost = 5866;
    }

    internal static class Calc
    {
        // no answer of these names exists: numbers of their own
        public const int ReturnOnCapital = 990196;
    }

    /// <summary>
    /// ProdType is AnswerIDs.DrabetroProductTypeObject and NumberPersons is nQuestion.Persons;
    /// CpoGroup, Release and TciGrantAnswer have seven-digit numbers, outside both the four-digit
    /// numbers and the 990000 block used elsewhere.
    /// </summary>
    internal static class Controls
    {
        public const int AdjustedTCIPerPerson = 6829;
        public const int BasicTCIPerPerson = 6828;
        public const int Bedrooms = 5991;
        public const int Commercial = 5997;
        /// <summary>
        /// Equal to TciCostGroup, so only one of the two can label a case of a given switch.
        /// </summary>
        public const int CostGroup = 11;
        public const int CpoGroup = 7000005;
        public const int DoubleBedrooms = 5992;
        public const int DwellingDescription = 6004;
        public const int Flat = 6010;
        public const int GrossArea = 5090;
        public const int IsSelfContained = 6816;
        public const int NetFloorAreaFt2 = 5091;
        public const int NetFloorAreaM2 = 6055;
        public const int NumberPersons = 6086;
        public const int OfficialAdjAnswer = 6823;
        public const int ProdType = 5360;
        public const int Release = 7000012;
        public const int SingleBedrooms = 5993;
        public const int TciCostGroup = 11;
        public const int TciGrantAnswer = 7000032;
        public const int TciGrantRate = 6830;
        public const int TciGrossMultiplier = 6827;
        public const int TotalTCI = 6832;
        // no answer of these names exists: numbers of their own
        public const int UtilityRoomAnswer = 990205;
        public const int UtilityRoomSizeValue = 990206;
    }
}

namespace ProValLS.BusinessRules
{
    /// <summary> Answers of a unit type.</summary>
    internal static class AnswerIDs
    {
        /// <summary>
        /// AcqCostsOverride, the three Allocated answers, Commercial, MarketValue, Persons,
        /// TotalSchemeCost, Units and WorksCostsOverride carry numbers that nQuestion also names,
        /// some under other names.
        /// </summary>
        public const int AcqCostsOverride = 6328;
        public const int AllocatedAcquisitionCost = 5958;
        public const int AllocatedSubsidy = 5957;
        public const int AllocatedWorksCost = 5968;
        public const int Commercial = 5997;
        public const int DeferInitialSaleYears = 6002;
        public const int DiscountPeriod = 6003;
        public const int DrabetroProductTypeObject = 5360;
        /// <summary>
        /// GrossArea and NetFloorAreaM2 match Controls, not Info.
        /// </summary>
        public const int GrossArea = 5090;
        public const int HandoverDate = 6014;
        public const int InitialCommercialSales = 6021;
        public const int InitialSales = 6023;
        public const int MarketValue = 6049;
        public const int Month1Sales = 6025;
        public const int NetFloorAreaM2 = 6055;
        public const int OccupancyOffset = 6271;
        public const int Persons = 6086;
        public const int ResidentialSoldEquity = 5235;
        public const int ResidentialUnsoldEquity = 5236;
        /// <summary>
        /// SafeUnits and Units are the same number, 6223.
        /// </summary>
        public const int SafeUnits = 6223;
        public const int SalesPerMonth = 6272;
        public const int SalesPercentAtOutset = 6120;
        public const int StaircasingSellAtEndOfYear = 6135;
        /// <summary>
        /// 6145 is not EventNames.TotalAcquisitionCost (5842): equal names in different classes can
        /// name different answers.
        /// </summary>
        public const int TotalAcquisitionCost = 6145;
        public const int TotalAcquisitionCostPerPerson = 5237;
        public const int TotalSchemeCost = 6149;
        public const int TotalSubsidy = 6183;
        public const int TotalSubsidyPerM2 = 6190;
        public const int TotalSubsidyPerPerson = 6189;
        public const int TotalSubsidyPerTSC = 6191;
        public const int TotalWorksCost = 6152;
        public const int UnitAcqCostBaseYear = 6155;
        public const int UnitAcqCostBaseYearEnd = 6156;
        public const int UnitAcqInflationRate = 6158;
        public const int UnitAcqInput = 6159;
        public const int UnitAcqInputType = 6160;
        public const int UnitAcqVAT = 6165;
        public const int UnitAcquisitionCost_GrossTotal = 6161;
        public const int UnitAcquisitionCost_Inflated = 6162;
        public const int UnitAcquisitionCost_Total = 6163;
        public const int UnitAcquisitionCost_VatAmount = 6164;
        public const int UnitFeesCostBaseYear = 6172;
        public const int UnitFeesCostBaseYearEnd = 5243;
        public const int UnitFeesCost_Inflated = 6169;
        public const int UnitFeesCost_Total = 6170;
        public const int UnitFeesCost_VatAmount = 6171;
        public const int UnitFeesInflationRate = 6174;
        public const int UnitFeesInput = 6175;
        public const int UnitFeesInputType = 6176;
        public const int UnitFeesVAT = 6177;
        public const int UnitGrantInput = 6178;
        public const int UnitWksCostBaseYear = 6225;
        public const int UnitWksCostBaseYearEnd = 5245;
        public const int UnitWksInput = 6226;
        public const int UnitWksInputType = 6227;
        public const int UnitWksVAT = 6228;
        public const int UnitWorksCost_GrossTotal = 6229;
        public const int UnitWorksCost_Inflated = 5246;
        public const int UnitWorksCost_Total = 5247;
        public const int UnitWorksCost_VatAmount = 5248;
        public const int UnitWorksInflationRate = 6231;
        public const int Units = 6223;
        public const int WorksCostPerGrossFloorArea = 5249;
        public const int WorksCostPerNetFloorArea = 5250;
        public const int WorksCostsOverride = 6329;
        // no answer of these names exists: numbers of their own
        public const int InitialSalesYearTolerance = 990080;
        public const int ReinvestmentInflationRate = 990081;
        public const int ShareOfProceedsAtOutset = 990083;
        public const int TotalSubsidyPerMQ = 990084;
        public const int TotalSubsidyPerNFA = 990085;
        public const int UnitAcqInflationYears = 990086;
        public const int UnitFeesInflationYears = 990087;
        public const int UnitWorksInflationYears = 990088;
        public const int YearOfFirstSale = 990089;
    }

    /// <summary> Answers of the appraisal by their property types.</summary>
    internal static class t_PropertyTypes
    {
        /// <summary>
        /// Apart from the SCHEME_ totals, SUBSIDY_SOURCE_DETAIL, TOTAL_HAB_ROOMS and TYPE_OF_UNIT,
        /// every number here appears under no other name in this document.
        /// </summary>
        public const int COMMERCIAL_MARKET_SALES_VALUE = 5170;
        public const int GRAND_TOTAL_ACQ_COSTS = 5475;
        public const int GRAND_TOTAL_FEES_COSTS = 5479;
        public const int GRAND_TOTAL_OTHER_COSTS = 5483;
        public const int GRAND_TOTAL_WORKS_COSTS = 5490;
        public const int OTHER_HAB_ROOMS = 5713;
        public const int PROPERTY_NPV_OF_DEVELOPMENT = 5114;
        public const int SCHEME_ACQUISITION_COSTS = 5842;
        public const int SCHEME_FEES_COSTS = 5146;
        public const int SCHEME_OTHER_COSTS = 5149;
        public const int SCHEME_WORKS_COSTS = 5905;
        public const int SUBSIDY_SOURCE_DETAIL = 5346;
        public const int SUBSIDY_SOURCE_TOTAL = 6422;
        public const int TOTAL_BEDROOMS = 5847;
        public const int TOTAL_HAB_ROOMS = 5860;
        public const int TOTAL_HAB_ROOMS_RES = 5734;
        public const int TOTAL_HAB_ROOMS_RES_SALE = 5735;
        public const int TOTAL_INITIAL_SALES = 5861;
        public const int TOTAL_RESIDENTIAL_MARKET_SALES_VALUE = 5733;
        public const int TOTAL_UNITS_ADDITIONAL_AREA = 5219;
        public const int TOTAL_UNITS_ADDITIONAL_AREA_PERCENT = 5220;
        public const int TYPE_OF_UNIT = 5312;
    }
}
