/*
 * Works out, for one unit type, which costs and receipts apply to it, what share of a scheme total
 * falls on one of its units, its first-sale receipts and whether its long term cashflow shows
 * income or expenditure. GetAllocation calls Applies on this unit and on each of the appraisal's
 * valid units, and GetAllocationBasis reads the allocation answer by name through reflection.
 * CompareTo orders unit types by Order and then description. RunAllCalculations runs the unit's
 * rules as ten phases, each a fixed list of Calculate calls, starting with setup and ending with
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType
    {
        #region Today

        /// <summary>
        /// The day of the last full calculation of the unit: the rules that value things "as at today" depend on it.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [DoNotTriggerChange]
        [PropID((int)DataLinkEnum.Questions.UnitType_TodayDate)]
        public AnswerLight<DateTime> TodayDate { get; internal set; }

        #endregion

        #region Tenure appraisals

        /// <summary>
        /// The appraisal of the tenure that each unit type (by ID) was split into.
        /// </summary>
        public static readonly Dictionary<Guid, Guid> TenureAppraisalIDs = new Dictionary<Guid, Guid>();

        #endregion

        #region Costs applied to the unit

        /// <summary>
        /// Whether a cost (or receipt) that applies to <paramref name="appliesTo"/> applies to this unit type:
        /// all units, the residential or the commercial ones, or the unit types of that name or product type.
        /// </summary>
        public bool Applies(string appliesTo)
        {
            // A blank or empty target applies the cost to every unit type.
            if (string.IsNullOrWhiteSpace(appliesTo))
                return true;
            // The target is trimmed once and every comparison below is made with
            // InvariantCultureIgnoreCase, so " All Units " matches "all units".
            string to = appliesTo.Trim();
            if (Converter.IsEquivalentTo(to, "all units", StringComparison.InvariantCultureIgnoreCase))
                return true;
            // "residential" and "all residential" select the unit types that are not commercial;
            // the commercial pair below selects the rest.
            if (Converter.IsEquivalentTo(to, "all residential", StringComparison.InvariantCultureIgnoreCase) || Converter.IsEquivalentTo(to, "residential", StringComparison.InvariantCultureIgnoreCase))
                return !Commercial.GetValue();
            if (Converter.IsEquivalentTo(to, "all commercial", StringComparison.InvariantCultureIgnoreCase) || Converter.IsEquivalentTo(to, "commercial", StringComparison.InvariantCultureIgnoreCase))
                return Commercial.GetValue();
            // Any other text is read as a name: it applies only when it equals this unit type's
            // DwellingDescription or its DrabetroProductType, so text naming neither applies to no
            // unit.
            return Converter.IsEquivalentTo(to, DwellingDescription.GetValue(), StringComparison.InvariantCultureIgnoreCase)
                || Converter.IsEquivalentTo(to, DrabetroProductType.GetValue(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The share of <paramref name="total"/> that falls on one unit of this type: the total is shared among the
        /// valid units it applies to, in proportion to the answer that <paramref name="allocation"/> names
        /// (e.g. NetFloorAreaM2), or equally per unit when it names none.
        /// </summary>
        public decimal GetAllocation(string allocation, string appliesTo, decimal total)
        {
            // A unit the cost does not apply to gets no share; its units are also left out of the
            // basis summed below.
            if (!Applies(appliesTo))
                return 0m;
            // The basis is the sum, over the valid units the cost applies to, of unit count times
            // each unit's allocation basis. Example: a total of 1,000 shared by NetFloorAreaM2
            // over type A (2 units, 50) and type B (3 units, 100) gives a basis of 2×50 + 3×100 =
            // 400, so one A unit gets 1,000×50/400 = 125 and one B unit 250, and 2×125 + 3×250 =
            // 1,000.
            decimal basis = 0m;
            foreach (cUnitType unit in Appraisal.ValidUnits)
            {
                if (unit.Applies(appliesTo))
                    basis += unit.SafeUnits * unit.GetAllocationBasis(allocation);
            }
            // The share is this unit's own basis over the summed basis, so a unit whose basis is 0
            // takes nothing; a null quotient becomes 0.
            return Converter.Divide(total * GetAllocationBasis(allocation), basis) ?? 0m;
        }

        private decimal GetAllocationBasis(string allocation)
        {
            PropertyInfo answer;
            // No allocation name, or a trimmed name that is not one of the unit type's answer
            // properties, gives a basis of 1, which shares the total equally per unit.
            if (string.IsNullOrWhiteSpace(allocation) || !CalculatorBase.GetAnswerProperties(GetType()).TryGetValue(allocation.Trim(), out answer))
                return 1m;
            // A named answer that is not an AnswerLightBase, or whose value converts to null,
            // gives 0, so the unit neither takes a share nor adds to the others' basis.
            return Converter.ConvertToDecimal((answer.GetValue(this, null) as AnswerLightBase)?.GetAnswer()) ?? 0m;
        }

        /// <summary>
        /// What one unit of <paramref name="unit"/> receives from the subsidy <paramref name="source"/>, or null when it has none from it.
        /// </summary>
        private static decimal? GetSubsidy(cUnitType unit, string source)
        {
            // Starts null rather than 0 so a unit with no input from the source is told apart from
            // one whose inputs sum to zero.
            decimal? amount = null;
            if (unit.UnitGrantInput != null)
                foreach (cSubsidyValue input in unit.UnitGrantInput)
                    if (string.Equals(input.Source.GetValue(), source, StringComparison.InvariantCultureIgnoreCase))
                        amount = amount.GetValueOrDefault() + input.Amount.GetValue();
            return amount;
        }

        #endregion

        #region Sales

        /// <summary>
        /// The share of the unit's equity sold at its first sale, in the year of that sale (staircasing apart).
        /// </summary>
        internal decimal GetSalesPercent(byte year)
        {
            // Only the year of first sale carries the outset percentage; every other year gives 0,
            // later sales being read through GetAdditionalSalesProportion.
            return year == YearOfFirstSale ? SalesPercentAtOutset.GetValue() : 0m;
        }

        /// <summary>
        /// The receipts of one unit's first sale in <paramref name="year"/>, at the market value inflated to that year or at today's.
        /// </summary>
        internal decimal GetSales(byte year, bool inflate)
        {
            decimal percent = GetSalesPercent(year);
            // Years without a first sale return before the market value or its inflation is looked
            // up.
            if (percent == 0m)
                return 0m;
            // A missing market value counts as zero, in both the inflated and the uninflated case.
            return percent * (inflate ? GetInflatedMarketValueForYear(year) : MarketValue.GetValue().GetValueOrDefault());
        }

        /// <summary>
        /// The market value of one unit inflated by the (commercial or residential) market sales value inflation to <paramref name="year"/>.
        /// </summary>
        internal decimal GetInflatedMarketValueForYear(byte year)
        {
            // Commercial units inflate by the commercial market sales value index and all others
            // by the residential one.
            return Inflate(MarketValue.GetValue().GetValueOrDefault(), Commercial.GetValue() ? InflatableItems.CommercialMarketSalesValues : InflatableItems.ResidentialMarketSalesValues, year);
        }

        /// <summary>
        /// These flags split IsSales, and IsRented, by the Commercial answer.
        /// </summary>
        public bool IsResSales => !Commercial.GetValue() && IsSales;

        public bool IsComSales => Commercial.GetValue() && IsSales;

        public bool IsComRented => Commercial.GetValue() && IsRented.GetValue();

        /// <summary>Low cost home ownership: residential and part sold at the outset.</summary>
        public bool IsLcho => !Commercial.GetValue() && IsShared;

        /// <summary>
        /// The product type is matched only by its name, ignoring case.
        /// </summary>
        public bool IsRentToHomebuy => "Rent to Homebuy".IsEquivalentTo(DrabetroProductType.GetValue(), StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// The share of the unit sold in <paramref name="year"/> after its first sale (staircasing).
        /// </summary>
        internal decimal GetAdditionalSalesProportion(byte year)
        {
            return GetStaircasingPercent(year);
        }

        #endregion

        #region Long term cashflow

        /// <summary>Whether the unit's cashflows are written with it (as the appraisal's and the loans' are).</summary>
        public static bool SerializeCashflows = true;

        /// <summary>
        /// Each read asks LTCF again for its long term years, offset by the months of year 1, so
        /// HasIncome and HasExpenditure each enumerate afresh.
        /// </summary>
        public IEnumerable<ILTCFItem> LTCFEnumerator { get { return LTCF.GetLongTermYears(GetYear1MonthsOffset()); } }

        /// <summary>
        /// The year of the long term cashflow: a calendar year is counted from the appraisal's long term cashflow start.
        /// </summary>
        internal byte GetLongTermYear(int year)
        {
            return Appraisal.GetLongTermYear(year);
        }

        /// <summary>Whether anything comes in: a first sale or income in a year of the long term cashflow.</summary>
        public bool HasIncome
        {
            // Initial sales above zero settle it without the cashflow; otherwise a missing LTCF
            // gives false, and the check stops at the first year with positive income.
            get { return InitialSales.GetValue() > 0m || (LTCF != null && LTCFEnumerator.Any(year => year.GetTotalIncome() > 0m)); }
        }

        /// <summary>Whether anything goes out: the scheme cost or expenditure in a year of the long term cashflow.</summary>
        public bool HasExpenditure
        {
            // Only classic long term years are asked for expenditure; OfType skips years of any
            // other kind, so they never make this true.
            get { return TotalSchemeCost.GetValue() > 0m || (LTCF != null && LTCFEnumerator.OfType<ILTCFItemClassic>().Any(year => year.GetTotalExpenditure() > 0m)); }
        }

        #endregion

        #region Order

        public int CompareTo(object obj)
        {
            // An object that is not a cUnitType becomes null, which sorts before this unit.
            return CompareTo(obj as cUnitType);
        }

        /// <summary>
        /// Unit types sort by their order, then by their description.
        /// </summary>
        public int CompareTo(cUnitType other)
        {
            if (other == null)
                return 1;
            // Order decides first; equal orders fall back to the description, compared ignoring
            // case in the current culture.
            int result = Order.GetValue().CompareTo(other.Order.GetValue());
            return result != 0 ? result : string.Compare(DwellingDescription.GetValue(), other.DwellingDescription.GetValue(), StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Phases

        /// <summary>
        /// Runs every rule of the unit, phase by phase, as cBusinessAppraisal.RunAllCalculations does for the scheme.
        /// </summary>
        public void RunAllCalculations()
        {
            // The phases run in this order on every call; within each phase the Calculate methods
            // also run in the order listed.
            PhaseSetup();
            PhaseSales();
            PhaseAcquisition();
            PhaseWorks();
            PhaseFees();
            PhaseOtherCosts();
            PhaseSubsidy();
            PhaseRent();
            PhaseNPV();
            PhaseResults();
        }

        internal void PhaseSetup()
        {
            // TodayDate is stamped at the start of every full run, so results valued as at today
            // follow the system date of the last run.
            TodayDate.SetValue(DateTime.Today);
            // The product type is worked out, then its object and validity, before the unit's own
            // validity and commercial flag.
            CalculateDrabetroProductType();
            CalculateDrabetroProductTypeObject();
            CalculateIsValidProductType();
            CalculateProductType();
            CalculateIsValid();
            CalculateCommercial();
            CalculateFlat();
            CalculateIsSelfContained();
            CalculateIsBedsit();
            CalculateBedrooms();
            CalculateSingleBedrooms();
            CalculateBedroomDistribution();
            CalculateHabRoomNotNegative();
            CalculatePersons();
            CalculateNetFloorAreaFt2();
            CalculateGrossArea();
            CalculateAdditionalArea();
            CalculateAdditionalAreaPercent();
            CalculateTotalAdditionalArea();
            CalculateDefaultName();
            // Handover dates, the NPV start date and the occupancy offset are set in setup, ahead
            // of every sales, cost and rent step.
            CalculateHandoverDate();
            CalculateConsolidationHandoverDate();
            CalculateNpvStartDate();
            CalculateOccupancyOffset();
            CalculateMarketSalesValue();
            CalculateMarketValueCorrection();
            CalculateRentInflationBaseDate();
            CalculateLongTermLoanSource();
            CalculateLongTermLoanSourceDetails();
        }

        internal void PhaseSales()
        {
            // The outset sales percentage comes first in the sales phase, before initial, future
            // and staircased sales and the sold and unsold equity.
            CalculateSalesPercentAtOutset();
            CalculateIsRented();
            CalculateInitialSales();
            CalculateInitialCommercialSales();
            CalculateMonth1Sales();
            CalculateInitialSalesAtYear1();
            CalculateFutureSales();
            CalculateResidentialSoldEquity();
            CalculateResidentialUnsoldEquity();
            CalculateUnsoldEquityShare();
            CalculateUnsoldEquity();
            CalculateStaircasingPercentPerYear();
            CalculateIsAvailableForSale();
            CalculateValueForSaleAtYear1();
            CalculateSoldOn();
            CalculateLastSale();
            CalculateActualSales();
            CalculateStaircasingList();
        }

        internal void PhaseAcquisition()
        {
            // Each of the four cost phases (acquisition, works, fees, other) follows the same
            // steps: the allocated share, the base at year end, the total, the inflated amount,
            // its VAT, the gross total and the unit's total.
            CalculateAllocatedAcquisitionCost();
            CalculateUnitAcqCostBaseYearEnd();
            CalculateUnitAcquisitionCost_Total();
            CalculateUnitAcquisitionCost_Inflated();
            CalculateUnitAcquisitionCost_VatAmount();
            CalculateUnitAcquisitionCost_GrossTotal();
            CalculateTotalAcquisitionCost();
            CalculateTotalAcquisitionCostPerPerson();
        }

        internal void PhaseWorks()
        {
            CalculateAllocatedWorksCost();
            CalculateUnitWksCostBaseYearEnd();
            CalculateUnitWorksCost_Total();
            CalculateUnitWorksCost_Inflated();
            CalculateUnitWorksCost_VatAmount();
            CalculateUnitWorksCost_GrossTotal();
            CalculateTotalWorksCost();
            CalculateWorksCostPerNetFloorArea();
            CalculateWorksCostPerGrossFloorArea();
        }

        internal void PhaseFees()
        {
            CalculateAllocatedFeesCost();
            CalculateUnitFeesCostBaseYearEnd();
            CalculateUnitFeesCost_Total();
            CalculateUnitFeesCost_Inflated();
            CalculateUnitFeesCost_VatAmount();
            CalculateUnitFeesCost_GrossTotal();
            CalculateTotalFeesCost();
        }

        internal void PhaseOtherCosts()
        {
            CalculateAllocatedOtherCost();
            CalculateUnitOtherCostBaseYearEnd();
            CalculateUnitOtherCosts_Total();
            CalculateUnitOtherCost_Inflated();
            CalculateUnitOtherCosts_VatAmount();
            CalculateUnitOtherCosts_GrossTotal();
            CalculateTotalOtherCosts();
        }

        internal void PhaseSubsidy()
        {
            // The grant input is gathered before the allocated subsidy, the unit's grant total and
            // the subsidy ratios per cost, area and person.
            CalculateGrantInput();
            CalculateAllocatedSubsidy();
            CalculateUnitGrantTotal();
            CalculateUnitGrantValRcvd();
            CalculateUnitGrantPerPerson();
            CalculateTotalSubsidyPerTSC();
            CalculateTotalSubsidyPerM2();
            CalculateTotalSubsidyPerPerson();
            CalculateUnitGrantPcOfResTSC();
        }

        internal void PhaseRent()
        {
            // Market rent comes before the target rent, rent cap and housing allowance steps, and
            // the base-year allowances come before CalculateAllowances and the year 1 allowances.
            CalculateMarketRentYield();
            CalculateMarketRent();
            CalculateMarketRentOrYield();
            CalculateInflatedMarketRent();
            CalculateRentReviewPeriod();
            CalculateTargetRent();
            CalculateRentCap();
            CalculatePointRent();
            CalculateLocalHousingAllowance();
            CalculateRentAboveLHA();
            CalculateManagementBaseYearEnd();
            CalculateMaintenenceBaseYearEnd();
            CalculateReinstatementBaseYearEnd();
            CalculateServiceCostsBaseYearEnd();
            CalculateOtherAllowanceBaseYearEnd();
            CalculateAllowances();
            CalculateYear1Allowances();
            CalculateServiceCharges();
            CalculateServiceCostPW();
            CalculateResidentialCostRent();
            CalculateResidentialCostRentPerWeek();
            CalculateResidentialCostRentPerMonth();
            CalculateCostRentPerWeekExServiceCosts();
            CalculateCommercialCostRent();
            CalculateCommercialCostRentPerWeek();
            CalculateCommercialCostRentPerMonth();
            CalculateYear1GrossCommercialRent();
            CalculateYear1GrossRent5218();
            CalculateRentAtChosenYield();
            CalculateYear1CostRentExServiceCost();
            CalculateYear1CostRentIncServiceCost();
            CalculateYear1CostRentExServiceCostPerWeek();
            CalculateYear1CostRentIncServiceCostPerWeek();
            CalculateYear1CostRentIncServiceCostPerMonth();
            CalculateYear1GrossRentPlusServiceChargesAndGroundRent();
            CalculateTotalServiceCharges();
            CalculateTotalGroundRentPA();
            CalculateCapitalisedGroundRent();
            CalculateComRentPerM2Years();
            CalculateComRentPerFt2Years();
            CalculateComRentPerM2Values();
            CalculateComRentPerFt2Values();
            CalculateMajorRepairsDescription();
            CalculateMajorRepairsDeferStartToYear();
            CalculateMajorRepairsTotalAtYear1();
            CalculateMajorRepairsTotalAtYearX();
            CalculateLifeCycleCostDetails();
            // The rent list comes before the net rent list, which comes before the year 1 net rent
            // and its description.
            CalculateRentList();
            CalculateNetRentList();
            CalculateYear1NetRent();
            CalculateYear1RentDescription();
            CalculateAffordabilityGrossRentPA();
            CalculateAffordabilityGrossRentPM();
            CalculateAffordabilityGrossRentPW();
            CalculateAffordabilityServiceChargePA();
            CalculateAffordabilityServiceChargePM();
            CalculateAffordabilityServiceChargePW();
        }

        internal void PhaseNPV()
        {
            // The long term cashflow is built first in the NPV phase, ahead of every NPV, IRR and
            // affordable loan step listed after it.
            CalculateLTCF();
            CalculateNPVAssetValue();
            CalculateNPVCapitalReceipts();
            CalculateNPVOfStaircasing();
            CalculateNetPresentValueOfNetRent();
            CalculateNPVSinkingFund();
            CalculateNetPresentValue();
            CalculateNetPresentValueAtUnitHandover();
            CalculateNetPresentValueAtSchemeCompletition();
            CalculateNetPresentValueAtFirstHandover();
            CalculateNetPresentValueAtLandAcquisitionDate();
            CalculateNetPresentValueOfNetRentMinusLoan();
            CalculateUnitNpvNetRentMinusLoan();
            CalculateUnitNpvNetRentPlusCapValMinusLoan();
            CalculateNPVPercentTSC();
            CalculateNPVRentReceiptsAndAssets();
            CalculateNpvOfDevelopmentAtFirstHandover();
            CalculateNpvOfDevelopment();
            CalculateNPVCashflowAtFH();
            CalculateNetPresentValueOfNetRentAtFH();
            CalculateNPVStaircasingAtFH();
            CalculateNpvAtCustomMilestone();
            // The IRRs come after all the NPVs and before the NPV at target IRR.
            CalculateUnitIRR();
            CalculateUnitIRRAtSchemeHandover();
            CalculateRealIRR();
            CalculateNPVAtTargetIRR();
            CalculateAffordableLoanOnRent();
            CalculateAffordableLoanOnNPV();
            CalculateAffordableLoanOnUSV();
            CalculateMSVOverNetLoan();
            CalculateNPVOverNetLoan();
            CalculateUSVOverNetLoan();
        }

        internal void PhaseResults()
        {
            // Results run after NPV: the cost and yield ratios, then the loan and deficit
            // measures, residual value, the residual land value steps, depreciation and the
            // investment shortfalls.
            CalculateRatioTotalSchemeCostMarketSalesValue();
            CalculateTSCpcMSV();
            CalculateRentYieldOnLoan();
            CalculateGrossYieldOnMSV();
            CalculateNetYieldOnMSV();
            CalculateGrossYieldOnCost();
            CalculateNetYieldOnCost();
            CalculatePeakLoan();
            CalculateMaxAnnualDeficitYear();
            CalculateRevenueFirstExceedsCosts();
            CalculateLoanRepaymentDate();
            CalculateLoanRepaidBy();
            CalculateTargetInterestCoverFirstMetYear();
            CalculatePeakCumDebt();
            CalculateCumulativeBreakevenYears();
            CalculateMinInterestCoverData();
            CalculateCapitalValueAtEndOfLife();
            CalculateResidualValue();
            CalculateResidualValueMultiplier();
            CalculateSinkingFundPercentOfWorks();
            CalculateCapYr1NetRevDeficit();
            CalculatePercentOfLoanToSetAside();
            // The residual land value parts run from the residual loan through income,
            // expenditure, sales, grant, fees and works to the TSC, ending in the residual land
            // value and its value per acre.
            CalculateRLV_ResidualLoan();
            CalculateRLV_AssetValue();
            CalculateRLV_TotalIncome();
            CalculateRLV_TotalTotalExpenditure();
            CalculateRLV_SalesIncome();
            CalculateRLV_Grant();
            CalculateRLV_FeesInterest();
            CalculateRLV_Works();
            CalculateRLV_TSC();
            CalculateRLV_ResidualLandValue();
            CalculateRLV_RLVPerAcre();
            CalculateDepreciationSet();
            CalculateSupportableLoan();
            CalculateEconomicValue();
            CalculatePRADetails();
            CalculateDepreciationDetails();
            CalculateInvestmentSurplus();
            CalculateTargetSurplus();
            CalculateInvestmentShortfallAtTargetIRR();
            CalculateInvestmentShortfallAtTargetSalesMargin();
            CalculateInvestmentShortfallAtTargetPRA();
            CalculateInvestmentShortfallAtTargetPRADeficitYears();
            CalculateCashflowDependantPraResults();
            CalculateNetMargin();
            CalculateSalesMargin();
            CalculateResidualLoan();
            CalculateInvestmentShortfall();
            // The NPV breakeven year is the last step of a full run.
            CalculateNPVBreakevenYear();
        }

        #endregion
    }
}
