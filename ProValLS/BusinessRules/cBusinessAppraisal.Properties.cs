/*
 * Holds the answer-backed properties of a business appraisal, plus the read-only figures and
 * lookup lists derived from them. Each stored property carries a PropID attribute that ties it to
 * a numeric answer id. Derived values such as cost rents, floor areas and unit counts are
 * recomputed from ValidUnits on every read. Lookup lists such as local authorities, TCI grant rate
 * types, funding sources and simple cost input types are built on first read and cached in fields.
 * Phase1 to Phase5 run the sales, cost, rent, cashflow, unit, product and scheme calculations in
 * stages, and setting TemplateName reloads the appraisal from template data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using System.Globalization;
using System.Collections;
using Interfaces;
using ProValCashflow;

using FinancialCalculations;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal, IHaveAppraisal, ICalculator, ILogImbalanceError, ICashflowCellChanged
    {
        /// <summary> The PropIDs of the answers of the appraisal that this part holds.</summary>
        internal enum cPropID
        {
            /// <summary>
            /// Each value is cast to int and passed to a PropID attribute on the matching property,
            /// which binds that property to the answer with this id; changing a value rebinds the
            /// property to a different answer. The properties for the TCI figures and
            /// UseFirstHandoverForInflation pass literal ids instead of members of this enum.
            /// </summary>
            AcquisitionCosts = 5330,
            AcquisitionSpreading = 5338,
            AssumedSection106 = 5026,
            DefaultID = 6843,
            DevCashflow = 5315,
            DevelopmentCostsOccurAtStartOfMonth = 5388,
            FeeCosts = 5331,
            FeesSpreading = 5340,
            FundingProgramme = 5022,
            HasAdjustments = 5020,
            LTCF = 5585,
            LocalAuthority = 5325,
            NoCrossSubsidy = 6058,
            OriginalCurves = 5320,
            OriginalLifeCycleCosts = 5323,
            OtherCostSpreading = 5341,
            OtherCosts = 5333,
            ProjectName = 5021,
            SchemeType = 5024,
            SelfContained = 5025,
            Sensitivity = 5014,
            SubsidySpreading = 5342,
            TypeOfDevelopment = 5023,
            UnitAcquisitionSpreading = 5334,
            UnitFeesSpreading = 5336,
            UnitOtherCostSpreading = 5337,
            UnitWorksSpreading = 5335,
            WorksCosts = 5332,
            WorksSpreading = 5339
        }

        #region properties

        /// <summary>
        /// This is used to set the CurrentVersion of ProVal when performing legacy serialization/deserialization.
        /// </summary>
        public static string CurrentVersion { get; set; }

        /// <summary>
        /// Nullable Guid answer. The TemplateName getter separately reads Appraisal.aDefaultID to
        /// look up the template name.
        /// </summary>
        [IgnoreDefault, PropID((int)cPropID.DefaultID)]
        public AnswerLight<Guid?> DefaultID { get; internal set; }

        /// <summary>
        /// The four cost collections below are the sources that AllCosts walks, in this same order:
        /// acquisition, works, fees, other.
        /// </summary>
        [PropID((int)cPropID.AcquisitionCosts)]
        public cAcquisitionCosts BusinessAcquisitionCosts { get; internal set; }
        
        [PropID((int)cPropID.WorksCosts)]
        public cWorkCosts BusinessWorksCosts { get; internal set; }
        
        [PropID((int)cPropID.FeeCosts)]
        public cFeeCosts BusinessFeeCosts { get; internal set; }
        
        [PropID((int)cPropID.OtherCosts)]
        public cOtherCosts BusinessOtherCosts { get; internal set; }
        
        /// <summary>
        /// Per-unit spreading answers use SpreadableWithID, while the scheme-level acquisition,
        /// works, other-cost and subsidy spreadings use SpreadableBase; FeesSpreading is the one
        /// scheme-level spreading that uses SpreadableWithID.
        /// </summary>
        [PropID((int)cPropID.UnitAcquisitionSpreading)]
        public SpreadableWithID UnitAcquisitionSpreading { get; internal set; }

        [PropID((int)cPropID.UnitWorksSpreading)]
        public SpreadableWithID UnitWorksSpreading { get; internal set; }

        [PropID((int)cPropID.UnitFeesSpreading)]
        public SpreadableWithID UnitFeesSpreading { get; internal set; }
        
        [PropID((int)cPropID.UnitOtherCostSpreading)]
        public SpreadableWithID UnitOtherCostSpreading { get; internal set; }

        [PropID((int)cPropID.AcquisitionSpreading)]
        public SpreadableBase AcquisitionSpreading { get; internal set; }

        [PropID((int)cPropID.WorksSpreading)]
        public SpreadableBase WorksSpreading { get; internal set; }

        [PropID((int)cPropID.FeesSpreading)]
        public SpreadableWithID FeesSpreading { get; internal set; }

        [PropID((int)cPropID.OtherCostSpreading)]
        public SpreadableBase OtherCostSpreading { get; internal set; }
        
        [PropID((int)cPropID.SubsidySpreading)]
        public SpreadableBase SubsidySpreading { get; internal set; }

        /// <summary>
        /// If true cost will be spent at start of month they occur, otherwise cost will be spent
        /// at end of month they occur.
        /// </summary>
        [PropID((int)cPropID.DevelopmentCostsOccurAtStartOfMonth)]
        public Answer<bool> DevelopmentCostsOccurAtStartOfMonth { get; internal set; }

        // sensitivity ranking
        [PropID((int)cPropID.Sensitivity)]
        public cSensitivity Sensitivity { get; internal set; }

        [PropID((int)cPropID.HasAdjustments)]
        public Answer<bool> HasAdjustments { get; internal set; }
        
        [PropID((int)cPropID.ProjectName)]
        public Answer<string> ProjectName { get; internal set; }
        
        [PropID((int)cPropID.FundingProgramme)]
        public Answer<string> FundingProgramme { get; internal set; }
        
        [PropID((int)cPropID.TypeOfDevelopment)]
        public Answer<string> TypeOfDevelopment { get; internal set; }
        
        [PropID((int)cPropID.SchemeType)]
        public Answer<string> SchemeType { get; internal set; }
        
        [PropID((int)cPropID.SelfContained)]
        public Answer<bool> SelfContained { get; internal set; }
        
        [PropID((int)cPropID.AssumedSection106)]
        public Answer<bool> Section106 { get; internal set; }
        
        [PropID((int)cPropID.LocalAuthority)]
        public cLocalAuthority LocalAuthority { get; internal set; }

        [PropID((int)cPropID.DevCashflow)]
        public cDevCashflow DevCashflow { get; internal set; }

        [PropID((int)cPropID.LTCF)]
        public cSchemeLTCF LTCF { get; internal set; }

        /// <summary>
        /// When the combined cashflow is shown, the combined Cashflow is returned as the long-term
        /// cashflow info; otherwise the scheme's own LTCF is returned through GetLTCFBase.
        /// </summary>
        public override Interfaces.ILTCFInfo GetLTCF()
        {
            //Need to update cashflow if scheme is combined
            if (ShowCombinedCashflow)
                return Cashflow;

            return GetLTCFBase();
        }

        /// <summary>
        /// Returns the stored LTCF answer. PhaseSchemeResults casts this result to cSchemeLTCF to
        /// reach its loans, so it relies on this returning that type.
        /// </summary>
        public override cLTCFBase GetLTCFBase()
        {
            return LTCF;
        }

        /// <summary>
        /// Returns a new empty array on every read, so callers always get no VAT entries from this
        /// property.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public IEnumerable<string> GetVat { get { return new string[] { }; } } //Handled by cashflow

        /// <summary>
        /// Excluded from XML and JSON serialization; it exposes the shared account code list held
        /// on cProValBase rather than any per-appraisal data.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public IEnumerable<DisplayString> AllAccountCodes { get { return cProValBase.AccountCodeList; } }

        [PropID((int)cPropID.NoCrossSubsidy)]
        public AnswerLight<bool> NoCrossSubsidy { get; internal set; }

        [PropID((int)cPropID.OriginalCurves), SkipDispose]
        public OriginalCurves OriginalCurves { get; internal set; }

        [PropID((int)cPropID.OriginalLifeCycleCosts)]
        public OriginalLifeCycleCosts OriginalLifeCycleCosts { get; internal set; }

        /// <summary>
        /// Indexer to all products in the product library
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public IEnumerable<IProductType> AllProductTypes
        {
            get { 
                try {
                    // Skips entries whose key is blank or whitespace and sorts the rest by ptName.
                    // If an ArgumentOutOfRangeException is caught, it is logged and null is
                    // returned, so callers must handle a null sequence.
                    return cProValBase.AllProductData
                        .Where(pt => !string.IsNullOrWhiteSpace(pt.Key))
                        .OrderBy(pt => pt.Value.ptName)
                        .Select(pt => pt.Value);
                } catch(ArgumentOutOfRangeException ex) {
                    Converter.WriteToLog(() => ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Calls SubsidySources on every read and caches nothing here, so the list reflects the
        /// current subsidy sources.
        /// </summary>
        public List<string> AllFundingSources
        {
            get
            {
                return SubsidySources.GetUniqueListOfSourceNames();
            }
        }

        /// <summary>
        /// Convenience property to return string names of the simple input types (lump sum, per unit, per m2)
        /// </summary>
        public List<string> SimpleCostInputTypes
        {
            get
            {
                // The list is built only on the first read. Every later read returns the same
                // instance, so a caller that changes it changes what all later callers see.
                if (_simpleCostInputTypes == null)
                {
                    _simpleCostInputTypes = new List<string>();
                    _simpleCostInputTypes.Add(cProValBase.LUMP_SUM);
                    _simpleCostInputTypes.Add(cProValBase.PER_UNIT);
                    _simpleCostInputTypes.Add(cProValBase.PER_M2);
                }
                return _simpleCostInputTypes;
            }
        }

        public ThreadSafeLinkedList<string> UsedFundingSources
        {
            get
            {
                // Filled on demand through CalculateUsedFundingSources. If that call leaves
                // fundingSourceCollection null, this getter returns null.
                if (fundingSourceCollection == null)
                    CalculateUsedFundingSources();
                return fundingSourceCollection;
            }
        }

        /// <summary>
        /// Used  to store all local authority phrases from ALL schemes, used for local authority auto complete.
        /// </summary>
        public ThreadSafeLinkedList<string> AllLocalAuthorities
        {
            get
            {
                // The list is not rebuilt while the appraisal is disposing, so during disposal
                // this returns whatever the field holds, which may be null.
                if (_LocalAuthorities == null && !IsDisposing)
                    BuildLocalAuthorities();
                return _LocalAuthorities;
            }
            set
            {

                // Assigning a list replaces the cache outright, and assigning null makes the next
                // read rebuild the list unless the appraisal is disposing.
                _LocalAuthorities = value;

            }
        }


        public ThreadSafeLinkedList<string> TCIGrantRateTypes
        {
            get
            {
                // Built lazily in the same way as AllLocalAuthorities: it is skipped during
                // disposal, and assigning null forces a rebuild on the next read.
                if (_TCIGrantRateTypes == null && !IsDisposing)
                    BuildTCIGrantRateTypes();
                return _TCIGrantRateTypes;
            }
            set
            {

                _TCIGrantRateTypes = value;

            }
        }

        /// <summary>
        /// These TCI answers and UseFirstHandoverForInflation below use literal PropIDs rather than
        /// cPropID members; PhaseTCIResults calculates the three TCI totals.
        /// </summary>
        [PropID(6813)]
        public Answer<decimal> AverageTCIGrantRate { get; internal set; }

        [PropID(6814)]
        public Answer<decimal> TotalTCI { get; internal set; }

        [PropID(6815)]
        public Answer<decimal> TotalTCIGrant { get; internal set; }

        [PropID(6811)]
        public Answer<bool> UseFirstHandoverForInflation { get; internal set; }

        public static IEnumerable<string> LoanRepaymentOptions
        {
            get
            {
                // Enum.GetNames returns the names ordered by their underlying values, and the
                // iterator yields them lazily on each enumeration.
                foreach (string n in Enum.GetNames(typeof(LoanRepaymentMethods)))
                    yield return n;
            }
        }

        public static IEnumerable<string> MinRepaymentOptions
        {
            get
            {
                foreach (string n in Enum.GetNames(typeof(MinRepaymentMethods)))
                    yield return n;
            }
        }

        public ThreadSafeLinkedList<string> AvailableSubsidyReceiptYears
        {
            get
            {
                // A new list is built on every read, starting from today's calendar year. For
                // example, if the current year is Y and NumberOfExtraReceiptYears is 3, the
                // entries are "Y/Y+1", "Y+1/Y+2" and "Y+2/Y+3". A count of zero or less gives an
                // empty list.
                var years = new ThreadSafeLinkedList<string>();
                int thisYear = DateTime.Today.Year;
                for (int i = 0; i < NumberOfExtraReceiptYears; i++)
                {
                    years.Add(string.Format("{0}/{1}", thisYear + i, thisYear + i + 1));
                }
                return years;
            }
        }

        public decimal CommercialCostRentPerNetFloorArea
        {
            get
            {
                // Only units whose Commercial answer is true are counted, and a missing floor area
                // counts as 0. For example, cost rents of 10000 and 12000 over net areas of 100
                // and 150 give 22000 / 250 = 88. If Divide yields null, the result is 0.
                decimal costRent = 0;
                decimal netFloorArea = 0;
                foreach (cUnitType unit in ValidUnits.Where(u => u.Commercial.GetValue()))
                {
                    costRent += unit.CommercialCostRent.GetValue();
                    netFloorArea += unit.NetFloorAreaM2.GetValue().GetValueOrDefault();
                }
                return Converter.Divide(costRent, netFloorArea).GetValueOrDefault();
            }
        }

        private decimal AverageYear1CostRentPerYearIncServiceCosts
        {
            get
            {
                // A unit-weighted average, with missing unit counts taken as 0. For example, 10
                // units at 5200 and 30 units at 6240 give (52000 + 187200) / 40 = 5980. If Divide
                // yields null, the result is 0.
                return Converter.Divide(
                    ValidUnits.Sum(u => u.Year1CostRentIncServiceCost.GetValue() * u.Units.GetValue().GetValueOrDefault()),
                    SumUnits.GetValue()).GetValueOrDefault();
            }
        }

        private decimal AverageYear1CostRentPerYearExServiceCosts
        {
            get
            {
                // Works the same way as the inc-service-cost average but uses
                // Year1CostRentExServiceCost, and divides by SumUnits.
                int? units = SumUnits.GetValue();
                return Converter.Divide(
                    ValidUnits.Sum(u => u.Year1CostRentExServiceCost.GetValue() * u.Units.GetValue().GetValueOrDefault()),
                    units).GetValueOrDefault();
            }
        }

        public decimal AverageYear1CostRentPerMonthIncServiceCosts
        {
            get
            {
                // The monthly figure is simply the annual average divided by 12, so 5980 a year
                // gives about 498.33 a month.
                return AverageYear1CostRentPerYearIncServiceCosts / 12m;
            }
        }

        public decimal AverageYear1CostRentPerMonthExServiceCosts
        {
            get
            {
                return AverageYear1CostRentPerYearExServiceCosts / 12m;
            }
        }

        public decimal AverageYear1CostRentPerWeekIncServiceCosts
        {
            get
            {
                // The week count comes from the WeeksPerYear answer rather than a fixed 52. With
                // 52 weeks, 5980 a year gives 115 a week, and a null result from Divide becomes 0.
                decimal? weeks = WeeksPerYear.GetValue();
                return Converter.Divide(AverageYear1CostRentPerYearIncServiceCosts, weeks).GetValueOrDefault();
            }
        }

        public decimal AverageYear1CostRentPerWeekExServiceCosts
        {
            get
            {
                decimal? weeks = WeeksPerYear.GetValue();
                return Converter.Divide(AverageYear1CostRentPerYearExServiceCosts, weeks).GetValueOrDefault();
            }
        }

        [XmlIgnore, JsonIgnore]
        public decimal ServiceCost
        {
            get
            {
                // Takes the services-cost allowance for year 1 only, and is excluded from XML and
                // JSON serialization.
                return GetAllowanceForYear(1, Allowances.ServicesCost);
            }
        }

        public decimal? TSCPercentOfOMV
        {
            get
            {
                // The result is a fraction, not a percentage: a total scheme cost of 900000
                // against a market value of 1200000 gives 0.75. It stays null whenever Divide
                // returns null.
                decimal? marketValue = TotalMarketSalesValue.GetValue();
                return Converter.Divide(TotalSchemeCost.GetValue(), marketValue);
            }
        }

        /// <summary>
        /// Runs after PhaseSchemeNPV from Phase5. It first refreshes ranks, loans, balances and the
        /// LTCF, then computes the cashflows, and finally works through the long list of scheme
        /// metrics, many of which read totals calculated earlier in the same list.
        /// </summary>
        private void PhaseSchemeResults()
        {
            CalculateRLVRanks();

            CalculateVisibleLoans();
            CalculateUnitDevCashClosingBalance();
            CalculateFinancialYearStartMonthCashflow();

            UpdateLTCF();

            // When the long-term cashflow is visible, the LTCF and each of its loans are resized
            // to the required number of years before any cashflow is calculated on them.
            if (!HideLongTermCashflow)
            {
                GetLTCFBase().EnsureCashflowHasCorrectNumberOfYears();
                foreach (var loan in (GetLTCFBase() as cSchemeLTCF).Loans) {
                    loan.EnsureCashflowHasCorrectNumberOfYears();
                }

                //If there are no loans just reset the LTCF
                if (Loans.Count == 0)
                    GetLTCFBase().Reset();
            }
            
            // Exactly one of the combined or long-term cashflows is calculated here.
            // PhaseDevCFResults runs only in the combined case, after the combined cashflow has
            // been calculated.
            if (this.ShowCombinedCashflow)
            {
                CalculateCombinedCashflow(true);
            }
            else {
                //This currently needs to be called first as the following calculations require inflated dates etc
                CalculateLongTermCashflow();
            }
            if (this.ShowCombinedCashflow)
            {
                this.PhaseDevCFResults();
            }

            // The loan report and private finances are refreshed only after the cashflows above,
            // so they see the current figures.
            LoanReport.Reload();

            PrivateFinances.Update();

            // From here on, the metrics run in a fixed order. Per-unit, per-person and
            // percent-of-TSC figures follow the total they divide, for example
            // CalculateTotalSchemeCost comes before CalculateNPVPercentTSC.
            CalculateCapitalValueAtEndOfLife();

            CalculateNpvAtCustomMilestone();
            CalculateNpvOfDevelopment();
            CalculateLongTermInterest();
            CalculateTotalSchemeCostExVat();
            CalculateTotalAcqAndWorks();
            CalculateTotalAcqAndWksCostPcMSV();
            CalculateTotalAcqAndWksCostPcPerson();
            CalculateTotalAcqAndWksCostPcUnit();
            CalculateAcquisitionAndWorksPerNetFloorArea();
            CalculateAcquisitionAndWorksPerGrossFloorArea();
            CalculateWorksCostPerNetFloorArea();
            CalculateWorksCostPerGrossFloorArea();
            CalculateTotalWorksAsPercentOfMarketValue();
            CalculateTotalSchemeCost();
            CalculateNPVPercentTSC();
            CalculateTotalSubsidyPerTSC();
            CalculateTotalLoan();
            CalculateDiscountedTotalLoan();
            CalculateTotalLoanPerUnit();
            CalculateTotalLoanPerPersons();
            CalculateTotalAcqCostPcTSC();
            CalculateTotalAcqAndWksCostPcTsc();
            CalculateTotalSchemeCostPerUnit();
            CalculateTotalSchemeCostPerPerson();
            CalculateTotalSchemeCostPerM2();
            CalculateTotalSchemeCostPcHabRoom();
            CalculateTotalSchemeCostAdjustment();
            CalculateTotalSchemeCostAdjustmentPcMSV();
            CalculateCapitalContribution2();
            CalculateTotalSchemeCostAdjustmentPcTSC();
            CalculateSubsidyPercentOfResidentialTotalSchemeCost();
            CalculateTotalAcqCostPcTSC();
            CalculateTotalWksCostPcTSC();
            CalculateTotalFeesCostPcTSC();
            CalculateTotalOtherCostPcTSC();
            CalculateTotalAcqAndWksCostPcTsc();
            CalculateTotalSetAsideReceipts();
            CalculateCapNetRevenueDeficit();
            CalculateCapNetRevenueDeficitPerUnit();
            CalculateCapNetRevenueDeficitPerPerson();
            CalculateTargetInterestCoverFirstMetYear();
            CalculateLastCumulativeBreakevenDate();
            CalculateMaxAnnualDeficitPerRentedUnit();
            CalculateMaxAnnualDeficitPerPersonInRentedUnits();
            CalculateResidualValue();
            CalculateTotalIncome();
            CalculateTotalIncomePerUnit();
            CalculateTotalIncomePerPerson();
            CalculateYear1ReinstatementCost();
            CalculateYear1AnotherAllowance();
            CalculateYear1MajorRepairs();
            CalculateYear1VoidsAndBadDebts();
            CalculateYear1NetIncome();
            CalculateResidentialCostRentPerWeek();
            CalculateCommercialCostRentPerWeek();
            CalculateResidentialCostRentPerMonth();
            CalculateResidentialCostRentPerWeek2();
            CalculateCostRentPerNetFloorAreaExServiceCosts();
            CalculateCostRentPerNetFloorAreaIncServiceCosts();
            CalculateResidentialCostRent();
            CalculateResidualLandValueFromRentAndGrant();
            CalculateResidentialTotalSchemeCost();
            CalculateSubsidyPercentOfResidentialTotalSchemeCost();
            CalculateReceiptsFromInitialSalesPerPerson();
            CalculateReceiptsFromInitialSalesPercentOfTSC();
            CalculateLoanAdjustmentPerUnit();
            CalculateLoanAdjustmentPerPerson();
            CalculateLoanAdjustmentPercentOfTSC();
            CalculateRSLCapitalContributionPerUnit();
            CalculateRSLCapitalContributionPerPerson();
            CalculateRSLCapitalContributionPercentOfTSC();
            CalculateNetLoan();
            CalculateNetLoanPerUnit();
            CalculateNetLoanPerPerson();
            CalculateNetLoanPercentOfTSC();
            CalculateTotalRSLFunding();
            CalculateTotalRSLFundingPerUnit();
            CalculateTotalRSLFundingPerPerson();
            CalculateTotalRSLFundingPercentOfTSC();
            CalculateTotalSpendInTSCAvailable();
            CalculateTotalSpendInTSCAvailablePerUnit();
            CalculateDevelopmentSubsidyPercentOfTSC();
            CalculateDevelopmentSubsidyPercentOfMSV();
            CalculateRSLCapitalContributionAtYear1PercentOfTSC();
            CalculateRSLCapitalContributionAtYear1PercentOfMSV();
            CalculateNetLoanBeforeSales();
            CalculateDeferredSales();
            CalculateNetLoanBeforeSalesPercentOfTsc();
            CalculateNetLoanBeforeSalesPercentOfMsv();
            CalculateNPVOfNetRentOnly();
            CalculateMsvAsPercentOfNetLoan();
            CalculateNPVOfNetRentAsPercentOfNetLoan();
            CalculateUserSpecValueAsPercentOfNetLoan();
            CalculateAffordableLoanOnRent();
            CalculateAffordableLoanOnNPV();
            CalculateAffordableLoanOnUserSpecValue();
            CalculateTotalResidentialSchemeCost();
            // The depreciation, yield, PRA, surplus and residual loan figures run as one group
            // after the funding and affordability metrics above.
            PhaseDepreciation();
            // The benchmark calculations run before the RLV totals; each trailing comment names
            // the product benchmark figure that line fills.
            CalculateAllBenchmarks();
            CalculateTotalSchemeCostPcMSV(); // ProductBenchmarkTSCPcMSV 
            CalculateRLV_TotalResidualLoan(); // ProductBcmkResidualLoan 
            CalculateRLV_TotalTotalIncome();  // ProductBcmkTotalIncome 
            CalculateRLV_TotalTotalExpenditure(); // ProductBcmkTotalExpenditure
            CalculateRLV_TotalInternalSubsidy(); // ProductBcmkInternalSubsidy 
            CalculateRLV_TotalSalesIncome(); // ProductBcmkSalesIncome
            CalculateRLV_TotalGrant(); // ProductBcmkGrant 
            CalculateRLV_TotalTSC();  // ProductBcmkTSC 
            CalculateRLV_TotalResidualLandValue(); // ProductBcmkResidualLandValue
            CalculateRLV_FeesAndInterests(); // ProductBcmkFeesAndInterests 
            CalculateRLV_TotalResidualLandValuePerAcre(); // ProductBcmkResidualLandValuePerAcre 
            CalculateAffordabilityPerWeek(); // ProductSchemeAffordabilityPerWeek 
            CalculateCostRentPerWeekExServiceCosts2(); // ProductCostRentincServPerWk_Col4
            // TCI figures are computed near the end, and the NPV breakeven year is the last step.
            PhaseTCIResults();
            CalculateNPVBreakevenYear();
        }

        /// <summary>
        /// Calculates the TCI grant rate, TCI totals and on-cost figures in one group, called from
        /// the end of PhaseSchemeResults.
        /// </summary>
        private void PhaseTCIResults()
        {
            CalculateAverageTCIGrantRate();
            CalculateTotalTCI();
            CalculateTotalTCIGrant();
            CalculateTotalStandardOnCosts();
            CalculateAverageOnCostAllowance();
        }

        /// <summary>
        /// The order is fixed: year-1 depreciation and net yield come first, followed by the PRA
        /// and surplus steps, and CalculateNetMargin runs last.
        /// </summary>
        private void PhaseDepreciation()
        {
            CalculateYear1Depreciation();
            CalculateNetYieldOverLoan();
            CalculateYear1PRA();
            CalculatePRAYearsInDeficit();
            CalculateInvestmentSurpluses();
            CalculateDepreciationDetails();
            CalculateInvestmentSurplus();
            CalculateResidualLoan();
            CalculateInvestmentShortfall();
            CalculateRecoverableGrant();
            CalculateNetMargin();
        }


        /// <summary>
        /// First stage of the scheme calculation: sales, then receipts, costs and subsidy, in that
        /// order.
        /// </summary>
        public void Phase1()
        {
            this.PhaseSales();
            this.PhaseReceipts();
            this.PhaseCosts();
            this.PhaseSubsidy();
        }

        /// <summary>
        /// Second stage: TCI is calculated before rent and the development cashflow.
        /// </summary>
        public void Phase2()
        {
            this.CalculateTCI();
            this.PhaseRent();
            this.PhaseDevCF();
        }

        /// <summary>
        /// Refreshes the visible loans and, if shown, the combined cashflow before any unit runs
        /// its NPV. Every unit finishes PhaseNPV in the first pass before any unit starts
        /// PhaseResults in the second pass.
        /// </summary>
        public void Phase3()
        {
            CalculateVisibleLoans();
            if (ShowCombinedCashflow)
                CalculateCombinedCashflow(true);

            RunAllUnits( unit => { unit.PhaseNPV(); });
            RunAllUnits(unit => { unit.PhaseResults(); });
        }

        /// <summary>
        /// For each used product type, the NPV and then the results are phased, one product type at
        /// a time.
        /// </summary>
        public void Phase4()
        {
            foreach (var pt in UsedProductTypes) {
                this.PhaseProductNPV(pt);
                this.PhaseProductResults(pt);
            }
        }

        /// <summary>
        /// Final stage: the scheme NPV is phased before the scheme results that read from it.
        /// </summary>
        public void Phase5()
        {
            PhaseSchemeNPV();
            PhaseSchemeResults();
        }

        public List<string> AllDepreciationSets
        {
            get
            {
                // A new list on each read. The two fixed entries, DEPRECIATION_NONE and
                // DEPRECIATION_BUILD, come first, followed by the library depreciation sets sorted
                // by dsName and rendered through ToString.
                List<string> all = new List<string>();

                all.Add(DEPRECIATION_NONE);
                all.Add(DEPRECIATION_BUILD);
                foreach (IDepreciationSet n in
                    from ds in cProValBase.AllDepreciationData.Values
                    orderby ds.dsName
                        select ds)
                {
                    all.Add(n.ToString());
                }
                return all;
            }
        }


        internal IEnumerable<cCostBase> AllCosts
        {
            get
            {
                // A lazy iterator that yields acquisition, works, fee and other costs in that
                // order. A null collection is skipped instead of ending the sequence.
                if (this.BusinessAcquisitionCosts != null)
                {
                    foreach (cAcquisitionCost n in this.BusinessAcquisitionCosts)
                        yield return n;
                }
                if (this.BusinessWorksCosts != null)
                {
                    foreach (cWorkCost n in this.BusinessWorksCosts)
                        yield return n;
                }
                if (this.BusinessFeeCosts != null)
                {
                    foreach (cFeeCost n in this.BusinessFeeCosts)
                        yield return n;
                }
                if (this.BusinessOtherCosts != null)
                {
                    foreach (cOtherCost n in this.BusinessOtherCosts)
                        yield return n;
                }
            }
        }

        /// <summary>
        /// Gets the preset funding years.
        /// </summary>
        /// <value>The funding years.</value>
        public static string[] FundingYears
        {
            get
            {
                //Figure out the the start year
                int fundingThisYearEnd = cBusinessAppraisal.GetFundingYear(DateTime.Today);
                // If GetFundingYear returns E, startYear is E - 2002, so the first entry reads
                // "(E-2)/" followed by the last two digits of E-1. Each of the seven entries moves
                // on by one year, so the list covers seven consecutive funding years starting two
                // years before E.
                int startYear = fundingThisYearEnd - 2002;
                var fundingYears = new List<string>();
                for (var i = 0; i < 7; i++)
                {
                    fundingYears.Add(string.Format("{0:####}/{1:0#}", startYear + 2000, startYear + 1));
                    ++startYear;
                }
                return fundingYears.ToArray();
            }
        }

        /// <summary>
        /// Gets the month names.
        /// </summary>
        /// <value>The month names.</value>
        public static string[] MonthNames
        {
            get
            {
                // The culture's MonthNames array has 13 slots, and the last is empty for a
                // 12-month calendar, so blank entries are removed to leave only real month names.
                return System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames.
                    Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            }
        }

        /// <summary>
        /// The total ground floor area for all units
        /// </summary>
        public decimal GroundFloorArea
        {
            get
            {
                // Multiplies each unit type's ground floor area by SafeUnits, whereas
                // TotalGroundFloorArea below uses the Units answer with null counted as 0.
                return ValidUnits.Sum(u => u.GroundFloorArea * u.SafeUnits);
            }
        }

        /// <summary>
        /// The ground floor area of each unit type multiplied by its number of units, summed over all units
        /// </summary>
        public decimal TotalGroundFloorArea
        {
            get
            {
                // A unit type with no Units answer adds nothing to the total.
                return ValidUnits.Sum(u => u.GroundFloorArea * u.Units.GetValue().GetValueOrDefault());
            }
        }

        #endregion
        #region Accessed from Appraisal for printing and functionality

        /// <summary>
        /// Accessor for number of used sales by units to save casting up from IProVal.RealSalesUnits.
        /// Looks at the unit res/comm assignments.
        /// </summary>
        private int TotalSalesUnits
        {
            get
            {
                // Only unit types flagged IsSales are counted, and unit types with no Units value
                // are skipped.
                int salesUnits = 0;
                foreach (cUnitType unitType in ValidUnits)
                {
                    if (unitType.IsSales)
                    {
                        //Append on the total of units
                        if (unitType.Units.GetValue().HasValue)
                            salesUnits += unitType.Units.GetValue().Value;
                    }
                }
                return salesUnits;
            }
        }
        /// <summary>
        /// Short /long format for year (ie 10 or >10)
        /// </summary>
        public string LoanRepaymentYearFormat
        {
            get
            {
                try
                {
                    // Returns a three-section numeric format (positive;negative;zero). Positive
                    // and negative years print as plain digits, and zero prints as text. When the
                    // LTCF's last year still shows the opening loan above the closing loan, zero
                    // shows as "> " plus MAX_LTCF_YEARS; otherwise it shows as "never".
                    var finalYear = GetLTCF()?.LastYear;
                    
                    if (finalYear != null && finalYear.GetOpeningLoan() > finalYear.GetClosingLoan())
                        return string.Format("#;#;> {0}", Helper.MAX_LTCF_YEARS);

                    return "#;#;never";
                }
                catch (Exception ex)
                {
                    // Any failure while reading the LTCF is written out, and the "never" format is
                    // used as the fallback.
                    ex.Writeline();
                    return "#;#;never";
                }
            }
        }

        /// <summary>
        /// Always null for this appraisal type, and excluded from serialization.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DateTime? MinNPVBreakevenDate { get { return null; } }

        /// <summary>
        /// Convenience method for the total number of social rent units.
        /// </summary>
        public int TotalSocialRentUnits
        {
            get
            {
                // Counts units whose IsRented answer is true, with a missing unit count taken as
                // 0.
                int units = 0;
                foreach (cUnitType unit in ValidUnits)
                    if (unit.IsRented.GetValue())
                        units += unit.Units.GetValue().GetValueOrDefault();
                return units;
            }
        }

        public decimal TotalCommercialMSV
        {
            get
            {
                // The commercial share is whatever remains of the total market sales value after
                // the residential MSV is taken away.
                return TotalMarketSalesValue.GetValue() - TotalResidentialMSV.GetValue();
            }
        }

        #endregion
        #region ProVal Calculations

        internal DateTime DefaultEventDate
        {
            get
            {
                // If there is no positive funding year end, the appraisal date is used, or the
                // current time when that is missing. Otherwise the date is the 1st of
                // FinancialYearEndMonth in the year after FundingYearEnd, so a year end of Y with
                // month 3 gives the 1st of month 3 in Y+1.
                if (this.Header.FundingYearEnd.GetValue() <= 0)
                {
                    return Header.AppraisalDate.GetValue() ?? DateTime.Now;
                }
                else
                {
                    return new DateTime(Header.FundingYearEnd.GetValue() + 1, FinancialYearEndMonth.GetValue(), 1);
                }
            }
        }
        #endregion

        #region Console Support

        /// <summary>
        /// Returns the full path of this scheme  e.g. Proval/Phase Two/Development A/Scheme 1 (this is required for failure reporting)
        /// </summary>
        public string SchemePath
        {
            get
            {
                // Walks up the parent projects and prefixes each project name with a slash, so the
                // outermost project ends up first in the path.
                string path = Appraisal.Name;
                for (IProject n = Appraisal.ParentIProject; n != null; n = n.ParentProject)
                {
                    path = string.Format("{0}/{1}", n.pName, path);
                }
                return path;
            }
        }

        #endregion

        #region Template functionality
        /// <summary>
        /// Returns a new list of template display names from the shared template library on every
        /// read.
        /// </summary>
        public List<string> AllTemplateNames { get { return cProValBase.AllTemplates.Select(template => template.Value).ToList(); } }

        public string TemplateName
        {
            get
            {
                // The name is cached after the first read. A template-created appraisal looks its
                // name up by default ID; any other appraisal shows the placeholder text.
                if (string.IsNullOrWhiteSpace(_templateName))
                {
                    if (Appraisal.IsCreatedFromTemplate)
                        _templateName = cProValBase.AllTemplates[Appraisal.aDefaultID ?? Guid.Empty];
                    else
                        _templateName = "Select a template";
                }
                return _templateName;
            }
            set
            {
                // SetTemplateName returns the template's data. If that data is blank, nothing
                // changes, including the cached name. Otherwise the appraisal is deserialized from
                // it and its dates and defaults are reset.
                string templateData = Appraisal.SetTemplateName(value);
                if(!string.IsNullOrWhiteSpace(templateData))
                {
                    Deserialize(templateData, true, 0);
                    // Moves the start date to the first day of the current month: on day 17,
                    // AddDays(1 - 17) steps back 16 days to day 1.
                    DevCashflow.StartDate.SetValue(DateTime.Today.AddDays(1 - DateTime.Today.Day));
                    DevCashflow.UpdateDates();

                    //May be set by the allocation wizard, give preference to defaults to allow changing them more easily
                    DevCashflow.Milestones.DateFirstHandover.SetValue(DateTime.Today);


                    // Defaults are applied after the handover milestone is set to today, and the
                    // save worker is started only after that.
                    ApplyDefaultData();
                    StartSaveWorker();

                    // The milestone is read again after ApplyDefaultData, so whatever value the
                    // defaults left is copied into both FirstHandoverDate and SchemeHandoverDate.
                    if (DevCashflow.Milestones.DateFirstHandover.GetValue().HasValue)
                    {
                        this.FirstHandoverDate.SetValue(DevCashflow.Milestones.DateFirstHandover.GetValue().Value);
                        SchemeHandoverDate.SetValue(FirstHandoverDate.GetValue());
                    }

                    // The fee mechanism is forced to ASSUMPTION, and the name is cached only after
                    // all the reset steps have succeeded.
                    FeesMechanism.SetValue(ASSUMPTION);

                    _templateName = value;
                }
            }
        }

        #endregion

        #region Addin to for syndication

        [XmlIgnore, JsonIgnore]
        public decimal SiteAreaValue
        {
            get
            {
                return Header.SiteAreaValue.GetValue();
            }

        }

        [XmlIgnore, JsonIgnore]
        public string SiteAreaDescription
        {
            get
            {
                return Header.SiteAreaDescription.GetValue();
            }

        }

        public int LocalAuthorityCode
        {
            get
            {
                // Returns 0 when no local authority is set.
                if (LocalAuthority == null)
                    return 0;
                return LocalAuthority.HC_Code.GetValue();
            }
            set
            {
                // A code that Lookup cannot find still replaces the current authority, with a new
                // cLocalAuthority bound to this appraisal under the LocalAuthority PropID.
                var newLocalAuth = cLocalAuthority.Lookup(value);
                if (newLocalAuth != null)
                {
                    LocalAuthority = newLocalAuth;
                }
                else
                {
                    LocalAuthority = new cLocalAuthority(this, (int)cPropID.LocalAuthority);
                }
            }
        }


        /// <summary>
        /// Both dates come from GetDateByMilestone, using the EoC milestone for land acquisition
        /// and the PC milestone for the scheme date.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DateTime? LandAcquisitionDate { get { return GetDateByMilestone(cMilestone.EoC); } }

        public DateTime? SchemeDate { get { return GetDateByMilestone(cMilestone.PC); } }

        /// <summary>
        /// These rank maps are keyed by Guid and kept out of XML and JSON serialization, so they
        /// must be recalculated rather than reloaded; CalculateRLVRanks, for example, runs at the
        /// start of PhaseSchemeResults.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Dictionary<Guid, int> NPVRanks { get; set; }

        [XmlIgnore, JsonIgnore]
        public Dictionary<Guid, int> RLVRanks { get; set; }

        [XmlIgnore, JsonIgnore]
        public Dictionary<Guid, int> IRRRanks { get; set; }

        public IEnumerable<string> AllMilestones
        {
            get
            {
                // Yields each milestone's EventName cast to string, in the order the milestones
                // collection enumerates them.
                foreach (cMilestone milestone in DevCashflow.Milestones)
                    yield return (string)milestone.EventName;
            }
        }
        #endregion
    }
}
