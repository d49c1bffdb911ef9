/*
 * Declares, for the shared appraisal class, one QueueNode property per named calculation or
 * trigger, starts the worker pools, and exposes lists offering choices of product types, TCI build
 * types, supplementary on-costs and life cycle costs. StartWorkers creates three JobPool instances
 * unless JobPool.Disable is set; when pools are disabled, the pool fields keep whatever they held.
 * The product-type list is a deferred query that runs again on each enumeration. The two TCI lists
 * are built once from AllTCIOnCosts and then cached, and the life cycle list is rebuilt on every
 * read. GetID and GetSchemeName return the current values held by ID and SchemeName.
 */
using System;
using System.Collections.Generic;
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;
using DRABETRO.BL.Core;
using System.Linq;
using System.Xml.Serialization;
using Interfaces;
using ZenveVel;

namespace ProValLS.BusinessRules
{
	public abstract partial class cAppraisalSharedProperies : cProValBase, IWarningSource, IHasCashflow
	{
		#region Queued nodes
		/// <summary>
		/// Every node in this region is a plain auto-property with public get and set and no
		/// validation, so each is null until something assigns it and can be replaced at any time.
		/// Many totals also have separate per-unit, per-person and percent-of-TSC or MSV nodes
		/// rather than sharing one node.
		/// </summary>
		public QueueNode QueueNode_CalculateTotalResSoldEquity { get; set; }
		public QueueNode QueueNode_CalculateTotalResUnsoldEquity { get; set; }
		public QueueNode QueueNode_CalculateTotalInitComSales { get; set; }
		public QueueNode QueueNode_CalculateTotalInitialSales { get; set; }
		public QueueNode QueueNode_CalculateTotalInitialSalesPerUnit { get; set; }
		public QueueNode QueueNode_CalculateTotalInitialSalesPerPerson { get; set; }
		public QueueNode QueueNode_CalculateTotalInitialSalesPcTSC{ get; set; }
		public QueueNode QueueNode_CalculateTotalInitialSalesPcMSV{ get; set; }
		public QueueNode QueueNode_CalculateTotalAcqCost { get; set; }
		public QueueNode QueueNode_CalculateTotalWksCost { get; set; }
		public QueueNode QueueNode_CalculateTotalFeesCost { get; set; }
		public QueueNode QueueNode_CalculateTotalOtherCosts { get; set; }
		public QueueNode QueueNode_CalculateAffordabilityPerWeek { get; set; }
		public QueueNode QueueNode_CalculateCostRentPerWeekExServiceCosts2 { get; set; }
		public QueueNode QueueNode_RecalculateCalculateSiteAreaCosts { get; set; }
		public QueueNode QueueNode_CalculateEachNetPresentValue { get; set; }
		public QueueNode QueueNode_CalculateYear1NetIncome { get; set; }
		public QueueNode QueueNode_CalculateCostRentPerNetFloorAreaExServiceCosts { get; set; }
		public QueueNode QueueNode_CalculateCostRentPerNetFloorAreaIncServiceCosts { get; set; }
		public QueueNode QueueNode_CalculateResidentialCostRent { get; set; }
		public QueueNode QueueNode_CalculateUnsoldEquityShare { get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueOfNetRent { get; set; }
		public QueueNode QueueNode_CalculateYear1OpeningLoan { get; set; }
		public QueueNode QueueNode_CalculateIsPhased { get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueOfNetRentMinusLoan { get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueOfNetRentPlusCapValMinusLoan { get; set; }
		public QueueNode QueueNode_CalculateTotalNetPresentValue { get; set; }
		public QueueNode QueueNode_CalculateResidualLandValueFromRentAndGrant { get; set; }
		public QueueNode QueueNode_CalculateSubsidyTotal { get; set; }
		public QueueNode QueueNode_CalculateSubsidyPerResidentialUnit { get; set; }
		public QueueNode QueueNode_CalculateResidentialUnits { get; set; }
		public QueueNode QueueNode_CalculateSubsidyPerResidentialPerson { get; set; }
		public QueueNode QueueNode_CalculateSubsidyPercentOfResidentialTotalSchemeCost { get; set; }
		public QueueNode QueueNode_CalculateResidentialTotalSchemeCost { get; set; }
		public QueueNode QueueNode_CalculateReceiptsFromInitialSalesPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateReceiptsFromInitialSalesPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateLoanAdjustmentPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateLoanAdjustmentPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateLoanAdjustmentPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateRSLCapitalContributionPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateRSLCapitalContributionPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateRSLCapitalContributionPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateNetLoan{ get; set; }
		public QueueNode QueueNode_CalculateNetLoanPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateNetLoanPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateNetLoanPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateTotalRSLFunding{ get; set; }
		public QueueNode QueueNode_CalculateTotalRSLFundingPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateTotalRSLFundingPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateTotalRSLFundingPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateSubsidyPercentPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateSubsidyByPercentPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateSubsidyByPercentAsPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateTotalSpendInTSCAvailablePerUnit{ get; set; }
		public QueueNode QueueNode_CalculateDevelopmentSubsidyPercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateDevelopmentSubsidyPercentOfMSV{ get; set; }
		public QueueNode QueueNode_CalculateRSLCapitalContributionAtYear1PercentOfTSC{ get; set; }
		public QueueNode QueueNode_CalculateRSLCapitalContributionAtYear1PercentOfMSV{ get; set; }
		public QueueNode QueueNode_CalculateNetLoanBeforeSales{ get; set; }
		public QueueNode QueueNode_CalculateDeferredSales { get; set; }
		public QueueNode QueueNode_CalculateNetLoanBeforeSalesPercentOfTsc{ get; set; }
		public QueueNode QueueNode_CalculateNetLoanBeforeSalesPercentOfMsv{ get; set; }
		public QueueNode QueueNode_CalculateNPVOfNetRentOnly{ get; set; }
		public QueueNode QueueNode_CalculateMsvAsPercentOfNetLoan{ get; set; }
		public QueueNode QueueNode_CalculateNPVOfNetRentAsPercentOfNetLoan{ get; set; }
		public QueueNode QueueNode_CalculateUserSpecValueAsPercentOfNetLoan{ get; set; }
		public QueueNode QueueNode_CalculateAffordableLoanOnRent{ get; set; }
		public QueueNode QueueNode_CalculateAffordableLoanOnNPV{ get; set; }
		public QueueNode QueueNode_CalculateAffordableLoanOnUserSpecValue{ get; set; }
		public QueueNode QueueNode_CalculateLatLongXY{ get; set; }
		public QueueNode QueueNode_CalculateAddressFromOS{ get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueAtSchemeCompletion{ get; set; }
        public QueueNode QueueNode_CalculateNpvCapitalReceipts { get; set; }
		public QueueNode QueueNode_CalculateTotalNetPresentValueAtSchemeCompletition{ get; set; }
		public QueueNode QueueNode_CalculateTotalNetPresentValueAtLandAcquisitionDate{ get; set; }
		public QueueNode QueueNode_CalculateNPVPercentTSC{ get; set; }
		public QueueNode QueueNode_CalculateNPVPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateNPVPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateNumberOfRentedUnits{ get; set; }
		public QueueNode QueueNode_CalculateNumberOfPersonsInRentedUnits{ get; set; }
		public QueueNode QueueNode_CalculateTotalRentedNPV{ get; set; }
		public QueueNode QueueNode_CalculateNPVPerRentedUnit{ get; set; }
		public QueueNode QueueNode_CalculateNPVPerPersonInRentedUnits{ get; set; }
		public QueueNode QueueNode_CalculateTotalResidentialSchemeCost{ get; set; }
		public QueueNode QueueNode_CalculateTotalResidentialUnits{ get; set; }
		public QueueNode QueueNode_CalculateTotalCommercialUnits{ get; set; }
		public QueueNode QueueNode_CalculateTotalResidentialMSV{ get; set; }
		public QueueNode QueueNode_CalculateNetPresentValue{ get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueAppraisalPerUnit{ get; set; }
		public QueueNode QueueNode_CalculateNetPresentValueAppraisalPerPerson{ get; set; }
		public QueueNode QueueNode_CalculateMarketRent{ get; set; }
		public QueueNode QueueNode_CalculateAllocatedSubsidy{ get; set; }
		public QueueNode QueueNode_CalculateAllocatedAcquisitionCost{ get; set; }
		public QueueNode QueueNode_CalculateAllocatedWorksCost{ get; set; }
		public QueueNode QueueNode_CalculateAllocatedFeesCost{ get; set; }
		public QueueNode QueueNode_CalculateAllocatedOtherCost{ get; set; }
		public QueueNode QueueNode_CalculateUnitGrantValRcvd{ get; set; }
		public QueueNode QueueNode_CalculateTargetRent{ get; set; }
		public QueueNode QueueNode_CalculateRentCap {get;set;}
        public QueueNode QueueNode_TriggerLTCFCalculation {get;set;}
        public QueueNode QueueNode_TriggerCombinedCashflowCalculation {get;set;}
		public QueueNode QueueNode_CalculateNPVOfReceipts {get;set;}
		public QueueNode QueueNode_CalculateUsedProductTypes {get;set;}

		public QueueNode QueueNode_CalculateUsedFundingSources {get;set;}

		public QueueNode QueueNode_CalculateSoldOn {get;set;}

		public QueueNode QueueNode_CalculateActualSales {get;set;}

       public QueueNode QueueNode_CalculateYear1GrossCommercialRent {get;set;}
        public QueueNode QueueNode_BaseRateChanged { get; set; }
        public QueueNode QueueNode_TriggerBaseRate { get; set; }
        public QueueNode QueueNode_CalculateAllocatedLoanAdjustmentExcludingAcqCost { get; set; }
        public QueueNode QueueNode_CalculateTotalLoan { get; set; }
        public QueueNode QueueNode_CalculateDiscountedTotalLoan { get; set; }
        public QueueNode QueueNode_CalculateTotalLoanPerUnit { get; set; }
        public QueueNode QueueNode_CalculateTotalLoanPerPersons { get; set; }
        public QueueNode QueueNode_CalculateUnitTotalInterestCost { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPerUnit { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPerPerson { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPcMSV { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPcTSC { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPerM2 { get; set; }
        public QueueNode QueueNode_CalculateTotalInterestPcHabRoom { get; set; }
        public QueueNode QueueNode_OnLoanRateChange { get; set; }
        public QueueNode QueueNode_CalculateTotalSubsidy { get; set; }
        public QueueNode QueueNode_CalculateTotalSubsidyPerUnit { get; set; }
        public QueueNode QueueNode_CalculateTotalSubsidyPerPerson { get; set; }
        public QueueNode QueueNode_CalculateTotalSubsidyPerM2 { get; set; }
        public QueueNode QueueNode_CalculateTotalSubsidyPerTSC { get; set; }
        public QueueNode QueueNode_CalculateTotalUnitSubsidy { get; set; }
        public QueueNode QueueNode_CalculateUnitAllowances { get; set; }
        public QueueNode QueueNode_CalculateTotalRentAllowanceYear1 { get; set; }
        public QueueNode QueueNode_CalculateLandDiscountValue { get; set; }
        public QueueNode QueueNode_CalculateLandDiscountValuePcAcqCost { get; set; }
        public QueueNode QueueNode_CalculateYearXNetRent { get; set; }
        public QueueNode QueueNode_CalculateYearXNetRentPcMSV { get; set; }
        public QueueNode QueueNode_CalculateYearXNetRentPcTSC { get; set; }
        public QueueNode QueueNode_CalculateYearXNetRentPcAcqCost { get; set; }
        public QueueNode QueueNode_CalculateYearXGrossRent { get; set; }
        public QueueNode QueueNode_CalculateYearXGrossRentPcMSV { get; set; }
        public QueueNode QueueNode_CalculateYearXGrossRentPcTSC { get; set; }
        public QueueNode QueueNode_CalculateYearXGrossRentPcAcqCost { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentPcMSV { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentPcTSC { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentPcAcqCost { get; set; }
        public QueueNode QueueNode_CalculateYear1NetRentPcMSV { get; set; }
        public QueueNode QueueNode_CalculateYear1NetRentPcTSC { get; set; }
        public QueueNode QueueNode_CalculateYear1NetRentPcAcqCost { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentPlusServiceCharges { get; set; }
        public QueueNode QueueNode_CalculateYear1NetRent { get; set; }
        public QueueNode QueueNode_CalculateResRentPerWeek { get; set; }
        public QueueNode QueueNode_CalculateYear1NetRent5218 { get; set; }
        public QueueNode QueueNode_CalculateCapitalisedGroundRent { get; set; }
        public QueueNode QueueNode_CalculateYear1ManAndMaint { get; set; }
        public QueueNode QueueNode_CalculateYear1Allowances { get; set; }
        public QueueNode QueueNode_CalculateYear1CostRentExServiceCost { get; set; }
        public QueueNode QueueNode_CalculateCostRentPerWeekExServiceCosts { get; set; }
        public QueueNode QueueNode_CalculateServiceCostPW { get; set; }
        public QueueNode QueueNode_CalculateResidentialCostRentPerMonth { get; set; }
        public QueueNode QueueNode_CalculateResidentialCostRentPerWeek2 { get; set; }
        public QueueNode QueueNode_CalculateTotalYear1Allowances { get; set; }
        public QueueNode QueueNode_CalculateTotalIncome { get; set; }
        public QueueNode QueueNode_CalculateTotalIncomePerUnit { get; set; }
        public QueueNode QueueNode_CalculateTotalIncomePerPerson { get; set; }
        public QueueNode QueueNode_CalculateInflatedMarketRent { get; set; }
        public QueueNode QueueNode_CalculateRentList { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRent { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentResidential { get; set; }
        public QueueNode QueueNode_CalculateYear1GrossRentCommercial { get; set; }
        public QueueNode QueueNode_CalculateTotalPersons { get; set; }
        public QueueNode QueueNode_CalculateTotalHabRooms { get; set; }
        public QueueNode QueueNode_CalculateTotalMarketSalesValue { get; set; }
        public QueueNode QueueNode_CalculateGrossArea { get; set; }
        public QueueNode QueueNode_CalculateLongTermCashflowStart { get; set; }
        public QueueNode QueueNode_CalculateLongTermCashflowEnd { get; set; }
        public QueueNode QueueNode_CalculateGrossComFloorArea { get; set; }
        public QueueNode QueueNode_CalculateGrossResFloorArea { get; set; }
        public QueueNode QueueNode_CalculateIRR { get; set; }
        public QueueNode QueueNode_CalculatePeakCumulativeDebt { get; set; }
        public QueueNode QueueNode_CalculatePeakCumulativeDebtYear { get; set; }
        public QueueNode QueueNode_CalculateRatioTotalSchemeCostDividedByTotalMarketSalesValue { get; set; }
        public QueueNode QueueNode_CalculatePeakLoanYear { get; set; }
        public QueueNode QueueNode_CalculateRevenueFirstExceedsCosts { get; set; }
        public QueueNode QueueNode_CalculateRevenueFirstExceedsCostsYear { get; set; }
        public QueueNode QueueNode_CalculateLoanRepaidBy { get; set; }
        public QueueNode QueueNode_CalculateDiscountPeriod { get; set; }
        public QueueNode QueueNode_CalculateCumulativeSurplusYear { get; set; }
        public QueueNode QueueNode_CalculateCumulativeSurplus { get; set; }
        public QueueNode QueueNode_CalculateCumulativeDeficit { get; set; }
        public QueueNode QueueNode_CalculateCumulativeSurplusPerUnit { get; set; }
        public QueueNode QueueNode_CalculateCumulativeSurplusPerPerson { get; set; }
        public QueueNode QueueNode_CalculateTotalSetAsideReceipts { get; set; }
        public QueueNode QueueNode_CalculateCapNetRevenueDeficit { get; set; }
        public QueueNode QueueNode_CalculateCapNetRevenueDeficitPerUnit { get; set; }
        public QueueNode QueueNode_CalculateCapNetRevenueDeficitPerPerson { get; set; }
        public QueueNode QueueNode_CalculateTargetInterestCoverFirstMetYear { get; set; }
        public QueueNode QueueNode_CalculateMaxAnnualDeficitPerRentedUnit { get; set; }
        public QueueNode QueueNode_CalculateMaxAnnualDeficitPerPersonInRentedUnits { get; set; }
        public QueueNode QueueNode_CalculateNPV { get; set; }
        public QueueNode QueueNode_CalculateNPVatFirstHandover { get; set; }
        public QueueNode QueueNode_CalculateUnitDevCashClosingBalance { get; set; }
        public QueueNode QueueNode_CheckResRentPerWeek { get; set; }
        public QueueNode QueueNode_CalculateBRMA { get; set; }
        public QueueNode QueueNode_CalculateBRMAObject { get; set; }
        public QueueNode QueueNode_CalculateLoanRepaymentDate { get; set; }
        public QueueNode QueueNode_CalculateCommercialRentWeekM2PerYear { get; set; }
        public QueueNode QueueNode_CalculateCommercialRentWeekFt2PerYear { get; set; }
        public QueueNode QueueNode_CalculateNpvOfDevelopment { get; set; }
        public QueueNode QueueNode_CalculateActualOnCosts { get; set; }
        public QueueNode QueueNode_CalculateNPVOfStaircasing { get; set; }
        public QueueNode QueueNode_DevelopmentCostsOccurAtStartOfMonthChanged { get; set; }


        #endregion

        /// <summary>
        /// ActionTracker is kept out of both XML and JSON output, and its internal setter means
        /// only code in this assembly can attach a cUndoRedo instance to the appraisal.
        /// </summary>
        [XmlIgnore]
		[JsonIgnore]
		[PropID(6845)]
		public cUndoRedo ActionTracker { get; internal set; }

		/// <summary>
		/// Builds pools named "save thread", "saver thread" and "appraisal calculators". The method
		/// is virtual, so a derived appraisal can replace or extend this setup. Each call creates
		/// new JobPool objects and assigns them over whatever the fields held before, so a second
		/// call drops the earlier pool references.
		/// </summary>
		public virtual void StartWorkers()
		{
			// When JobPool.Disable is true nothing is created, so savePool, saverPool and jobPool
			// keep their previous values, which are null for reference fields never assigned.
			if (!JobPool.Disable)
			{
				// Both save pools pass 1 as the second argument and false as the third. The
				// calculator pool below passes 8 and leaves any third argument at its default. The
				// values go unchanged to the JobPool constructor.
				savePool = new JobPool("save thread", 1, false);
				saverPool = new JobPool("saver thread", 1, false);
				jobPool = new JobPool("appraisal calculators", 8);
			}
		}


		/// <summary>
		/// Can be used to ask the appraisal what ProductTypes are allowed within it.
		/// This can be used to populate drop downs etc
		/// </summary>
		[XmlIgnore]
        [JsonIgnore]
		public IEnumerable<IProductType> AllowedProductTypes
		{
			// The getter returns a LINQ query rather than a list, so no filtering happens until
			// the result is enumerated.
			get 
			{
				// Each new enumeration re-reads AllProductData and each product's ptIsVisible, so
				// visibility changes show up without rebuilding anything. An entry whose key is
				// null, empty or only whitespace is dropped even if visible. Only the Value of
				// each remaining pair is returned, in the order AllProductData enumerates.
				return from product in cProValBase.AllProductData
				       where !string.IsNullOrWhiteSpace(product.Key) && product.Value.ptIsVisible
				       select product.Value;
			}
		}

		[XmlIgnore]
        [JsonIgnore]
		public IEnumerable<string> TCIBuildTypes
		{
			get
			{
				// The list is built lazily on first read and cached in _tciBuildTypes, so later
				// reads return the same instance. On-costs added to AllTCIOnCosts after the first
				// read are not picked up unless the field is reset to null.
				if (_tciBuildTypes == null)
				{
					_tciBuildTypes = new List<string>();

					// "Custom" is always the first entry, ahead of every on-cost name. Because of
					// the duplicate check below, an on-cost whose name is exactly "Custom" is then
					// skipped.
					_tciBuildTypes.Add("Custom");

					// Sorting by tocOrder fixes the output order. OrderBy is a stable sort, so
					// costs with equal tocOrder keep the order in which AllTCIOnCosts.Values
					// yields them.
					foreach (var cost in AllTCIOnCosts.Values.OrderBy(cost => cost.tocOrder))
					{
						// Only on-costs whose build category is null, empty or whitespace count as
						// build types, and a name already present is not added again. Example: A
						// (order 2, no category), B (order 1, no category), C (order 3, category
						// set) and a second A (order 4, no category) give Custom, B, A.
						if (string.IsNullOrWhiteSpace(cost.tocBuildCategory) && !_tciBuildTypes.Contains(cost.tocName))
						{
							_tciBuildTypes.Add(cost.tocName);
						} 
					}
				}
				return _tciBuildTypes;
			}
		}

		[XmlIgnore]
        [JsonIgnore]
		public IEnumerable<string> TCISupplementaryOnCosts
		{
			get
			{
				// This uses the same lazy pattern as TCIBuildTypes: the list is filled once,
				// cached in _tciSupplementaryOnCosts, and returned as the same instance on later
				// reads.
				if (_tciSupplementaryOnCosts == null)
				{
					_tciSupplementaryOnCosts = new List<string>();

					// String.Empty goes in first, so the list always begins with a blank entry. An
					// on-cost with an empty name would then count as a duplicate and be left out.
					_tciSupplementaryOnCosts.Add(String.Empty);

					foreach (var cost in AllTCIOnCosts.Values.OrderBy(cost => cost.tocOrder))
					{
						// The test here is on tocCostGroup instead of build category. Only
						// on-costs whose nullable cost group has no value are listed, so a cost
						// with no group and no build category appears both here and in
						// TCIBuildTypes. Order again follows tocOrder, and repeated names appear
						// once.
						if (!cost.tocCostGroup.HasValue && !_tciSupplementaryOnCosts.Contains(cost.tocName))
						{
							_tciSupplementaryOnCosts.Add(cost.tocName);
						}
					}
				}
				return _tciSupplementaryOnCosts;
			}
		}

		/// <summary>
		/// This is a stored auto-property, not computed from AllowedProductTypes, so the two can
		/// differ. It is excluded from XML and JSON and can only be assigned from within this
		/// assembly.
		/// </summary>
		[PropID(5702)]
		[XmlIgnore]
        [JsonIgnore]
		public ThreadSafeLinkedList<string> AllowedProductTypeNames { get; internal set; }

		#region Life Cycle Costs

		/// <summary>
		/// A fresh list is built on every read with no caching, so edits to the returned list never
		/// reach AllLifeCycleCostData. Entries keep the enumeration order of Values, and duplicates
		/// are kept.
		/// </summary>
		public List<string> AllLifeCycleCosts
		{
			get
			{
				var list = new List<string>();
				// The foreach casts each value to ILifeCycleCost, so a value of another type would
				// throw InvalidCastException here.
				foreach (ILifeCycleCost cost in AllLifeCycleCostData.Values)
				{
					// Each entry is the cost's ToString() result with leading and trailing
					// whitespace removed. Names differing only in surrounding spaces therefore
					// become equal strings in the list.
					list.Add(cost.ToString().Trim());
				}
				return list;
			}
        }

        #endregion

        /// <summary>
        /// IsReadOnly is left out of XML and JSON output, and its internal setter means only this
        /// assembly can replace the Answer&lt;Boolean&gt; instance.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(5305)]
		public Answer<Boolean> IsReadOnly { get; internal set; }

        /// <summary>
        /// Unlike IsReadOnly, ID has no XmlIgnore or JsonIgnore. KeyID and IgnoreDefault mark it
        /// for code that reads those attributes, and only this assembly can assign it.
        /// </summary>
        [IgnoreDefault]
		[KeyID]
		[PropID(5304)]
		public AnswerLight<Guid> ID { get; internal set; }
        
        /// <summary>
        /// Tracker also has no ignore attributes. Its plain auto-accessors mean it holds whatever
        /// cTracker was last assigned, or null if none was.
        /// </summary>
        [PropID(5308)]
		public cTracker Tracker
		{
			get;
			internal set;
		}

		/// <summary>
		/// Returns the Guid held by ID through its GetValue method. ID must already be assigned,
		/// because calling GetValue on a null ID throws NullReferenceException.
		/// </summary>
		public Guid GetID()
		{
			return ID.GetValue();
		}

		/// <summary>
		/// Likewise returns the current value of SchemeName through GetValue. SchemeName must be
		/// set before this is called, or the call throws NullReferenceException.
		/// </summary>
		public string GetSchemeName()
		{
			return SchemeName.GetValue();
		}

	}

}
