/*
 * Holds the per-instance state of cUnitType, which extends cPreviewUnitType and implements the
 * phasing, warning, cashflow, comparison and handover-offset interfaces. Most of this state is a
 * long run of public QueueNode auto-properties, each named after one calculation or change event.
 * Next to them are date-keyed cashflow dictionaries, integer hash fields named after the list
 * calculations they sit beside, stream objects, a decimal allowance total, and string and integer
 * constants that give fixed option values. No field or property has an initializer, so each starts
 * at its type's default until a member of the class assigns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using Interfaces;
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    [PriorityQueue(PriorityQueues.NotNeedingCalculate)]
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        #region Private Variables
        /// <summary>
        /// Private and without an initializer, so it holds its type's default value until assigned.
        /// Any method that reads it must not assume it has already been created.
        /// </summary>
        private AllowanceStreams allowanceStreams;
        /// <summary>
        /// Has no initializer, like allowanceStreams. The two fields are independent, so assigning
        /// one leaves the other at whatever value it already had.
        /// </summary>
        private ProValCashflow.CostSubsidyStreams costSubsidyStreams;
        #endregion
        #region QueueNodes
        /// <summary>
        /// Each QueueNode below is a public read-write auto-property with no initializer, so it
        /// returns the type's default until something assigns it. Any code holding a cUnitType can
        /// replace a node at any time, and the property keeps only the last value set.
        /// </summary>
        public QueueNode QueueNode_CalculateCapitalValueAtEndOfLife { get; set; }

        public QueueNode QueueNode_CalculateLoanInfo { get; set; }

        /// <summary>
        /// A separate property from the NpvOfDevelopment and NpvAtCustomMilestone nodes. Each has
        /// its own backing storage, so setting one never sets the others.
        /// </summary>
        public QueueNode QueueNode_CalculateNpvStartDate { get; set; }

        public QueueNode QueueNode_CalculatePersons { get; set; }

        public QueueNode QueueNode_CalculateHabRoomNotNegative { get; set; }

        public QueueNode QueueNode_CalculateMarketValueCorrection { get; set; }

        public QueueNode QueueNode_CalculateNpvOfDevelopment { get; set; }        

        /// <summary>
        /// Sits beside CalculateNpvOfDevelopment under a longer name. Code that wires or reads a
        /// node must use the exact property name, because no property here forwards to another.
        /// </summary>
        public QueueNode QueueNode_CalculateNpvOfDevelopmentAtFirstHandover { get; set; }

        public QueueNode QueueNode_CalculateNPVSinkingFund { get; set; }

        public QueueNode QueueNode_CalculateActualOnCosts { get; set; }

        public QueueNode QueueNode_CalculateNotionalSchemeCost { get; set; }   
        
        public QueueNode QueueNode_CalculateOnCostSurplus { get; set; }

        public QueueNode QueueNode_CalculateStandardOnCosts { get; set; }

        public QueueNode QueueNode_CalculateOnCostAllowance { get; set; }

        public QueueNode QueueNode_CalculateInvestmentShortfallAtTargetSalesMargin { get; set; }      

        /// <summary>
        /// The nodes whose names end in AtFH, from here to CalculateNPVCapReceiptsAtFH, form one
        /// named family. Each is still an independent auto-property.
        /// </summary>
        public QueueNode QueueNode_CalculateNPVAssetValueAtFH { get; set; }

        public QueueNode QueueNode_CalculateNPVStaircasingAtFH { get; set; }

        public QueueNode QueueNode_CalculateNPVCashflowAtFH { get; set; }        
        /// <summary>
        /// Declared on the line straight after CalculateNPVCashflowAtFH, but it behaves like every
        /// other node here: a standalone public get/set property.
        /// </summary>
        public QueueNode QueueNode_CalculateNetPresentValueOfNetRentAtFH { get; set; }

        public QueueNode QueueNode_CalculateNPVCapReceiptsAtFH { get; set; }

        /// <summary>
        /// A change-event node rather than a Calculate node. Structurally it is identical to the
        /// others: the same QueueNode type, public accessors and no initial value.
        /// </summary>
        public QueueNode QueueNode_TCIGrantChanged { get; set; }

        public QueueNode QueueNode_CalculateBedroomDistribution { get; set; }

        public QueueNode QueueNode_CalculateSingleBedrooms { get; set; }

        public QueueNode QueueNode_CalculateStaircasingList { get; set; }

        public QueueNode QueueNode_CalculateMonth1Sales { get; set; }

        public QueueNode QueueNode_CalculateNPVOfStaircasing { get; set; }

        public QueueNode QueueNode_CalculateFutureSales { get; set; }

        public QueueNode QueueNode_CalculateUnitIRRRank { get; set; }

        public QueueNode QueueNode_CalculateNPVBreakeven { get; set; }

        public QueueNode QueueNode_CalculateRslCapitalContributionYear1 { get; set; }

        public QueueNode QueueNode_CalculateResidualLandValueFromRentAndGrant { get; set; }

        public QueueNode QueueNode_CalculateRLV_Rank { get; set; }

        public QueueNode QueueNode_CalculateLoanRepaymentDate { get; set; }

        public QueueNode QueueNode_CalculateOtherCapitalReceiptsList { get; set; }

        public QueueNode QueueNode_CalculateNetPresentValueRank { get; set; }   
        
        public QueueNode QueueNode_CalculateAllocatedSubsidy { get; set; }

        public QueueNode QueueNode_CalculateAllocatedAcquisitionCost { get; set; }

        public QueueNode QueueNode_CalculateAllocatedWorksCost { get; set; }

        public QueueNode QueueNode_CalculateAllocatedFeesCost { get; set; }

        public QueueNode QueueNode_CalculateAllocatedOtherCost { get; set; }

        public QueueNode QueueNode_CalculateTotalGroundRentPA { get; set; }

        public QueueNode QueueNode_CalculateCostTotalIfUsingInflation { get; set; }

        public QueueNode QueueNode_CalculateLongTermLoanSourceDetails { get; set; }

        /// <summary>
        /// A different property from QueueNode_CalculateAllowancesClearTimestamp further down. The
        /// trailing 2 is part of the name, so code must pick the exact one it means. Assigning one
        /// leaves the other unchanged.
        /// </summary>
        public QueueNode QueueNode_CalculateAllowancesClearTimestamp2 { get; set; }        

        public QueueNode QueueNode_CalculateTargetSurplus { get; set; }

        public QueueNode QueueNode_CalculateNpvAtCustomMilestone { get; set; }

        public QueueNode QueueNode_CalculateNeedsJan99Value { get; set; }

        public QueueNode QueueNode_CalculateInvestmentShortfallAtTargetIRR { get; set; }

        public QueueNode QueueNode_CalculateInvestmentShortfallAtTargetPRA { get; set; }

        public QueueNode QueueNode_CalculateInvestmentShortfallAtTargetPRADeficitYears { get; set; }

        public QueueNode QueueNode_CalculateEconomicValue { get; set; }

        public QueueNode QueueNode_CalculateSupportableLoan { get; set; }

        public QueueNode QueueNode_CalculateRealIRR { get; set; }

        public QueueNode QueueNode_CalculateNetMargin { get; set; }

        public QueueNode QueueNode_CalculateNPVAtTargetIRR { get; set; }

        public QueueNode QueueNode_CalculateResidualLoan { get; set; }

        public QueueNode QueueNode_CalculateSalesMargin { get; set; }

        public QueueNode QueueNode_CalculateInvestmentShortfall { get; set; }
        
        public QueueNode QueueNode_CalculateInvestmentSurplus { get; set; }

        public QueueNode QueueNode_CalculateResidualValue { get; set; }

        public QueueNode QueueNode_CalculateResidualValueMultiplier { get; set; }

        public QueueNode QueueNode_CalculatePRADetails { get; set; }

        public QueueNode QueueNode_CalculateDepreciationSet { get; set; }

        public QueueNode QueueNode_CalculateDepreciationDetails { get; set; }

        public QueueNode QueueNode_ResetEquityShareList { get; set; }

        public QueueNode QueueNode_RecalculateSiteAreaCosts { get; set; }

        public QueueNode QueueNode_CalculateRentInflationBaseDate { get; set; }

        public QueueNode QueueNode_RentSynchro { get; set; }

        public QueueNode QueueNode_CalculateYear1RentDescription { get; set; }

        public QueueNode QueueNode_CalculateLocalHousingAllowance { get; set; }

        public QueueNode QueueNode_RecalculateCommercialAndResidentialCosts { get; set; }

        public QueueNode QueueNode_CalculateYear1GrossRentPlusServiceChargesAndGroundRent { get; set; }

        public QueueNode QueueNode_DeferInitialSaleYearsChanged { get; set; }

        public QueueNode QueueNode_CalculateMarketRentOrYield { get; set; }

        /// <summary>
        /// A separate property from QueueNode_CalculateYear1GrossRent5218 below. References must
        /// use this exact name, and a search for one name will not find the other.
        /// </summary>
        public QueueNode QueueNode_CalulateYear1GrossRent { get; set; }

        public QueueNode QueueNode_CalculateYear1GrossRent5218 { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMortgageRequired { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityDepositPcMSV { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityDepositPcEquity { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityDepositFromPcEquity { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityDepositFromPcMSV { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityDepositFromUserSum { get; set; }

        /// <summary>
        /// One of several Affordability nodes. OnAffordabilityDepositChanged is the only one in the
        /// group named as an event rather than a calculation, but it is declared the same way.
        /// </summary>
        public QueueNode QueueNode_OnAffordabilityDepositChanged { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityActualEarningsRatio { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMinEarningsRequired { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMinEarningsRatio { get; set; }

        public QueueNode QueueNode_CalculateHouseholdEarnings { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMaxMortgage { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityAffordableEquityShare { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityAffordableEquityShareOnMultiplier { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityAffordableEquityShareOnEarnings { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityOutrightSaleCostPW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityHomebuySavingPW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityHomebuyPCFullSaleCost { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityHomebuyExtraPW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityPentPcHomebuy { get; set; }

        /// <summary>
        /// The RecalculateCalculate nodes from here to the Msv variant are one per cost basis. Each
        /// is its own property, so one basis can be wired without touching the rest.
        /// </summary>
        public QueueNode QueueNode_RecalculateCalculateAreaCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePersonCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculateHabRoomCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculateBedroomCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentAcqAndWksCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentAcqCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentWksCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentFeesCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentTscCosts { get; set; }

        public QueueNode QueueNode_RecalculateCalculatePercentMsvCosts { get; set; }

        /// <summary>
        /// A value-changed node declared like the Calculate nodes. Its type and accessors give no
        /// way to tell event nodes and calculation nodes apart.
        /// </summary>
        public QueueNode QueueNode_ResRentPerWeekValueChanged { get; set; }

        /// <summary>
        /// An auto-property like the rest. Assigning it has no side effect in this declaration, so
        /// any refresh of text must come from code that reads this node.
        /// </summary>
        public QueueNode QueueNode_UpdateToStringProperty { get; set; }

        public QueueNode QueueNode_SalesPercentAtOutsetChanged { get; set; }

        public QueueNode QueueNode_CalculateUnitIRR { get; set; }

        public QueueNode QueueNode_CalculateUnitIRRAtSchemeHandover { get; set; }

        /// <summary>
        /// The four DRABETRO/Drabetro nodes differ in the case of that word. C# names are
        /// case-sensitive, so each spelling must be matched exactly.
        /// </summary>
        public QueueNode QueueNode_DRABETROProductTypeChanged { get; set; }

        public QueueNode QueueNode_CalculateDrabetroProductTypeObject { get; set; }

        public QueueNode QueueNode_CalculateDrabetroProductType { get; set; }

        public QueueNode QueueNode_CalculateIsValidProductType { get; set; }

        public QueueNode QueueNode_CalculateHandoverDate { get; set; }

        public QueueNode QueueNode_CalculateSoldOn { get; set; }

        public QueueNode QueueNode_CalculateLastSale { get; set; }

        public QueueNode QueueNode_CalculateActualSales { get; set; }

        public QueueNode QueueNode_HandoverOffsetChanged { get; set; }

        public QueueNode QueueNode_CalculateConsolidationHandoverDate { get; set; }

        public QueueNode QueueNode_UpdateOccupancyOffset { get; set; }

        public QueueNode QueueNode_CalculateYear1CostRentExServiceCost { get; set; }

        public QueueNode QueueNode_CalculateYear1CostRentIncServiceCost { get; set; }

        public QueueNode QueueNode_CalculateYear1CostRentExServiceCostPerWeek { get; set; }

        public QueueNode QueueNode_CalculateYear1CostRentIncServiceCostPerWeek { get; set; }

        public QueueNode QueueNode_CalculateYear1CostRentIncServiceCostPerMonth { get; set; }

        public QueueNode QueueNode_CalculateRentList { get; set; }

        public QueueNode QueueNode_CalculateAffordableLoanOnRent { get; set; }

        public QueueNode QueueNode_CalculateCapitalReceiptList { get; set; }

        public QueueNode QueueNode_CalculateCapitalisedGroundRent { get; set; }

        public QueueNode QueueNode_CalculateNetRentList { get; set; }

        public QueueNode QueueNode_CalculateMarketRent { get; set; }

        public QueueNode QueueNode_CalculateInflatedMarketRent { get; set; }

        public QueueNode QueueNode_CalculateMarketRentYield { get; set; }
       
        public QueueNode QueueNode_CalculateRentReviewPeriod { get; set; }
        
        /// <summary>
        /// The four Timestamp nodes from here to CalculateRentListTimestamp are independent
        /// properties. None shares storage with the list nodes they are named after.
        /// </summary>
        public QueueNode QueueNode_CalculateAllowancesClearTimestamp { get; set; }

        public QueueNode QueueNode_CalculateAllowances { get; set; }

        public QueueNode QueueNode_CalculateLoanRatesTimestamp { get; set; }

        public QueueNode QueueNode_CalculateNetRentListTimestamp { get; set; }

        public QueueNode QueueNode_CalculateRentListTimestamp { get; set; }

        public QueueNode QueueNode_CalculateAffordableLoanOnNPV { get; set; }
        
        public QueueNode QueueNode_CalculateAffordableLoanOnUSV { get; set; }

        public QueueNode QueueNode_CalculatePeakLoanYear { get; set; }

        public QueueNode QueueNode_CalculatePeakLoan { get; set; }

        public QueueNode QueueNode_CalculateMaxAnnualDeficitYear { get; set; }

        public QueueNode QueueNode_CalculateRevenueFirstExceedsCosts { get; set; }

        public QueueNode QueueNode_CalculateLoanRepaidBy { get; set; }

        public QueueNode QueueNode_CalculateTargetInterestCoverFirstMetYear { get; set; }

        public QueueNode QueueNode_CalculateNPVCapitalReceipts { get; set; }
        
        /// <summary>
        /// Distinct from the NPVAssetValueAtFH node declared earlier. The two names differ by the
        /// suffix, and each holds its own value.
        /// </summary>
        public QueueNode QueueNode_CalculateNPVAssetValue { get; set; }
        /// <summary>
        /// The Queue Node for the event which occurs when the sinking fund percent of works has changed
        /// </summary>
        public QueueNode QueueNode_CalculateSinkingFundPercentOfWorks { get; set; }

        /// <summary>
        /// A separate property from QueueNode_CalculateSinkingFundPercentOfWorks above. Their names
        /// share wording, but nothing links their values.
        /// </summary>
        public QueueNode QueueNode_CalculateNPVPercentTSC { get; set; }

        public QueueNode QueueNode_CalculateNPVRentReceiptsAndAssets { get; set; }

        public QueueNode QueueNode_CalculateCapYr1NetRevDeficit { get; set; }

        public QueueNode QueueNode_CalculatePercentOfLoanToSetAside { get; set; }

        /// <summary>
        /// The RLV_ nodes from here to CalculateRLV_RLVPerAcre form one named group.
        /// QueueNode_CalculateRLV_Rank, declared earlier, is outside this run but uses the same
        /// prefix.
        /// </summary>
        public QueueNode QueueNode_CalculateRLV_ResidualLoan { get; set; }

        public QueueNode QueueNode_CalculateRLV_TotalIncome { get; set; }

        public QueueNode QueueNode_CalculateRLV_TotalTotalExpenditure { get; set; }

        public QueueNode QueueNode_CalculateRLV_SalesIncome { get; set; }

        public QueueNode QueueNode_CalculateRLV_Grant { get; set; }

        public QueueNode QueueNode_CalculateRLV_AssetValue { get; set; }

        public QueueNode QueueNode_CalculateRLV_FeesInterest { get; set; }

        public QueueNode QueueNode_CalculateRLV_Works { get; set; }

        public QueueNode QueueNode_CalculateRLV_TSC { get; set; }

        public QueueNode QueueNode_CalculateRLV_ResidualLandValue { get; set; }

        public QueueNode QueueNode_CalculateRLV_RLVPerAcre { get; set; }

        /// <summary>
        /// The four nodes from here to Subsidy_CollectionChanged are named as change events. They
        /// are still plain get/set properties with no handler attached in this declaration.
        /// </summary>
        public QueueNode QueueNode_DiscountPeriodChanged { get; set; }
        
        public QueueNode QueueNode_HandoverDateChanged { get; set; }

        public QueueNode QueueNode_LongTermLoanSourceChanged { get; set; }

        public QueueNode QueueNode_Subsidy_CollectionChanged { get; set; }

        /// <summary>
        /// Five BaseYearEnd nodes follow, one per allowance kind. Each is set and read on its own.
        /// </summary>
        public QueueNode QueueNode_CalculateManagementBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateMaintenenceBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateReinstatementBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateServiceCostsBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateOtherAllowanceBaseYearEnd { get; set; }       

        /// <summary>
        /// The Affordability nodes from here run in threes: PA, PM and PW for each quantity. Each
        /// of the three is an independent property, so wiring PA does not wire PM or PW.
        /// </summary>
        public QueueNode QueueNode_CalculateAffordabilityMortgageRepaymentPA { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMortgageRepaymentPM { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityMortgageRepaymentPW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityGrossRentPA { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityGrossRentPM { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityGrossRentPW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityServiceChargePA { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityServiceChargePM { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityServiceChargePW { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityPurchaseCostPA { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityPurchaseCostPM { get; set; }

        public QueueNode QueueNode_CalculateAffordabilityPurchaseCostPW { get; set; }

        /// <summary>
        /// A standalone property placed between the affordability and works-cost groups. It has no
        /// grouping beyond its name.
        /// </summary>
        public QueueNode QueueNode_CalculateTotalAcquisitionCostPerPerson { get; set; }

        /// <summary>
        /// The works-cost nodes run BaseYearEnd, Total, Inflated, VatAmount and GrossTotal. The
        /// fees and other-cost groups below repeat the same pattern under their own names.
        /// </summary>
        public QueueNode QueueNode_CalculateUnitWksCostBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateUnitWorksCost_Total { get; set; }

        public QueueNode QueueNode_CalculateUnitWorksCost_Inflated { get; set; }

        public QueueNode QueueNode_CalculateUnitWorksCost_VatAmount { get; set; }

        public QueueNode QueueNode_CalculateUnitWorksCost_GrossTotal { get; set; }

        public QueueNode QueueNode_CalculateTotalWorksCost { get; set; }

        public QueueNode QueueNode_CalculateWorksCostPerNetFloorArea { get; set; }

        public QueueNode QueueNode_CalculateWorksCostPerGrossFloorArea { get; set; }

        /// <summary>
        /// Mirrors the works-cost run above for fees. The names must be matched exactly, since the
        /// groups are not interchangeable.
        /// </summary>
        public QueueNode QueueNode_CalculateUnitFeesCostBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateUnitFeesCost_Total { get; set; }

        public QueueNode QueueNode_CalculateUnitFeesCost_Inflated { get; set; }

        public QueueNode QueueNode_CalculateUnitFeesCost_VatAmount { get; set; }

        public QueueNode QueueNode_CalculateUnitFeesCost_GrossTotal { get; set; }

        public QueueNode QueueNode_CalculateTotalFeesCost { get; set; }

        /// <summary>
        /// Other-cost run. Some names here use the plural Costs and the Inflated one uses Cost, so
        /// each name must be copied exactly as written.
        /// </summary>
        public QueueNode QueueNode_CalculateUnitOtherCostBaseYearEnd { get; set; }

        public QueueNode QueueNode_CalculateUnitOtherCosts_Total { get; set; }

        public QueueNode QueueNode_CalculateUnitOtherCost_Inflated { get; set; }

        public QueueNode QueueNode_CalculateUnitOtherCosts_VatAmount { get; set; }

        public QueueNode QueueNode_CalculateUnitOtherCosts_GrossTotal { get; set; }

        public QueueNode QueueNode_CalculateTotalOtherCosts { get; set; }

        public QueueNode QueueNode_CalculateTotalAcqWksCost { get; set; }

        public QueueNode QueueNode_CalculateTotalInterestCost { get; set; }

        public QueueNode QueueNode_CalculateNetLoan { get; set; }

        public QueueNode QueueNode_CalculateTotalSubsidyPerTSC { get; set; }

        public QueueNode QueueNode_CalculateTotalSubsidyPerM2 { get; set; }

        public QueueNode QueueNode_CalculateTotalSubsidyPerPerson { get; set; }

        public QueueNode QueueNode_CalculateRatioTotalSchemeCostMarketSalesValue { get; set; }

        public QueueNode QueueNode_CalculateTotalSchemeCost { get; set; }

        public QueueNode QueueNode_CalculateMSVOverNetLoan { get; set; }

        public QueueNode QueueNode_CalculateNPVOverNetLoan { get; set; }

        public QueueNode QueueNode_CalculateUSVOverNetLoan { get; set; }

        public QueueNode QueueNode_CalculateTSCpcMSV { get; set; }

        /// <summary>
        /// The UnitGrant nodes are independent of the TotalSubsidy nodes above. Each holds its own
        /// value.
        /// </summary>
        public QueueNode QueueNode_CalculateUnitGrantValRcvd { get; set; }

        public QueueNode QueueNode_CalculateUnitGrantPerPerson { get; set; }

        public QueueNode QueueNode_CalculateUnitGrantPcOfResTSC { get; set; }

        public QueueNode QueueNode_CalculateMajorRepairsDescription { get; set; }

        public QueueNode QueueNode_CalculateMajorRepairsDeferStartToYear { get; set; }

        public QueueNode QueueNode_CalculateMajorRepairsTotalAtYear1 { get; set; }

        public QueueNode QueueNode_CalculateMajorRepairsTotalAtYearX { get; set; }

        public QueueNode QueueNode_ChangeMajorsRepairsCalculationMethod { get; set; }

        public QueueNode QueueNode_CalculateLifeCycleCostDetails { get; set; }

        /// <summary>
        /// The rent nodes that follow are each a plain property. Their declaration order carries no
        /// dependency, because nothing here reads one property from another.
        /// </summary>
        public QueueNode QueueNode_CalculateTargetRent { get; set; }

        public QueueNode QueueNode_CalculateYear1NetRent5218 { get; set; }

        public QueueNode QueueNode_CalculateRentCap { get; set; }

        public QueueNode QueueNode_CalculateResidentialCostRent { get; set; }

        public QueueNode QueueNode_CalculateResidentialCostRentPerWeek { get; set; }

        public QueueNode QueueNode_CalculateCostRentPerWeekExServiceCosts { get; set; }

        public QueueNode QueueNode_CalculateResidentialCostRentPerMonth { get; set; }

        public QueueNode QueueNode_CalculateCommercialCostRent { get; set; }

        public QueueNode QueueNode_CalculateCommercialCostRentPerWeek { get; set; }

        public QueueNode QueueNode_CalculateCommercialCostRentPerMonth { get; set; }

        public QueueNode QueueNode_CalculateYear1GrossCommercialRent { get; set; }

        /// <summary>
        /// The last three nodes are declared like the others and start at the type's default value.
        /// </summary>
        public QueueNode QueueNode_CalculateIsRented { get; set; }

        public QueueNode QueueNode_CalculateUnsoldEquityShare { get; set; }

        public QueueNode QueueNode_CalculateUnsoldEquity { get; set; }

        #endregion
        #region CashFlow        

        /// <summary>
        /// Cashflow amounts keyed by date. A SortedDictionary lists its entries in ascending
        /// DateTime order and holds at most one value per date. Its Add throws on a date that is
        /// already present, while its indexer overwrites the old value. Like the three dictionaries
        /// that follow, this one is null until assigned.
        /// </summary>
        private SortedDictionary<DateTime, decimal> _RentList;
        /// <summary>
        /// Same shape as _RentList but a separate instance once created. Entries added to one
        /// dictionary never appear in the other.
        /// </summary>
        private SortedDictionary<DateTime, decimal> _NetRentList;
        /// <summary>
        /// Null until assigned. Two amounts for the same DateTime cannot both be stored, so merging
        /// them needs explicit addition before storing.
        /// </summary>
        private SortedDictionary<DateTime, decimal> _CapitalReceiptList;
        /// <summary>
        /// Date-keyed like the other three. Enumerating it always yields dates in ascending order,
        /// whatever order they were inserted in.
        /// </summary>
        private SortedDictionary<DateTime, decimal> _StaircasingList;

        #endregion
        #region Yield Methods

        /// <summary>
        /// A public const string. Its value is fixed into any code that references it when that
        /// code is built, so changing it needs those callers rebuilt.
        /// </summary>
        public const string YIELD_METHOD_YIELD = "Yield";

        /// <summary>
        /// Matched as an exact string. Default C# string equality is case-sensitive and ordinal, so
        /// "market rent" would not equal this value.
        /// </summary>
        public const string YIELD_METHOD_MRENT = "Market Rent";

        #endregion

        #region Fields

        /// <summary>True if the BR object was valid on the last validation</summary>
        private bool wasValid;

        /// <summary>
        /// A private int constant of 20. As a const it cannot change at run time, so any new limit
        /// means editing this declaration.
        /// </summary>
        private const int MAX_PRA_ITERATIONS = 20;        
        #endregion

        #region TCI_CATEGORY_X

        /// <summary>
        /// The value used for the TCI Category when using Default calculation option 'Acq work adn OTS' or from validation method CalculateTCICategory()
        /// </summary>
        private const string TCI_CATEGORY_ACQ_WORKS_AND_OTS_DEFAULT = "AW + OTS";

        /// <summary>
        ///The value used for the TCI Category default  when using Option 'Wks + Imp' or from validation method CalculateTCICategory()
        /// </summary>
        private const string TCI_CATEGORY_WORKS_ONLY_AND_IMPROVEMENTS = "Wks + Imp.";
        #endregion

        /// <summary>
        /// Private, with no initializer, so it starts at RentListKey's default value. It keeps the
        /// last value stored across calls on the same instance.
        /// </summary>
        private RentListKey previousKey;

        #region FieldList

        /// <summary>
        /// Has no access modifier, so the field is private. As an int with no initializer, it
        /// starts at 0.
        /// </summary>
        int _hashCalculateRentList;

        /// <summary>
        /// Private stream field, kept apart from allowanceStreams and costSubsidyStreams. It starts
        /// at its type's default until assigned.
        /// </summary>
        private ProValCashflow.SalesStreams salesStreams;
        #endregion

        #region Properties

        /// <summary>
        /// Private int that starts at 0, like _hashCalculateRentList. Each hash field keeps its own
        /// value.
        /// </summary>
        int _hashCalculateCapitalReceiptList;

        /// <summary>
        /// Another private int hash field starting at 0, named after the staircasing receipt list.
        /// </summary>
        int _hashCalculateStaircasingReceiptList;

        /// <summary>
        /// Private int hash field for the net rent list, also 0 until assigned.
        /// </summary>
        int _hashCalculateNetRentList;                

        /// <summary>
        /// A private decimal that starts at 0m. Decimal keeps base-10 amounts exact: for example,
        /// 0.1m + 0.2m equals 0.3m, which would not hold with double.
        /// </summary>
        private decimal totalAllowancesForAllYears;        

        #endregion

        #region Validation

        /// <summary>
        /// The exact text of an option value, including the percent sign and capitals. Default
        /// string equality is case-sensitive, so "% of user input sum" would not match it.
        /// </summary>
        public const string PC_OF_USR_INPUT_SUM = "% of User Input Sum";

        #endregion

        #region AllocationMethods

        /// <summary>
        /// The default allocation value 'NetFloorAreaM2'
        /// </summary>
        public const string DefaultAllocation = "NetFloorAreaM2";

        #endregion

        #region "Constants"

        /// <summary>The rounding precision.</summary>
        internal const int PRECISION = 4;

        #endregion
    }
}
