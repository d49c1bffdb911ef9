/*
 * Drives a full recalculation of the business appraisal by running fixed sequences of scheme-level
 * and per-unit calculations. RunAllCalculations computes the allocated costs and subsidy,
 * refreshes each unit type's grant total, then runs PhaseSetup followed by Phase1 to Phase5. The
 * private phase methods (setup, sales, receipts, costs with its acquisition, works, fees and other
 * parts, subsidy, rent, development cashflow, NPV and product results) are ordered lists of calls.
 * Several of them run a per-unit step before the scheme-level figures that follow it, so the order
 * of calls inside each phase matters. RunAllUnits runs a per-unit action either one unit at a time
 * or concurrently, depending on UseParallelUnitExecution.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Interfaces;
using DRABETRO.BL.Core;
using ProValCashflow;

namespace  ProValLS.BusinessRules
{
    /// <summary>
    /// Summary description for cBusinessAppraisal.
    /// </summary>
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal, IHaveAppraisal, ICalculator, ISerializable
    {        
        /// <summary>
        /// Auto-properties, one QueueNode slot per named calculation; each holds null until
        /// something assigns it.
        /// </summary>
        public QueueNode QueueNode_CalculateTotalAcqAndWksCostPcUnit       { get; set; }
        public QueueNode QueueNode_CalculateTotalAcqAndWksCostPcTsc        { get; set; }
        public QueueNode QueueNode_CalculateTotalAcqAndWorks       { get; set; }
        public QueueNode QueueNode_CalculateAcquisitionAndWorksPerNetFloorArea        { get; set; }
        public QueueNode QueueNode_CalculateDevCashflowIsComplete        { get; set; }
        public QueueNode QueueNode_RecalculateCalculateAreaCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePersonCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculateHabRoomCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculateBedroomCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentAcqAndWksCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentAcqCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentWksCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentFeesCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentTscCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculatePercentMsvCosts        { get; set; }
        public QueueNode QueueNode_RecalculateCalculateProductCosts        { get; set; }
        public QueueNode QueueNode_RecalculateAreaCosts        { get; set; }
        public QueueNode QueueNode_OnUnitsChanged        { get; set; }
        public QueueNode QueueNode_CashflowStartDateChanged        { get; set; }
        public QueueNode QueueNode_OnTotalSubsidyChanged        { get; set; }
        public QueueNode QueueNode_UpdateInflationBaseYears        { get; set; }
        public QueueNode QueueNode_TargetInterestCoverChanged        { get; set; }
        public QueueNode QueueNode_InflationBaseYearsChanged        { get; set; }
        public QueueNode QueueNode_CalculateNPVRanks        { get; set; }
        public QueueNode QueueNode_CalculateRLVRanks        { get; set; }
        public QueueNode QueueNode_CalculateIRRRanks        { get; set; }
        public QueueNode QueueNode_CalculateSumAllInterestWeights        { get; set; }
        public QueueNode QueueNode_CalculateTotalUnitInterest        { get; set; }
        public QueueNode QueueNode_FirstHandoverDateChanged        { get; set; }
        public QueueNode QueueNode_CalculateSalesMilestones        { get; set; }
        public QueueNode QueueNode_CalculateHandOverDate        { get; set; }
        public QueueNode QueueNode_CalculateNoCrossSubsidy        { get; set; }
        public QueueNode QueueNode_BuildLocalAuthorities        { get; set; }
        public QueueNode QueueNode_CalculateLocalAuthority        { get; set; }
        public QueueNode QueueNode_CalculateLocalAuthorityName        { get; set; }
        public QueueNode QueueNode_CalculateUseUnitFees        { get; set; }
        public QueueNode QueueNode_CalculateUnitFeesCost_GrossTotal        { get; set; }
        public QueueNode QueueNode_CalculateUseFeesAssumption        { get; set; }
        public QueueNode QueueNode_CalculateAnalyseFees        { get; set; }
        public QueueNode QueueNode_AnalyseFeesChanged        { get; set; }
        public QueueNode QueueNode_RecalculateFeesTotals        { get; set; }
        public QueueNode QueueNode_CalculateSubTotalAcquisitionCosts_GrossTotal        { get; set; }
        public QueueNode QueueNode_CalculateAllocatedAcqCostsDelta        { get; set; }
        public QueueNode QueueNode_CalculateSubTotalAcquisitionCosts_Total        { get; set; }
        public QueueNode QueueNode_CalculateSubTotalAcquisitionCosts_Inflated        { get; set; }
        public QueueNode QueueNode_CalculateSubTotalAcquisitionCosts_VatAmount        { get; set; }
        public QueueNode QueueNode_CalculateUnitTotalAcquisitionCosts_GrossTotal        { get; set; }
        public QueueNode QueueNode_CalculateUnitTotalAcquisitionCosts_Total        { get; set; }

    /// <summary>
    /// Entry point for a full recalculation. The five allocation steps run before anything else,
    /// with CalculateAllocatedSubsidy last among them. Then every entry in UnitTypes gets its grant
    /// total, and only after that do PhaseSetup and Phase1 to Phase5 run, in that fixed order.
    /// UnitTypes is iterated here, while the per-unit phase work elsewhere goes through AllUnits or
    /// ValidUnits.
    /// </summary>
    public void RunAllCalculations()
        {
            CalculateAllocatedAcquisitionCost();
            CalculateAllocatedWorksCost();
            CalculateAllocatedFeesCost();
            CalculateAllocatedOtherCost();
            CalculateAllocatedSubsidy();

            // A plain serial loop rather than RunAllUnits, so grant totals are computed on the
            // calling thread whatever UseParallelUnitExecution says.
            foreach (cUnitType unit in UnitTypes)
            {
                unit.CalculateUnitGrantTotal();
            }

            // PhaseSetup precedes the numbered phases, so the milestone dates and scheme totals it
            // computes are in place before Phase1 starts.
            PhaseSetup();
            Phase1();
            Phase2();
            Phase3();
            Phase4();
            Phase5();
        }

        /// <summary>
        /// Dispatches one per-unit action over AllUnits, in parallel when UseParallelUnitExecution
        /// is true and in series otherwise. In parallel mode the calls overlap in time on
        /// thread-pool threads and the order in which units finish is not fixed. The flag is read
        /// once per call, so changing it during a run does not affect that run.
        /// </summary>
        private void RunAllUnits(Action<cUnitType> action)
        {
            if (UseParallelUnitExecution)
            {
                RunAllUnitsInParallel(action);
                return;
            }

            RunAllUnitsInSeries(action);
        }

        /// <summary>
        /// Runs the action on each unit in AllUnits order on the calling thread. An exception from
        /// one unit ends the loop, leaving later units unprocessed.
        /// </summary>
        private void RunAllUnitsInSeries(Action<cUnitType> action)
        {
            foreach (var unit in AllUnits)
            {
                action(unit);
            }
        }

        /// <summary>
        /// Starts one thread-pool task per unit and blocks until all of them finish. With an empty
        /// AllUnits, WaitAll receives an empty array and returns at once.
        /// </summary>
        private void RunAllUnitsInParallel(Action<cUnitType> action)
        {
            List<Task> tasks = new List<Task>();

            foreach (var unit in AllUnits)
            {
                // Since C# 5 the foreach variable is fresh on each iteration, so each lambda
                // captures its own unit rather than the last one.
                tasks.Add(Task.Run(() => action(unit)));
            }

            // If any action throws, WaitAll still waits for the other tasks and then throws an
            // AggregateException holding every failure, unlike the serial path, which stops at the
            // first one.
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Prepares the scheme before sales, receipts and costs. It reapplies the cashflow start
        /// date, rebuilds the development milestones and runs each unit's own setup. Only then does
        /// it derive the scheme totals, margins, dates and areas, so all of those come after the
        /// unit setup.
        /// </summary>
        private void PhaseSetup()
        {
            CashflowStartDateChanged();
            CleanUpSpreadingResetFlags();
            
            // Milestone steps run in this order: formulae are split, dates are updated, dates and
            // months are computed, and only then is the cashflow end date updated.
            DevCashflow.Milestones.SplitAllFormulae();
            DevCashflow.Milestones.UpdateDates();
            DevCashflow.Milestones.ComputeDatesAndMonths();
            DevCashflow.Milestones.UpdateCashflowEndDate();


            // Unit set-up 
            RunAllUnits((unit) =>
             {
                 unit.PhaseSetup();
             });

            // ********** Scheme Setup ***********
            CalculateUsedProductTypes();
            // Scheme-level setup. The square-metre gross areas here and the net areas further down
            // come before the square-foot variants.
            CalculateTotalPersons();
            CalculateTotalHabRooms();
            CalculateTotalMarketSalesValue();
            CalculateGrossArea();
            CalculateGrossComFloorArea();
            CalculateGrossResFloorArea();
            CalculateResidentialUnits();
            CalculateResRentInflationMargin();
            CalculateComRentInflationMargin();
            CalculateGroundRentInflationMargin();
            CalculateOtherIncomeInflationMargin();
            CalculateServicesInflationMargin();
            CalculateResMsvMargin();
            CalculateComMsvMargin();
            CalculateManagementMargin();
            CalculateMaintenanceMargin();
            CalculateReinstatementMargin();
            CalculateOtherAllowanceMargin();
            CalculateMajorRepairsMargin();
            // All the inflation and cost margins above are computed before BaseRateChanged,
            // ClearRentLists and CalculateEffectiveRates.
            BaseRateChanged();
            ClearRentLists();
            CalculateEffectiveRates();
            
            // The handover date is computed before the long-term cashflow start and end and before
            // the unit handover date further down.
            CalculateHandOverDate();
            CalculateLongTermCashflowStart();
            CalculateLongTermCashflowEnd();
            CalculateIsScotland();
            CalculateLocalAuthority();
            CalculateLocalAuthorityName();
            CalculateNumberOfRentedUnits();
            CalculateNumberOfPersonsInRentedUnits();
            CalculateTotalResidentialUnits();
            CalculateTotalCommercialUnits();
            CalculateTotalResidentialMSV();
            CalculateUnitHandoverDate();
            CalculateFinancialYearStartMonth();
            CalculateFinancialYearEndMonth();
            CalculateDiscountRates();
            CalculateNetFloorAreaM2();
            CalculateNetResFloorArea();
            CalculateNetComFloorArea();
            CalculateSumUnits();
            CalculateAdditionalResFloorArea();
            CalculateAdditionalComFloorArea();
            // The square-foot areas follow their square-metre counterparts computed earlier in
            // this method.
            CalculateGrossResFloorAreaFT2();
            CalculateGrossComFloorAreaFT2();
            CalculateGrossAreaFT2();
            // The additional-area total comes first, then its percentage forms.
            CalculateTotalUnitsAdditionalArea();
            CalculateTotalUnitsAdditionalAreaPercent();
            CalculateAdditionalAreaPercent();
            CalculateTotalBedrooms();
            CalculateResidentialRentHabRooms();
            CalculateResidentialSaleHabRooms();
            CalculateOtherHabRooms();
            CalculateResidentialMarketSalesValue();
            CalculateCommercialMarketSalesValue();
            CalculateSchemeAddress();
        }

        /// <summary>
        /// Sales phase. Per-unit sales run first. The scheme-level steps that follow cover
        /// milestones, sold and unsold equity, and initial-sales totals with their per-unit,
        /// per-person, %TSC and %MSV ratios.
        /// </summary>
        private void PhaseSales()
        {
            // Unit level sales 
            RunAllUnits((unit) =>
             {
                 unit.PhaseSales();
             });

            // scheme level sales (cashflow write)
            CalculateSalesMilestones();
            // Sales milestones are calculated before the sold-on and actual sales figures.
            CalculateSoldOn();
            CalculateActualSales();
            CalculateUnsoldEquityShare();  
            CalculateTotalResSoldEquity();
            CalculateTotalResUnsoldEquity();
            CalculateTotalInitComSales();
            // Total initial sales is computed before its per-unit, per-person and percentage
            // ratios.
            CalculateTotalInitialSales();
            CalculateTotalMonth1Sales();
            CalculateTotalInitialSalesPerUnit();
            CalculateTotalInitialSalesPerPerson();
            CalculateTotalInitialSalesPcTSC();
            CalculateTotalInitialSalesPcMSV();

            // Milestone dates and months are computed again after the sales milestones above, as
            // they are in PhaseSetup.
            DevCashflow.Milestones.ComputeDatesAndMonths();
        }

        /// <summary>
        /// Receipts phase. Equity share lists are reset and each unit builds its receipt lists and
        /// NPVs. The scheme-level loan adjustment, capital contribution and receipt NPV come after
        /// that.
        /// </summary>
        private void PhaseReceipts()
        {
            // Unit level receipts
            foreach (cUnitType u in ValidUnits )
                u.ResetEquityShareList();
            // The reset loop above covers only ValidUnits, runs serially and finishes before this
            // block starts; this block runs over AllUnits through RunAllUnits.
            RunAllUnits((unit) =>
            {
                // Within each unit, the capital receipt lists are built before the NPV values at
                // first handover and the sinking fund NPV.
                unit.CalculateCapitalReceiptList();
                unit.CalculateOtherCapitalReceiptsList();
                unit.CalculateNPVAssetValueAtFH();
                unit.CalculateNPVCapReceiptsAtFH();
                unit.CalculateNPVSinkingFund();
            });


            // scheme level receipts
            CalculateLoanAdjustmentAmount();
            CalculateCapitalContribution();
            CalculateNPVOfReceipts();
            CalculateAllocatedLoanAdjustmentExcludingAcqCost();
            CalculateCapitalReceiptAmountReceived();
        }

        /// <summary>
        /// Costs phase. The base rate comes first, then acquisition and works, then per-unit totals
        /// that combine the two. Fees, other costs and finally the cashflow cost update follow.
        /// </summary>
        private void PhaseCosts()
        {
            CalculateBaseRate();
            PhaseAcquisition();
            PhaseWorks(); // called after because of TSC that acq goes through TSC formula so rates need to be ready to feed TSC
            // Runs after both the acquisition and works phases, so each unit's combined total and
            // its inflation-based total are computed after both cost groups.
            RunAllUnits((unit) =>
            {
                unit.CalculateTotalAcqWksCost();
                unit.CalculateCostTotalIfUsingInflation();
            });
            // The scheme total excluding VAT follows the per-unit totals.
            CalculateTotalAcqAndWorksExVat();
            PhaseFees();
            PhaseOther();
            // Cashflow costs are updated last, after all four cost groups.
            UpdateCashflowCosts();
        }

        /// <summary>
        /// Acquisition costs. Allocation runs first, then per-cost figures for each business
        /// acquisition cost and each unit's acquisition phase. Sub, unit and grand totals follow,
        /// then the ratios and the land discount.
        /// </summary>
        private void PhaseAcquisition()
        {
            CalculateAllocatedAcquisitionCost();
            foreach (cAcquisitionCost cost in BusinessAcquisitionCosts)
            {
                // The per-cost steps run as total, inflation base year end, VAT and inflated
                // applied total, with the gross total last.
                cost.CalculateTotal();
                cost.CalculateInflationBaseYearEnd();
                cost.CalculateVatAmount();
                cost.CalculateInflatedAppliedTotal();
                cost.CalculateGrossTotal();
            }
            RunAllUnits((unit) =>
            {
                unit.PhaseAcquisition();
            });
            // The gross subtotal comes before the second allocation call; allocation also runs at
            // the start of this phase. Totals then roll up from sub total to unit total to grand
            // total, each in gross, total, inflated, VAT order.
            CalculateSubTotalAcquisitionCosts_GrossTotal();
            CalculateAllocatedAcquisitionCost();
            CalculateSubTotalAcquisitionCosts_Total();
            CalculateSubTotalAcquisitionCosts_Inflated();
            CalculateSubTotalAcquisitionCosts_VatAmount();
            CalculateUnitTotalAcquisitionCosts_GrossTotal();
            CalculateUnitTotalAcquisitionCosts_Total();
            CalculateUnitTotalAcquisitionCosts_Inflated();
            CalculateUnitTotalAcquisitionCosts_VatAmount();
            CalculateGrandTotalAcquisitionCosts_GrossTotal();
            CalculateGrandTotalAcquisitionCosts_Total();
            CalculateGrandTotalAcquisitionCosts_Inflated();
            CalculateGrandTotalAcquisitionCosts_VatAmount();
            // Total acquisition cost is computed before its per-unit, per-person, %MSV, per-m2 and
            // per-habitable-room ratios, and again after the land discount steps.
            CalculateTotalAcqCost();
            CalculateTotalAcqCostPerUnit();
            CalculateTotalAcqCostPerPerson();
            CalculateTotalAcqCostPcMSV();
            CalculateTotalAcqCostPerM2();
            CalculateTotalAcqCostPerHabRoom();
            CalculateTotalAcqCostExVat();
            CalculateBusinessAcquisitionCost_Total();
            CalculateLandDiscountValue();
            CalculateLandDiscountValuePcAcqCost();
            CalculateTotalAcqCost();
            // The combined acquisition-and-works total is computed here and again at the end of
            // PhaseWorks, after the works totals have been produced there.
            CalculateTotalAcqAndWorks();
        }

        /// <summary>
        /// Works costs follow the acquisition pattern. Per-cost figures come first, then the unit
        /// phase, then sub, unit and grand totals, then ratios and the combined
        /// acquisition-and-works total. The works allocation runs at the start, after the gross
        /// subtotal, and once more at the end.
        /// </summary>
        private void PhaseWorks()
        {
            CalculateAllocatedWorksCost();
            foreach (cWorkCost cost in BusinessWorksCosts)
            {
                cost.CalculateTotal();
                cost.CalculateInflationBaseYearEnd();
                cost.CalculateVatAmount();
                cost.CalculateInflatedAppliedTotal();
                cost.CalculateGrossTotal();
            }
            RunAllUnits((unit) =>
            {
                unit.PhaseWorks();
            });
            CalculateSubTotalWorksCosts_GrossTotal();
            CalculateAllocatedWorksCost();
            CalculateSubTotalWorksCosts_Total();
            CalculateSubTotalWorksCosts_Inflated();
            CalculateSubTotalWorksCosts_VatAmount();
            CalculateUnitTotalWorksCosts_GrossTotal();
            CalculateUnitTotalWorksCosts_Total();
            CalculateUnitTotalWorksCosts_Inflated();
            CalculateUnitTotalWorksCosts_VatAmount();
            CalculateGrandTotalWorksCosts_GrossTotal();
            CalculateGrandTotalWorksCosts_Total();
            CalculateGrandTotalWorksCosts_Inflated();
            CalculateGrandTotalWorksCosts_VatAmount();
            CalculateTotalWksCost();
            CalculateTotalWksCostPerUnit();
            CalculateTotalWksCostPerPerson();
            CalculateTotalWksCostPcMSV();
            CalculateTotalWksCostPerM2();
            CalculateTotalWksCostPerHabRoom();
            CalculateTotalWksCostExVat();
            CalculateBusinessWorkCost_Total();
            // Recomputes the combined total now that the grand works totals exist.
            CalculateTotalAcqAndWorks();
            CalculateAllocatedWorksCost();
        }

        /// <summary>
        /// Fees follow the same pattern, with extra steps for unit fees and fee analysis before the
        /// subtotals.
        /// </summary>
        private void PhaseFees()
        {
            CalculateAllocatedFeesCost();
            foreach (cFeeCost cost in BusinessFeeCosts)
            {
                cost.CalculateTotal();
                cost.CalculateInflationBaseYearEnd();
                cost.CalculateVatAmount();
                cost.CalculateInflatedAppliedTotal();
                cost.CalculateGrossTotal();
            }
            RunAllUnits((unit) =>
            {
                unit.PhaseFees();
            });
            // The unit-fee and fee-analysis steps run after every unit's fee phase and before any
            // subtotal.
            CalculateUseUnitFees();
            CalculateUnitFeesCost_GrossTotal();
            CalculateAnalyseFees();
            CalculateSubTotalFeesCosts_GrossTotal();
            CalculateSubTotalFeesCosts_Total();
            CalculateSubTotalFeesCosts_Inflated();
            CalculateSubTotalFeesCosts_VatAmount();
            CalculateUnitTotalFeesCosts_GrossTotal();
            CalculateUnitTotalFeesCosts_Total();
            CalculateUnitTotalFeesCosts_Inflated();
            CalculateUnitTotalFeesCosts_VatAmount();
            // The assumed-fees total sits between the unit totals and the grand totals.
            CalculateTotalAssumedFees();
            CalculateGrandTotalFeesCosts_GrossTotal();
            CalculateGrandTotalFeesCosts_Total();
            CalculateGrandTotalFeesCosts_Inflated();
            CalculateGrandTotalFeesCosts_VatAmount();
            CalculateTotalFeesCost();
            CalculateTotalFeesCostPerUnit();
            CalculateTotalFeesCostPerPerson();
            CalculateTotalFeesCostPcMSV();
            CalculateTotalFeesCostPerM2();
            CalculateTotalFeesCostPerHabRoom();
            CalculateTotalFeesCostExVat();
            CalculateBusinessFeesCost_Total();
            // The other-cost business total is also computed here, before PhaseOther runs, and
            // again inside PhaseOther.
            CalculateBusinessOtherCost_Total();
            CalculateAllocatedFeesCost();
        }

        /// <summary>
        /// Other costs follow the acquisition pattern. Allocation and the per-cost figures come
        /// first, then each unit's other-costs phase. Sub, unit and grand totals and the ratios
        /// follow, and the business total and allocation run again at the end.
        /// </summary>
        private void PhaseOther()
        {
            CalculateAllocatedOtherCost();
            foreach (cOtherCost cost in BusinessOtherCosts)
            {
                cost.CalculateTotal();
                cost.CalculateInflationBaseYearEnd();
                cost.CalculateVatAmount();
                cost.CalculateInflatedAppliedTotal();
                cost.CalculateGrossTotal();
            }
            RunAllUnits((unit) =>
             {
                 unit.PhaseOtherCosts();
             });
            CalculateSubTotalOtherCosts_GrossTotal();
            CalculateAllocatedOtherCost();
            CalculateSubTotalOtherCosts_Total();
            CalculateSubTotalOtherCosts_Inflated();
            CalculateSubTotalOtherCosts_VatAmount();
            CalculateUnitTotalOtherCosts_GrossTotal();
            CalculateUnitTotalOtherCosts_Total();
            CalculateUnitTotalOtherCosts_Inflated();
            CalculateUnitTotalOtherCosts_VatAmount();
            CalculateGrandTotalOtherCosts_GrossTotal();
            CalculateGrandTotalOtherCosts_Total();
            CalculateGrandTotalOtherCosts_Inflated();
            CalculateGrandTotalOtherCosts_VatAmount();
            CalculateTotalOtherCosts();
            CalculateTotalOtherCostPerUnit();
            CalculateTotalOtherCostPerPerson();
            CalculateTotalOtherCostPcMSV();
            CalculateTotalOtherCostPerM2();
            CalculateTotalOtherCostPerHabRoom();
            CalculateTotalOtherCostExVat();
            CalculateBusinessOtherCost_Total();
            CalculateAllocatedOtherCost();
        }

        /// <summary>
        /// Subsidy phase. Each unit's subsidy runs first, then funding sources, allocation, unit
        /// and grand totals, and the per-unit, per-person and per-m2 ratios. UpdateBusinessSubsidy
        /// runs after every total above.
        /// </summary>
        private void PhaseSubsidy()
        {
            RunAllUnits((unit) =>
            {
                unit.PhaseSubsidy();
            });
            CalculateUsedFundingSources();
            CalculateAllocatedSubsidy();
            CalculateUnitTotalSubsidy_GrossTotal();
            CalculateUnitTotalSubsidy_Total();
            CalculateUnitTotalSubsidy_Inflated();
            CalculateGrandTotalSubsidy_GrossTotal();
            CalculateTotalUnitSubsidy();
            CalculateTotalSubsidy();
            CalculateTotalSubsidyPerUnit();
            CalculateTotalSubsidyPerPerson();
            CalculateTotalSubsidyPerM2();
            CalculateSubsidyTotal();
            CalculateSubsidyPerResidentialUnit();
            CalculateSubsidyPerResidentialPerson();
            CalculateUnitGrantValRcvd();
            UpdateBusinessSubsidy();
        }

        /// <summary>
        /// Rent phase. BRMA is computed before any unit rent, then each valid unit runs its rent
        /// phase serially. Service, target, capped and market rents follow, along with the year-1
        /// and year-X rent figures and their ratios.
        /// </summary>
        private void PhaseRent()
        {
            CalculateBRMA();
            // A serial loop over ValidUnits rather than RunAllUnits, so this step ignores
            // UseParallelUnitExecution and skips units outside ValidUnits.
            foreach (cUnitType u in ValidUnits)
                u.PhaseRent();

            CalculateServiceCostPW2();
            CalculateServiceCharges();
            CalculateRentAtChosenYield();
            CalculateTargetRent();
            CalculateRentCap();
            CalculateMarketRent();
            CalculateBRMAObject();
            CalculateLatLongXY();
            CalculateUnitLHA();
            CalculateUnitAllowances();
            CalculateMajorRepairsTotalAtYearX();
            CalculateYear1GrossCommercialRent();
            // Year-X net and gross rent come before their %MSV, %TSC and %acquisition-cost ratios.
            CalculateYearXNetRent();
            CalculateYearXNetRentPcMSV();
            CalculateYearXNetRentPcTSC();
            CalculateYearXNetRentPcAcqCost();
            CalculateYearXGrossRent();
            CalculateYearXGrossRentPcMSV();
            CalculateYearXGrossRentPcTSC();
            CalculateYearXGrossRentPcAcqCost();
            CalculateYear1GrossRentPcMSV();
            CalculateYear1GrossRentPcTSC();
            CalculateYear1GrossRentPcAcqCost();
            CalculateYear1NetRentPcMSV();
            CalculateYear1NetRentPcTSC();
            CalculateYear1GrossRentPlusServiceChargesAndGroundRent();
            CalculateYear1NetRent();
            CalculateYear1NetRentPcAcqCost();
            CalculateResRentPerWeek();
            CalculateYear1GrossRent5218();
            CalculateYear1ServiceCharges();
            CalculateYear1ServiceCost();
            CalculateYear1GroundRent();
            CalculateCapitalisedGroundRent();
            CalculateYear1OtherIncome();
            CalculateYear1ManAgent();
            CalculateYear1ManAndMaint();
            CalculateYear1Allowances();
            CalculateYear1CostRentExServiceCost();
            CalculateCostRentPerWeekExServiceCosts();
            CalculateServiceCostPW();
            CalculateCommercialRentWeekM2PerYear();
            CalculateTotalYear1Allowances();
            CalculateInflatedMarketRent();
            // The rent list is built after the year-1 allowances and the inflated market rent
            // above.
            CalculateRentList();
            CalculateLocalHousingAllowance();
            CalculateYear1GrossRent();
            CalculateYear1GrossRentResidential();
            CalculateYear1GrossRentCommercial();
            CalculateYear1CostRentExServiceCostPerWeek();
            CalculateYear1CostRentIncServiceCostPerWeek();
            CalculateTotalServiceCharges();
            CalculateTotalGoundRentPA();
        }

        /// <summary>
        /// Post-cashflow results. Unit interest is computed, then each unit derives its interest,
        /// handovers, scheme cost and loan figures. Interest weights and totals follow, and unit
        /// interest is recomputed before the completeness flag and the interest ratios.
        /// </summary>
        private void PhaseDevCFResults()
        {
            CalculateUnitInterest();
            RunAllUnits((unit) =>
                {
                    unit.CalculateTotalInterestCost();
                    unit.CalculateCashflowHandovers();
                    unit.CalculateTotalSchemeCost();
                    unit.CalculateNetLoan();
                    unit.CalculateAllocatedOpeningLoan();
                    unit.CalculateAllocatedLoanAdjustmentExcludingAcqCost();
                    unit.CalculateDiscountedOpeningLoan();
                });

            // These sums follow the per-unit block, and CalculateUnitInterest runs again after
            // them.
            CalculateSumAllInterestWeights();
            CalculateTotalUnitInterest();
            CalculateUnitInterest();
            CalculateDevCashflowIsComplete();
            CalculateUnitTotalInterestCost();
            CalculateTotalInterestPerUnit();
            CalculateTotalInterestPerPerson();
            CalculateTotalInterestPcMSV();
            CalculateTotalInterestPcTSC();
            CalculateTotalInterestPerM2();
            CalculateTotalInterestPcHabRoom();
        }

        /// <summary>
        /// Runs the development cashflow worker twice, each pass followed by PhaseDevCFResults, so
        /// the second pass starts after the results step has run once. CalculateIsPhased runs only
        /// between the first pass and its results.
        /// </summary>
        private void PhaseDevCF()
        {
            // The start date handling runs again here, as in PhaseSetup.
            CashflowStartDateChanged();

            DevCashflow.CalcsCalcWorker();
            CalculateIsPhased();
            PhaseDevCFResults();

            DevCashflow.CalcsCalcWorker();
            PhaseDevCFResults();
        }

        private void PhaseProductNPV(IProductType product)
        {
        }

        /// <summary>
        /// Scheme NPV. Ranks are computed first, then IRR and NPV variants, rent and loan NPVs,
        /// totals at completion and at land acquisition, per-unit and per-person ratios, and the
        /// capital value figures last.
        /// </summary>
        private void PhaseSchemeNPV()
        {
            CalculateNPVRanks();
            CalculateIRR();
            CalculateNPV();
            CalculateNPVatFirstHandover();
            CalculateIRRLessRPI();
            CalculateRealIRR();
            CalculateNPVAtTargetIRR();
            CalculateNetPresentValueAtCustomMilestone();
            CalculateUnitNetPresentValueOfNetRent();
            CalculateNetPresentValueOfNetRent();
            // The year-1 opening loan is computed before the two NPV figures whose names subtract
            // the loan.
            CalculateYear1OpeningLoan();
            CalculateNetPresentValueOfNetRentMinusLoan();
            CalculateNetPresentValueOfNetRentPlusCapValMinusLoan();
            CalculateTotalNetPresentValue();
            CalculateNetPresentValueAtSchemeCompletion();
            CalculateNpvCapitalReceipts();
            CalculateTotalNetPresentValueAtSchemeCompletition();
            CalculateTotalNetPresentValueAtLandAcquisitionDate();
            CalculateNPVPerUnit();
            CalculateNPVPerPerson();
            CalculateTotalRentedNPV();
            CalculateNPVPerRentedUnit();
            CalculateNPVPerPersonInRentedUnits();
            CalculateNetPresentValue();
            CalculateNetPresentValueAppraisalPerUnit();
            CalculateNetPresentValueAppraisalPerPerson();
            CalculateNPVAssetValue();
            CalculateCapitalValueOfScheme();
            CalculateDiscountedCapitalValue();
        }

        private void PhaseProductResults(IProductType product)
        {
            // Product results: the cross-subsidy check runs first, then the summary items, then
            // the summary list.
            CalculateNoCrossSubsidy();
            CalculateProductsSummaryItems();
            CalculateProductSummaryList();
        }
    }
}
