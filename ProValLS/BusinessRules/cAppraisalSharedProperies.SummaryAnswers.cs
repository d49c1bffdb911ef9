/*
 * Declares one part of the appraisal class: the summary and output-measure figures for fees, other
 * costs, subsidy, scheme totals, loan, cashflow and interest, and year-one income, each held in an
 * Answer or AnswerLight wrapper tagged with a PropID number. Every setter is internal, so only
 * code in the same assembly can replace a wrapper, while any caller can read it. The only logic
 * here is two read-only totals that add the acquisition, works, fees and other cost answers
 * through GetValue and then take subsidy away. Other members of the class are used but not
 * declared in this part.
 */
using DRABETRO.BL.Core;
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;
using System;
using System.IO.Compression;
using System.Linq;


namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, DRABETRO.BL.Core.IWarningSource, IProVal, IHaveAppraisal, DRABETRO.BL.Core.ICalculator, DRABETRO.BL.Core.ICalculatorBase, DRABETRO.BL.Core.ISerializable, System.IDisposable, DRABETRO.BL.Core.INamed, ProValCashflow.IHasCashflow
    {
        #region Fees - Fees Summary

        /// <summary>
        /// Fee figures come at three levels, Sub, Unit and Grand, each with Total, Inflated and
        /// VatAmount slots of type decimal?, so any of them can hold no value. At the Sub level
        /// fees have no GrossTotal slot, unlike other costs.
        /// </summary>
        [PropID(5819)]
        public AnswerLight<decimal?> SubTotalFeesCosts_Total { get; internal set; }

        [PropID(5818)]
        public AnswerLight<decimal?> SubTotalFeesCosts_Inflated { get; internal set; }

        [PropID(5820)]
        public AnswerLight<decimal?> SubTotalFeesCosts_VatAmount { get; internal set; }

        #region Gross Total

        /// <summary>
        /// This unit gross total uses the full Answer wrapper, while the unit figures nested under
        /// it use AnswerLight.
        /// </summary>
        [PropID(5938)]
        public Answer<decimal?> UnitTotalFeesCosts_GrossTotal { get; internal set; }

        #region ____Unit Totals____        

        [PropID(5940)]
        public AnswerLight<decimal?> UnitTotalFeesCosts_Total { get; internal set; }

        [PropID(5939)]
        public AnswerLight<decimal?> UnitTotalFeesCosts_Inflated { get; internal set; }

        [PropID(5942)]
        public AnswerLight<decimal?> UnitTotalFeesCosts_VatAmount { get; internal set; }

        /// <summary>
        /// The account code sits with the numeric unit totals but holds text. Its other-costs
        /// counterpart uses AnswerLight&lt;string&gt;, not Answer&lt;string&gt;.
        /// </summary>
        [PropID(5941)]
        public Answer<string> UnitTotalFeesCosts_AccountCode { get; internal set; }

        #endregion ____Unit Totals____

        /// <summary>
        /// The grand level carries all four slots (GrossTotal, Total, Inflated, VatAmount), each an
        /// AnswerLight&lt;decimal?&gt;.
        /// </summary>
        [PropID(5479)]
        public AnswerLight<decimal?> GrandTotalFeesCosts_GrossTotal { get; internal set; }

        [PropID(5481)]
        public AnswerLight<decimal?> GrandTotalFeesCosts_Total { get; internal set; }

        [PropID(5480)]
        public AnswerLight<decimal?> GrandTotalFeesCosts_Inflated { get; internal set; }

        [PropID(5482)]
        public AnswerLight<decimal?> GrandTotalFeesCosts_VatAmount { get; internal set; }

        #endregion

        #region Output Measures

        // TotalFeesCost / DF on Dwelling (1) / DF on Dedicated Storage (1) / DF on Intermediate rent Dwellings (1) / DF on Non Housing Social Rent Dwellings (1) / DF on Social Rent Dwellings (1)
        // also known as Fees Costs per Unit
        // Residential Units + Mixed Use Units
        [PropID(5859)]
        public AnswerLight<decimal?> TotalFeesCostPerUnit { get; internal set; }

        // TotalFeesCost / DF on Bedspace (1) / DF on CLT Bedspace (1) / DF on Intermediate Rent Bedspace (1) / DF on Social Rent Bedspace (1)
        // also known as Fees Costs per Person
        // Residential Units + Mixed Use Units
        [PropID(5858)]
        public AnswerLight<decimal?> TotalFeesCostPerPerson { get; internal set; }

        // TotalFeesCost x 100 / MarketValue
        [PropID(5854)]
        public Answer<decimal?> TotalFeesCostPcMSV { get; internal set; }

        // TotalFeesCost x 100 / TotalSchemeCost
        [PropID(5855)]
        public AnswerLight<decimal?> TotalFeesCostPcTSC { get; internal set; }

        // TotalFeesCost / (  DF on Dwelling (3) x GIA + DF on Dedicated Storage (3) x Storage Floor Area  + Gross Commercial Area + Garage + Gross Internal Area + Storage Floor Area +External Works )
        [PropID(5856)]
        public AnswerLight<decimal?> TotalFeesCostPerM2 { get; internal set; }

        // TotalFeesCost / (  DF on Dwelling (3) x Habitable Rooms + DF on Dedicated Storage (3) x Non-Habitable Rooms + Gross Commercial Area + Garage + Gross Internal Area + Storage Floor Area +External Works )
        [PropID(5857)]
        public AnswerLight<decimal?> TotalFeesCostPerHabRoom { get; internal set; }

        #endregion

        #endregion

        #region Costs - Other Costs

        /// <summary>
        /// Other costs, unlike fees, have a GrossTotal at the Sub level, held in the full Answer
        /// wrapper.
        /// </summary>
        [PropID(5821)]
        public Answer<decimal?> SubTotalOtherCosts_GrossTotal { get; internal set; }

        // This field allows the user to enter a gross total value 
        // This will override and calculated value from the detail. 
        // This field will be set to null after any "detail" amendment and recalculation is done 
        [PropID(6331)]
        public AnswerLight<decimal?> OtherCostsOverride { get; internal set; }

        /// <summary>
        /// The delta is typed decimal, not decimal?, so its wrapper holds a number even when the
        /// nullable override beside it is empty.
        /// </summary>
        [PropID(6336)]
        public AnswerLight<decimal> SchemeOtherCostsDelta { get; internal set; }

        /// <summary>
        /// The other-costs Sub figures use Answer, where the matching fee figures use AnswerLight.
        /// A change to one group's wrapper type does not carry over to the other.
        /// </summary>
        [PropID(5823)]
        public Answer<decimal?> SubTotalOtherCosts_Total { get; internal set; }

        [PropID(5822)]
        public Answer<decimal?> SubTotalOtherCosts_Inflated { get; internal set; }

        [PropID(5213)]
        public Answer<decimal?> SubTotalOtherCosts_VatAmount { get; internal set; }

        #region Gross Total

        /// <summary>
        /// The other-costs unit figures mirror the fee layout: a GrossTotal in Answer, then Total,
        /// Inflated, VatAmount and an account code beneath it.
        /// </summary>
        [PropID(5943)]
        public Answer<decimal?> UnitTotalOtherCosts_GrossTotal { get; internal set; }

        #region ____Unit Totals____        

        [PropID(5945)]
        public AnswerLight<decimal?> UnitTotalOtherCosts_Total { get; internal set; }

        [PropID(5944)]
        public AnswerLight<decimal?> UnitTotalOtherCosts_Inflated { get; internal set; }

        [PropID(5947)]
        public AnswerLight<decimal?> UnitTotalOtherCosts_VatAmount { get; internal set; }

        /// <summary>
        /// The account code here is AnswerLight&lt;string&gt;, against Answer&lt;string&gt; for
        /// fees.
        /// </summary>
        [PropID(5946)]
        public AnswerLight<string> UnitTotalOtherCosts_AccountCode { get; internal set; }

        #endregion ____Unit Totals____

        /// <summary>
        /// Grand totals for other costs follow the fee pattern. Unlike the fee grand total, the VAT
        /// slot carries its own conditional rule in the comment above it.
        /// </summary>
        [PropID(5483)]
        public AnswerLight<decimal?> GrandTotalOtherCosts_GrossTotal { get; internal set; }

        /// <summary>
        /// Total and Inflated are both nullable, so a consumer summing grand totals has to handle
        /// empty values.
        /// </summary>
        [PropID(5485)]
        public AnswerLight<decimal?> GrandTotalOtherCosts_Total { get; internal set; }
        [PropID(5484)]
        public AnswerLight<decimal?> GrandTotalOtherCosts_Inflated { get; internal set; }

        // TotalOtherCost - if OtherCostCanVAT then Other Costs Vat Amount else null
        [PropID(5486)]
        public AnswerLight<decimal?> GrandTotalOtherCosts_VatAmount { get; internal set; }
        #endregion

        #region Output Measures

        // TotalOtherCost / Dwelling (1) / Dedicated Storage (1) / Intermediate rent Dwellings (1) / Non Housing Social Rent Dwellings (1) / Social Rent Dwellings (1)
        // also known as Other Costs per Unit
        // Residential Units + Mixed Use Units
        [PropID(5875)]
        public AnswerLight<decimal?> TotalOtherCostPerUnit { get; internal set; }

        // TotalOtherCost / Bedspaces
        // also known as Other Costs per Person
        // Residential Units + Mixed Use Units
        [PropID(5874)]
        public AnswerLight<decimal?> TotalOtherCostPerPerson { get; internal set; }

        // TotalOtherCost x 100 / MarketValue
        [PropID(5873)]
        public AnswerLight<decimal?> TotalOtherCostPcMSV { get; internal set; }

        // TotalOtherCost x 100 / TotalSchemeCost
        [PropID(5216)]
        public AnswerLight<decimal?> TotalOtherCostPcTSC { get; internal set; }

        // TotalOtherCost / (  Dwelling(3) x GIA + Dedicated Storage (3) x Storage Floor Area  + Gross Commercial Area + Garage + Gross Internal Area + Storage Floor Area +External Works )
        [PropID(5217)]
        public AnswerLight<decimal?> TotalOtherCostPerM2 { get; internal set; }

        // TotalOtherCost / (  DF on Dwelling(3) x Habitable Rooms + DF on Dedicated Storage (3) x Non-Habitable Rooms + Gross Commercial Area + Garage + Gross Internal Area + Storage Floor Area +External Works )
        [PropID(5218)]
        public AnswerLight<decimal?> TotalOtherCostPerHabRoom { get; internal set; }

        #endregion

        #endregion

        #region Subsidy

        // This field allows the user to enter a value for subsidy.
        // This will override the calculated subsidy.
        // This field will be set to null after any amendment and recalculation is done 
        [PropID(6332)]
        public AnswerLight<decimal?> SubsidyOverride { get; internal set; }

        #region Gross Total

        #region ____Unit Totals____        

        /// <summary>
        /// Subsidy keeps only GrossTotal, Total and Inflated at the unit level, with no VAT amount
        /// or account code, and only a GrossTotal at the grand level.
        /// </summary>
        [PropID(5948)]
        public AnswerLight<decimal?> UnitTotalSubsidy_GrossTotal { get; internal set; }

        [PropID(5950)]
        public AnswerLight<decimal?> UnitTotalSubsidy_Total { get; internal set; }

        [PropID(5949)]
        public AnswerLight<decimal?> UnitTotalSubsidy_Inflated { get; internal set; }

        #endregion ____Unit Totals____

        [PropID(5487)]
        public AnswerLight<decimal?> GrandTotalSubsidy_GrossTotal { get; internal set; }
        #endregion

        #endregion

        #region Sub Total of Scheme (Total - DevCostsFinancial)

        /// <summary>
        /// This is used only to check the configuration of the appraisal.
        /// </summary>
        [PropID(5888)]
        public Answer<decimal> TotalSchemeCost { get; internal set; } 

        #region Output Measures

        /// <summary>
        /// The per-unit and per-person scheme measures are nullable, while TotalSchemeCost itself
        /// is a non-nullable Answer&lt;decimal&gt;.
        /// </summary>
        [PropID(5898)]
        public AnswerLight<decimal?> TotalSchemeCostPerUnit { get; internal set; }
        [PropID(5897)]
        public AnswerLight<decimal?> TotalSchemeCostPerPerson { get; internal set; }

        // TotalSchemeCost x 100 / MarketValue
        [PropID(5896)]
        public Answer<decimal?> TotalSchemeCostPcMSV { get; internal set; }

        /// <summary>
        /// Those names use "Pc" for the per-square-metre and per-habitable-room figures, where fees
        /// and other costs use "PerM2" and "PerHabRoom". Search by both spellings when tracing
        /// these measures.
        /// </summary>
        [PropID(5071)]
        public AnswerLight<decimal?> TotalSchemeCostPcM2 { get; internal set; }
        [PropID(5072)]
        public AnswerLight<decimal?> TotalSchemeCostPcHabRoom { get; internal set; }

        #endregion

        #endregion

        #region Adjustment
        
        // AmountToDetermineIRRSMP
        [PropID(5893)]
        public Answer<decimal?> TotalSchemeCostAdjustment { get; internal set; }

        #region Output Measures

        /// <summary>
        /// Both adjustment percentages are typed decimal, not decimal?, although the adjustment
        /// amount they relate to is decimal?. Readers of them get a number, never null.
        /// </summary>
        [PropID(5894)]
        public Answer<decimal> TotalSchemeCostAdjustmentPcMSV { get; internal set; }

        /// <summary>
        /// CapitalContribution sits among the adjustment measures and is nullable, unlike the two
        /// percentages around it.
        /// </summary>
        [PropID(5077)]
        public Answer<decimal?> CapitalContribution { get; internal set; }

        [PropID(5895)]
        public Answer<decimal> TotalSchemeCostAdjustmentPcTSC { get; internal set; }

        #endregion

        #endregion
        #region Total Scheme

        /// <summary>
        /// Cost of the scheme before interest, worked out on each read from four other answers.
        /// Nothing is cached, so a change to any of them shows up on the next read.
        /// </summary>
        public decimal TotalSchemeCostExInterest
        {
            // Adds the acquisition, works, fees and other cost values. The parentheses only group
            // the first two terms. Example: 100000 + 250000 + 30000 + 20000 gives 400000. Decimal
            // addition throws OverflowException if the sum goes past decimal's range.
            get { return (TotalAcqCost.GetValue() + TotalWksCost.GetValue()) + TotalFeesCost.GetValue() + TotalOtherCost.GetValue(); }
        }

        /// <summary>
        /// Builds on TotalSchemeCostExInterest, so it adds the same four cost values on every read
        /// before taking subsidy away.
        /// </summary>
        public decimal TotalSchemeCostExInterestMinusSubsidy
        {
            // TotalSubsidy is an Answer<decimal>, so GetValue gives a plain number. Continuing the
            // example, 400000 minus a subsidy of 50000 gives 350000. A negative subsidy would
            // raise the result.
            get {  return TotalSchemeCostExInterest - TotalSubsidy.GetValue(); }
        }

        #region Output Measures

        /// <summary>
        /// The ex-VAT totals for acquisition and works, acquisition, works, fees, other costs and
        /// the whole scheme are all typed decimal, not decimal?. Code that reads them does not need
        /// a null check on the value.
        /// </summary>
        [PropID(5144)]
        public AnswerLight<decimal> TotalAcqAndWorksExVat { get; internal set; }
        [PropID(5145)]
        public AnswerLight<decimal> TotalAcqCostExVat { get; internal set; }
        [PropID(5143)]
        public AnswerLight<decimal> TotalWksCostExVat { get; internal set; }
        [PropID(5147)]
        public AnswerLight<decimal> TotalFeesCostExVat { get; internal set; }
        [PropID(5152)]
        public AnswerLight<decimal> TotalOtherCostExVat { get; internal set; }
        [PropID(5150)]
        public AnswerLight<decimal> TotalSchemeCostExVat { get; internal set; }
        /// <summary>
        /// From here the acquisition-and-works measures switch to decimal?, so they can hold no
        /// value, unlike the ex-VAT totals above.
        /// </summary>
        [PropID(5837)]
        public AnswerLight<decimal?> TotalAcqAndWksCostPcMSV { get; internal set; }
        [PropID(5838)]
        public AnswerLight<decimal?> TotalAcqAndWksCostPcPerson { get; internal set; }
        [PropID(5840)]
        public AnswerLight<decimal?> TotalAcqAndWksCostPcUnit { get; internal set; }
        [PropID(5839)]
        public AnswerLight<decimal?> TotalAcqAndWksCostPcTsc { get; internal set; }
        [PropID(5841)]
        public AnswerLight<decimal?> TotalAcqAndWorks { get; internal set; }
        /// <summary>
        /// The net and gross floor area measures are paired with WorksCostPerNetFloorArea and
        /// WorksCostPerGrossFloorArea below. The formulas noted there divide by GIA and by storage
        /// floor area.
        /// </summary>
        [PropID(5368)]
        public AnswerLight<decimal?> AcquisitionAndWorksPerNetFloorArea { get; internal set; }
        [PropID(5367)]
        public AnswerLight<decimal?> AcquisitionAndWorksPerGrossFloorArea { get; internal set; }

        //WksCost / GIA
        [PropID(6250)]
        public AnswerLight<decimal?> WorksCostPerNetFloorArea { get; internal set; }

        //WksCost / Storage Floor Area
        [PropID(6249)]
        public AnswerLight<decimal?> WorksCostPerGrossFloorArea { get; internal set; }

        // TotalWorksCost x 100 / MarketValue
        [PropID(5912)]
        public AnswerLight<decimal?> TotalWorksAsPercentOfMarketValue { get; internal set; }
        #endregion

        #endregion

        #region Funding

        #region Loan

        /// <summary>
        /// The loan totals use Answer&lt;decimal&gt;. The per-unit and per-person loan figures
        /// below are also non-nullable, unlike most per-unit measures in this class.
        /// </summary>
        [PropID(5891)]
        public Answer<decimal> TotalLoan { get; internal set; }

        [PropID(5892)]
        public Answer<decimal> DiscountedTotalLoan { get; internal set; }

        #region Output Measures

        [PropID(5890)]
        public AnswerLight<decimal> TotalLoanPerUnit { get; internal set; }
        [PropID(5889)]
        public AnswerLight<decimal> TotalLoanPerPerson { get; internal set; }

        #endregion

        #endregion

        #endregion

        #region Cashflow

        /// <summary>
        /// A boolean flag stored in the cashflow region, next to the cashflow output measures.
        /// </summary>
        [PropID(6318)]
        public Answer<bool> CanReclaimVAT { get; internal set; }

        #region Output Measures2

        /// <summary>
        /// The first and last cashflow event dates are typed string, not DateTime. Code that orders
        /// or compares them has to parse the text first.
        /// </summary>
        [PropID(5456)]
        public Answer<string> DateFirstCashflowEvent { get; internal set; }
        [PropID(5457)]
        public Answer<string> DateLastCashflowEvent { get; internal set; }

        /// <summary>
        /// The cumulative and combined cashflow totals are non-nullable AnswerLight&lt;decimal&gt;
        /// values.
        /// </summary>
        [PropID(5849)]
        public AnswerLight<decimal> TotalCumulativeCashflow { get; internal set; }

        [PropID(5853)]
        public AnswerLight<decimal> TotalCumulativeCumulativeCashflow { get; internal set; }

        [PropID(5852)]
        public AnswerLight<decimal> TotalCashflowAndInterest { get; internal set; }

        /// <summary>
        /// Remaining balance uses the full Answer wrapper, and completeness is an
        /// AnswerLight&lt;bool&gt;. These two sit side by side with different wrapper kinds.
        /// </summary>
        [PropID(5850)]
        public Answer<decimal> TotalRemainingBalanceToForecast { get; internal set; }
        [PropID(5851)]
        public AnswerLight<bool> IsDevCashflowComplete { get; internal set; }

        /// <summary>
        /// A boolean answer placed among the interest figures.
        /// </summary>
        [PropID(6337)]
        public Answer<bool> UseCompoundDevInterest { get; internal set; }

        /// <summary>
        /// TotalInterest and TotalInterestCost are both non-nullable Answer&lt;decimal&gt;.
        /// SumAllInterestWeights below uses AnswerLight.
        /// </summary>
        [PropID(5865)]
        public Answer<decimal> TotalInterest { get; internal set; }

        [PropID(5866)]
        public Answer<decimal> TotalInterestCost { get; internal set; }

        [PropID(5215)]
        public AnswerLight<decimal> SumAllInterestWeights { get; internal set; }

        /// <summary>
        /// Interest measures mix nullability: per unit, per person and percent of market value are
        /// decimal, while percent of scheme cost, per square metre and per habitable room are
        /// decimal?.
        /// </summary>
        [PropID(5870)]
        public AnswerLight<decimal> TotalInterestPerUnit { get; internal set; }

        [PropID(5869)]
        public AnswerLight<decimal> TotalInterestPerPerson { get; internal set; }

        //TotalInterest x 100 / MarketValue
        [PropID(5867)]
        public AnswerLight<decimal> TotalInterestPcMSV { get; internal set; }

        //TotalInterest x 100 / TotalSchemeCost
        [PropID(5868)]
        public AnswerLight<decimal?> TotalInterestPcTSC { get; internal set; }

        //TotalInterest / GrossFloorArea
        [PropID(5069)]
        public AnswerLight<decimal?> TotalInterestPcM2 { get; internal set; }

        //TotalInterest / HabitableRooms
        [PropID(5070)]
        public AnswerLight<decimal?> TotalInterestPcHabRoom { get; internal set; }

        #endregion

        #endregion

        #region Subsidy

        /// <summary>
        /// LoanRateChange is declared in the subsidy region, next to TotalSubsidy, rather than with
        /// the loan figures.
        /// </summary>
        [PropID(6320)]
        public Answer<decimal> LoanRateChange { get; internal set; }

        #region SubTotal

        /// <summary>
        /// TotalSubsidy is the answer subtracted in TotalSchemeCostExInterestMinusSubsidy. A change
        /// to its type or meaning changes that total.
        /// </summary>
        [PropID(5899)]
        public Answer<decimal> TotalSubsidy { get; internal set; }

        #endregion

        #region Output Measures

        /// <summary>
        /// Subsidy per unit, per person, per square metre and per scheme cost are nullable.
        /// TotalUnitSubsidy below is non-nullable.
        /// </summary>
        [PropID(5900)]
        public AnswerLight<decimal?> TotalSubsidyPerUnit { get; internal set; }
        [PropID(5901)]
        public AnswerLight<decimal?> TotalSubsidyPerPerson { get; internal set; }

        [PropID(5902)]
        public AnswerLight<decimal?> TotalSubsidyPerM2 { get; internal set; }

        [PropID(5903)]
        public AnswerLight<decimal?> TotalSubsidyPerTSC { get; internal set; }

        [PropID(5904)]
        public AnswerLight<decimal> TotalUnitSubsidy { get; internal set; }

        #endregion

        #endregion

        #region Income - Year 1 Summary

        /// <summary>
        /// The inflation allowance is a non-nullable Answer&lt;decimal&gt; at the head of the
        /// year-one summary.
        /// </summary>
        [PropID(5384)]
        public Answer<decimal> AllowanceInflationToHandover { get; internal set; }

        #region Output Measures

        [PropID(5877)]
        public AnswerLight<decimal> TotalRentAllowanceYear1 { get; internal set; }
        /// <summary>
        /// LastSavedBy is the only property in this part that carries DoNotTriggerChange and a
        /// cConsolidationBehaviour attribute (set to None). It holds text rather than a figure.
        /// </summary>
        [PropID(5535)]
        [DoNotTriggerChange]
        [cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
        public Answer<string> LastSavedBy { get; internal set; }

        /// <summary>
        /// The three land discount figures (market value, value, and value as a share of
        /// acquisition cost) are all nullable.
        /// </summary>
        [PropID(5534)]
        public AnswerLight<decimal?> LandDiscountMarketValue { get; internal set; }

        [PropID(5536)]
        public AnswerLight<decimal?> LandDiscountValue { get; internal set; }

        [PropID(5537)]
        public AnswerLight<decimal?> LandDiscountValuePcAcqCost { get; internal set; }

        /// <summary>
        /// The year selector is a byte?, so it holds 0 to 255 or no value. The YearX rent figures
        /// that follow are nullable decimals.
        /// </summary>
        [PropID(5109)]
        public AnswerLight<byte?> YearXRentYieldYear { get; internal set; }

        [PropID(5153)]
        public AnswerLight<decimal?> YearXNetRent { get; internal set; }

        //YearXNetRent * 100 / GDV 
        [PropID(5253)]
        public AnswerLight<decimal?> YearXNetRentPcMSV { get; internal set; }

        /// <summary>
        /// The YearX net rent ratios cover scheme cost and acquisition cost, alongside the market
        /// value ratio whose formula is noted above.
        /// </summary>
        [PropID(6257)]
        public AnswerLight<decimal?> YearXNetRentPcTSC { get; internal set; }

        [PropID(5252)]
        public AnswerLight<decimal?> YearXNetRentPcAcqCost { get; internal set; }

        /// <summary>
        /// Gross rent for the selected year comes with three ratios, against market value, scheme
        /// cost and acquisition cost, matching the net rent set.
        /// </summary>
        [PropID(5135)]
        public AnswerLight<decimal?> YearXGrossRent { get; internal set; }
        [PropID(5302)]
        public AnswerLight<decimal?> YearXGrossRentPcMSV { get; internal set; }
        [PropID(5303)]
        public AnswerLight<decimal?> YearXGrossRentPcTSC { get; internal set; }
        [PropID(5301)]
        public AnswerLight<decimal?> YearXGrossRentPcAcqCost { get; internal set; }
        /// <summary>
        /// The Year1 gross rent ratios repeat the YearX pattern for year one. All three are
        /// nullable.
        /// </summary>
        [PropID(5300)]
        public AnswerLight<decimal?> Year1GrossRentPcMSV { get; internal set; }
        [PropID(6251)]
        public AnswerLight<decimal?> Year1GrossRentPcTSC { get; internal set; }
        [PropID(5299)]
        public AnswerLight<decimal?> Year1GrossRentPcAcqCost { get; internal set; }

        //Year1NetRent * 100 / MarketValue
        [PropID(6254)]
        public AnswerLight<decimal?> Year1NetRentPcMSV { get; internal set; }

        /// <summary>
        /// The Year1 net rent ratios to scheme cost and acquisition cost sit next to the market
        /// value ratio above.
        /// </summary>
        [PropID(6255)]
        public AnswerLight<decimal?> Year1NetRentPcTSC { get; internal set; }

        [PropID(6253)]
        public AnswerLight<decimal?> Year1NetRentPcAcqCost { get; internal set; }

        /// <summary>
        /// Gross rent plus service charges and ground rent uses the full Answer wrapper, as do
        /// Year1NetRent and the figure below.
        /// </summary>
        [PropID(6339)]
        public Answer<decimal?> Year1GrossRentPlusServiceChargesAndGroundRent { get; internal set; }

        [PropID(6252)]
        public Answer<decimal?> Year1NetRent { get; internal set; }

        /// <summary>
        /// The name ends in a number that differs from its own PropID. Identify this property by
        /// its PropID, not by that suffix.
        /// </summary>
        [PropID(6101)]
        public Answer<decimal?> Year1GrossRent5218 { get; internal set; }

        #endregion

        #region Income

        #region Approved Rent

        /// <summary>
        /// Approved year-one rent splits gross rent into residential and commercial parts. Only the
        /// residential part uses Answer; the total and commercial parts use AnswerLight.
        /// </summary>
        [PropID(5122)]
        public AnswerLight<decimal?> Year1GrossRent { get; internal set; }
        [PropID(5127)]
        public Answer<decimal?> Year1GrossRentResidential { get; internal set; }
        [PropID(5123)]
        public AnswerLight<decimal?> Year1GrossRentCommercial { get; internal set; }

        /// <summary>
        /// Service charges are non-nullable, while service cost, ground rent and other income are
        /// nullable.
        /// </summary>
        [PropID(5131)]
        public AnswerLight<decimal> Year1ServiceCharges { get; internal set; }

        [PropID(5132)]
        public Answer<decimal?> Year1ServiceCost { get; internal set; }

        [PropID(5124)]
        public AnswerLight<decimal?> Year1GroundRent { get; internal set; }

        [PropID(5125)]
        public AnswerLight<decimal?> Year1OtherIncome { get; internal set; }

        #endregion

        #region Outgoings

        /// <summary>
        /// In the outgoings, the managing agent figure is AnswerLight&lt;decimal&gt;, management
        /// and allowances are Answer&lt;decimal&gt;, and management and maintenance is nullable.
        /// </summary>
        [PropID(5136)]
        public AnswerLight<decimal> Year1ManAgent { get; internal set; }

        [PropID(5129)]
        public AnswerLight<decimal?> Year1ManAndMaint { get; internal set; }

        [PropID(5128)]
        public Answer<decimal> Year1Managment { get; internal set; }

        [PropID(5138)]
        public Answer<decimal> Year1Allowances { get; internal set; }

        #endregion

        /// <summary>
        /// The cost rent figures (annual ex service cost, weekly, monthly, and commercial per m²
        /// and per ft² per year) are all non-nullable decimals. Only the weekly ex-service-costs
        /// figure uses AnswerLight.
        /// </summary>
        [PropID(5118)]
        public Answer<decimal> Year1CostRentExServiceCost { get; internal set; }
        [PropID(5119)]
        public AnswerLight<decimal> CostRentPerWeekExServiceCosts { get; internal set; }
        [PropID(5120)]
        public Answer<decimal> ServiceCostPW { get; internal set; }
        [PropID(5121)]
        public Answer<decimal> ResidentialCostRentPerMonth { get; internal set; }

        [PropID(5115)]
        public Answer<decimal> ResidentialCostRentPerWeek { get; internal set; }
        [PropID(5116)]
        public Answer<decimal> CommercialRentWeekM2PerYear { get; internal set; }
        [PropID(5117)]
        public Answer<decimal> CommercialRentWeekFt2PerYear { get; internal set; }

        #endregion

        #region Output Measures2

        /// <summary>
        /// Year-one allowances and total income are non-nullable, while income per unit and per
        /// person are nullable.
        /// </summary>
        [PropID(5916)]
        public AnswerLight<decimal> TotalYear1Allowances { get; internal set; }

        [PropID(5913)]
        public AnswerLight<decimal> TotalIncome { get; internal set; }
        [PropID(5914)]
        public AnswerLight<decimal?> TotalIncomePerUnit { get; internal set; }
        [PropID(5915)]
        public AnswerLight<decimal?> TotalIncomePerPerson { get; internal set; }
        /// <summary>
        /// The maintenance, reinstatement, other allowance, major repairs and voids figures hold
        /// plain decimals. Year1NetIncome alone is nullable.
        /// </summary>
        [PropID(5126)]
        public Answer<decimal> Year1Maintenance { get; internal set; }
        [PropID(5130)]
        public Answer<decimal> Year1ReinstatementCost { get; internal set; }
        [PropID(5137)]
        public Answer<decimal> Year1AnotherAllowance { get; internal set; }
        [PropID(5139)]
        public AnswerLight<decimal> Year1MajorRepairs { get; internal set; }
        [PropID(5134)]
        public Answer<decimal> Year1VoidsAndBadDebts { get; internal set; }
        [PropID(5133)]
        public AnswerLight<decimal?> Year1NetIncome { get; internal set; }

        /// <summary>
        /// The cost rent per net floor area figures, ex and inc service costs, and
        /// ResidentialCostRent are non-nullable AnswerLight&lt;decimal&gt;. UnsoldEquityShare is
        /// nullable.
        /// </summary>
        [PropID(5165)]
        public AnswerLight<decimal> CostRentPerNetFloorAreaExServiceCosts { get; internal set; }
        [PropID(5452)]
        public AnswerLight<decimal> CostRentPerNetFloorAreaIncServiceCosts { get; internal set; }
        [PropID(5732)]
        public AnswerLight<decimal> ResidentialCostRent { get; internal set; }
        [PropID(5298)]
        public AnswerLight<decimal?> UnsoldEquityShare { get; internal set; }
        /// <summary>
        /// The net present value of the net rent uses the full Answer wrapper with a decimal value.
        /// </summary>
        [PropID(5688)]
        public Answer<decimal> NetPresentValueOfNetRentAppraisal { get; internal set; }
        // SMP Calculations Output Measures

        [PropID(6256)]
        public AnswerLight<decimal> Year1OpeningLoan { get; internal set; }

        #region Property defining rent mode

        //**
        //** This must be set during on FirstCalc of appraisal
        //** after the various rent properties have been calculated.
        //**
        //** Note: Currenlt the Phased & Different Rates == "Variable Rent" mode,
        //**       but left as two props to allow for possible future variations.
        //**

        [PropID(6259)]
        public AnswerLight<bool> IsPhased { get; internal set; }

        /// <summary>
        /// Paired with IsPhased. Both are AnswerLight&lt;bool&gt;, so each holds only true or
        /// false, with no third state.
        /// </summary>
        [PropID(6260)]
        public AnswerLight<bool> IsPhasedAndDifferentRates { get; internal set; }

        #endregion

        #endregion

        #endregion
    }
}
