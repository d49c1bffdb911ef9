/*
 * Combines a set of business appraisals into one consolidated appraisal, so that
 * consolidation-level totals, dates, NPV and cashflows are built from the appraisals held in
 * Appraisals. Load reads the consolidation XML, and Deserialize builds one cBusinessAppraisal per
 * editable appraisal. RecalculateAll then fills every PropID answer by reflection (sum, max, min,
 * first, last or average across the appraisals) and invokes every public method that carries
 * DependsOn or Affects attributes. The constructor starts a background job that waits on
 * LtcfSignal and ProductSummarySignal: it rebuilds either the combined cashflow from each
 * appraisal's loan cashflows or the LTCF model, and then the product summary list. StopThreads and
 * Dispose tear that job down. The _units cache is shared between the UnitTypes getter and
 * CalculateSchemes, and both guard it with a lock on Appraisals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRABETRO.BL.Core;
using System.Linq;
using Interfaces;
using LandscapeHelper;
using ConfigurationSettings;
using ProValCashflow;
namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Consolidated appraisal that holds no unit or cost data of its own: almost every value is
    /// derived from the child appraisals in Appraisals, and setters are internal so only this
    /// assembly can replace the answers.
    /// </summary>
    public class cConsolidation : cAppraisalSharedProperies, IProVal, IHaveAppraisal, ICalculator
    {
        public QueueNode QueueNode_UpdateCashflowAcquisitionTotals { get; set; }

        public QueueNode QueueNode_UpdateCashflowWorksTotals { get; set; }

        public QueueNode QueueNode_UpdateCashflowOtherCostTotals { get; set; }

        public QueueNode QueueNode_UpdateCashflowFeesTotals { get; set; }

        public QueueNode QueueNode_RecalculateSubsidySourceTotals { get; set; }

        public QueueNode QueueNode_CalculateTotalSpendInTSCAvailable { get; set; }

        public QueueNode QueueNode_CalculateMajorRepairsTotalAtYearX { get; set; }

        public QueueNode QueueNode_CalculateYear1ServiceCharges { get; set; }

        public QueueNode QueueNode_CalculateYear1ServiceCost { get; set; }

        public QueueNode QueueNode_CalculateYear1GroundRent { get; set; }

        public QueueNode QueueNode_CalculateYear1OtherIncome { get; set; }

        public QueueNode QueueNode_CalculateYear1ManAgent { get; set; }

        public QueueNode QueueNode_CalculateYear1ReinstatementCost { get; set; }

        public QueueNode QueueNode_CalculateYear1AnotherAllowance { get; set; }

        public QueueNode QueueNode_CalculateYear1MajorRepairs { get; set; }

        public QueueNode QueueNode_CalculateYear1VoidsAndBadDebts { get; set; }

        public QueueNode QueueNode_CalculatePeakLoanDate { get; set; }

        public QueueNode QueueNode_CalculateDateRevenueFirstExceedsCosts { get; set; }

        public QueueNode QueueNode_CalculatePeakCumulativeDebtDate { get; set; }

        public QueueNode QueueNode_CalculateCumulativeBreakevenData { get; set; }

        public QueueNode QueueNode_CalculatePeakLoan { get; set; }

        public QueueNode QueueNode_CalculateLastCumulativeBreakevenDate { get; set; }

        public QueueNode QueueNode_CalculateYear1GrossRentPlusServiceChargesAndGroundRent { get; set; }

        public QueueNode QueueNode_CalculateTotalInterestCost { get; set; }

        public QueueNode QueueNode_CalculateTotalWorks { get; set; }

        public QueueNode QueueNode_CalculateTotalFees { get; set; }

        public QueueNode QueueNode_CalculateTotalCosts { get; set; }

        public QueueNode QueueNode_CalculateTotalFunding { get; set; }

        public QueueNode QueueNode_CalculateSalesReceipts { get; set; }

        public QueueNode QueueNode_CalculateLoanAdjustment { get; set; }

        public QueueNode QueueNode_CalculateNetPresentValueOfNetRentAppraisal { get; set; }

        public QueueNode QueueNode_CalculateConNetPresentValueOfNetRentPlusCapValMinusLoan { get; set; }

        public QueueNode QueueNode_CalculatePeakDevCashflow { get; set; }

        public QueueNode QueueNode_CalculateHandOverDate { get; set; }

        public QueueNode QueueNode_CalculateOrganisation { get; set; }

        public QueueNode QueueNode_CalculateTotalSchemeCost { get; set; }

        public QueueNode QueueNode_CalculateProductsSummaryItems { get; set; }

        public QueueNode QueueNode_CalculateProductSummaryList { get; set; }

        public QueueNode QueueNode_CalculateFirstHandoverDate { get; set; }

        public QueueNode QueueNode_CalculateSchemes { get; set; }

        public QueueNode QueueNode_CalculateTotalAcquisition { get; set; }

        public QueueNode QueueNode_CalculateTotalInterest { get; set; }

        public QueueNode QueueNode_CalculateTotalTotalSubsidy { get; set; }


        /// <summary>
        /// The DependsOn(6687, ...) attributes below name this PropID, so this collection of child
        /// appraisals is the input of nearly every Calculate method in the class.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [ PropID(6687) ]
        public cBusinessAppraisals Appraisals { get; internal set; }

        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [ PropID(6688) ]
        public cBusinessAppraisal ConsolidationAppraisal { get; internal set; }

        /// <summary>
        /// Long-term cashflow model used when ShowCombinedCashflow is off; GetLTCFBase returns it
        /// and LTCFCalc recalculates it on that path.
        /// </summary>
        [ PropID(6689) ]
        public cConsolidationLTCF LTCF { get; internal set; }

        /// <summary>
        /// Chooses between the two cashflow models: the combined Cashflow when ShowCombinedCashflow
        /// is on, otherwise the LTCF model through GetLTCFBase.
        /// </summary>
        public override Interfaces.ILTCFInfo GetLTCF()
        {
            if ( ShowCombinedCashflow )
            {
                return Cashflow;
            }
            return GetLTCFBase();
        }

        /// <summary>
        /// Always the LTCF model, even when the combined cashflow is shown, because callers asking
        /// for the base type need the cLTCFBase instance.
        /// </summary>
        public override cLTCFBase GetLTCFBase()
        {
            return LTCF;
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [DoNotInitialise]
        public cConsolidation Consolidation
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Cached union of the child appraisals' units; CalculateSchemes sets it to null so the
        /// next UnitTypes read rebuilds it.
        /// </summary>
        cUnitTypes _units;

        /// <summary>
        /// Lazily rebuilt list of every unit across all appraisals; the rebuild runs when the cache
        /// is null or empty.
        /// </summary>
        public override cUnitTypes UnitTypes
        {
            get
            {
                // Locking on Appraisals serialises the rebuild with CalculateSchemes, which clears
                // the cache under the same lock, so a reader never sees a half-filled list.
                lock (Appraisals)
                {
                    if
                        (_units == null
                        || _units.Count == 0)
                    {
                        // The new collection is created with this consolidation as parent and
                        // int.MinValue as its property id, and is then filled by reference with
                        // the child appraisals' own unit objects.
                        _units = new cUnitTypes(this, int.MinValue);
                        foreach (cBusinessAppraisal businessAppraisal in Appraisals)
                        {
                            foreach (cUnitType unit in businessAppraisal.UnitTypes)
                            {
                                // Only units with a positive SafeUnits count are kept; for
                                // example, unit types with 0, 4 and 2 units contribute just the
                                // last two entries.
                                if (unit.SafeUnits > 0)
                                {
                                    _units.Add(unit);
                                }
                            }
                        }
                    }
                }
                return _units;
            }
            internal set
            {
            }
        }

        Answer<string> _consolidationName;

        [ PropID(6691) ]
        public Answer<string> ConsolidationName
        {
            get { return _consolidationName; }
            internal set { _consolidationName = value; }
        }

        /// <summary>
        /// Always true for this class, which tells shared base-class code it is working on a
        /// consolidation rather than a single appraisal.
        /// </summary>
        public override bool IsConsolidation
        {
            get { return true; }
        }

        [ PropID(6692) ]
        public Answer<int> Schemes { get; internal set; }

        [ PropID(6694) ]
        public Answer<decimal> TotalAcquisition { get; internal set; }

        [ PropID(6697) ]
        public Answer<decimal> TotalWorks { get; internal set; }

        [ PropID(6698) ]
        public Answer<decimal> TotalFees { get; internal set; }

        [ PropID(6699) ]
        public Answer<decimal> TotalOtherCosts { get; internal set; }

        [ PropID(6701) ]
        public Answer<decimal> TotalCosts { get; internal set; }

        [ PropID(6702) ]
        public Answer<decimal> TotalFunding { get; internal set; }

        [ PropID(6703) ]
        public Answer<decimal> SalesReceipts { get; internal set; }

        [ PropID(6704) ]
        public Answer<decimal> LoanAdjustment { get; internal set; }

        [ PropID(6807) ]
        public Answer<decimal> PeakDevCashflow { get; internal set; }

        [ PropID(6808) ]
        public Answer<DateTime> PeakDevCashflowDate { get; internal set; }

        /// <summary>
        /// The four Business*Costs properties flatten each appraisal's cost lines in appraisal
        /// order, lazily, so each enumeration re-reads the current Appraisals collection.
        /// </summary>
        public IEnumerable<cAcquisitionCost> BusinessAcquisitionCosts
        {
            get
            {
                foreach (cBusinessAppraisal appraisal in Appraisals)
                {
                    foreach (cAcquisitionCost cost in appraisal.BusinessAcquisitionCosts)
                    {
                        yield return cost;
                    }
                }
            }
        }

        public IEnumerable<cWorkCost> BusinessWorksCosts
        {
            get
            {
                foreach (cBusinessAppraisal appraisal in Appraisals)
                {
                    foreach (cWorkCost cost in appraisal.BusinessWorksCosts)
                    {
                        yield return cost;
                    }
                }
            }
        }

        public IEnumerable<cFeeCost> BusinessFeeCosts
        {
            get
            {
                foreach (cBusinessAppraisal appraisal in Appraisals)
                {
                    foreach (cFeeCost cost in appraisal.BusinessFeeCosts)
                    {
                        yield return cost;
                    }
                }
            }
        }

        public IEnumerable<cOtherCost> BusinessOtherCosts
        {
            get
            {
                foreach (cBusinessAppraisal appraisal in Appraisals)
                {
                    foreach (cOtherCost cost in appraisal.BusinessOtherCosts)
                    {
                        yield return cost;
                    }
                }
            }
        }

        /// <summary>
        /// Gives a unit's handover offset in months from the consolidation's first handover, using
        /// Injection.MonthsDifference.
        /// </summary>
        internal int GetLongTermOffset(IHandoverOffset unit)
        {

            // A year outside 2000–3000 is treated as an unset date (for example DateTime.MinValue,
            // year 1), so the handover date is recalculated from the appraisals before it is used.
            if ( FirstHandoverDate.GetValue().Year < 2000 || FirstHandoverDate.GetValue().Year > 3000 )
            {
                CalculateHandOverDate();
            }

            // If the date is still outside the range after recalculating, for example when no
            // appraisal has a handover date, the offset is 0 rather than a difference measured
            // against an unset date.
            if ( FirstHandoverDate.GetValue().Year < 2000 || FirstHandoverDate.GetValue().Year > 3000 )
                return 0;
            else
                return Injection.MonthsDifference(FirstHandoverDate.GetValue(), unit.GetHandoverDate());
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
        }

        #region Calculation Functions
        [DependsOn(6687)]
        public void CalculateSchemes()
        {
            // The count and the cache reset happen under the same lock as the UnitTypes rebuild,
            // so a change in the number of schemes forces the unit list to be rebuilt on its next
            // read.
            lock (Appraisals)
            {
                Schemes.SetValue(Appraisals.Count);
                _units = null;
            }
        }

        /// <summary>
        /// This and the following Calculate methods each sum one answer across every appraisal; the
        /// paired DependsOn ids tie them to the Appraisals collection (6687) and to the matching
        /// property on each child, so a change in either reruns the sum.
        /// </summary>
        [DependsOn(6687)]
        [DependsOn(6687, 5829)]
        public override void CalculateSumUnits()
        {
            SumUnits.SetValue(Appraisals.Sum(a => a.SumUnits.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5860)]
        public override void CalculateTotalHabRooms()
        {
            TotalHabRooms.SetValue(Appraisals.Sum(a => a.TotalHabRooms.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5861)]
        public override void CalculateTotalInitialSales()
        {
            TotalInitialSales.SetValue(Appraisals.Sum(a => a.TotalInitialSales.GetValue()));
        }

        /// <summary>
        /// TotalFunding is written here with the same subsidy sum that CalculateTotalFunding also
        /// computes, so both answers hold the appraisals' combined TotalSubsidy.
        /// </summary>
        [DependsOn(6687)]
        [DependsOn(6687, 5899), DependsOn(6687, 5812)]
        public override void CalculateTotalSubsidy()
        {
            TotalSubsidy.SetValue(Appraisals.Sum(a => a.TotalSubsidy.GetValue()));
            TotalFunding.SetValue(Appraisals.Sum(a => a.TotalSubsidy.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5876)]
        public override void CalculateTotalPersons()
        {
            TotalPersons.SetValue(Appraisals.Sum(a => a.TotalPersons.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5498)]
        public override void CalculateGrossArea()
        {
            GrossArea.SetValue(Appraisals.Sum(a => a.GrossArea.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5871)]
        public override void CalculateTotalMarketSalesValue()
        {
            TotalMarketSalesValue.SetValue(Appraisals.Sum(a => a.TotalMarketSalesValue.GetValue()));
        }

        /// <summary>
        /// Reads each appraisal's TotalAcqCost, which has a different name from the consolidation
        /// answer it fills; RecalculateAll's reflection pass cannot pair the two, so this explicit
        /// method does the sum.
        /// </summary>
        [DependsOn(6687)]
        [DependsOn(6687, 5842)]
        [DependsOn(5842)]
        public void CalculateTotalAcquisition()
        {
            TotalAcquisition.SetValue(Appraisals.Sum(a => a.TotalAcqCost.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5865)]
        [DependsOn(5865)]
        public override void CalculateTotalInterest()
        {
            TotalInterest.SetValue(Appraisals.Sum(a => a.TotalInterest.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5866)]
        [DependsOn(5866)]
        public void CalculateTotalInterestCost()
        {
            TotalInterestCost.SetValue(Appraisals.Sum(a => a.TotalInterestCost.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5905)]
        [DependsOn(5905)]
        public void CalculateTotalWorks()
        {
            TotalWorks.SetValue(Appraisals.Sum(a => a.TotalWksCost.GetValue()));
        }


        [DependsOn(6687)]
        [DependsOn(6687, 5146)]
        [DependsOn(5146)]
        public void CalculateTotalFees()
        {
            TotalFees.SetValue(Appraisals.Sum(a => a.TotalFeesCost.GetValue()));
        }


        [DependsOn(6687)]
        [DependsOn(6687, 5149)]
        [DependsOn(5149)]
        public override void CalculateTotalOtherCosts()
        {
            TotalOtherCosts.SetValue(Appraisals.Sum(a => a.TotalOtherCost.GetValue()));
        }

        /// <summary>
        /// TotalCosts is the sum of each appraisal's own TotalSchemeCost, not of the
        /// consolidation's TotalSchemeCost computed in CalculateTotalSchemeCost.
        /// </summary>
        [DependsOn(6687)]
        [DependsOn(6687, 5888)]
        [DependsOn(5888)]
        public void CalculateTotalCosts()
        {
            TotalCosts.SetValue(Appraisals.Sum(a => a.TotalSchemeCost.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5899)]
        [DependsOn(5899)]
        public void CalculateTotalFunding()
        {
            TotalFunding.SetValue(Appraisals.Sum(a => a.TotalSubsidy.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5861)]
        [DependsOn(5861)]
        public void CalculateSalesReceipts()
        {
            SalesReceipts.SetValue(Appraisals.Sum(a => a.TotalInitialSales.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5562)]
        [DependsOn(5562)]
        public void CalculateLoanAdjustment()
        {
            LoanAdjustment.SetValue(Appraisals.Sum(a => a.LoanAdjustmentAmount.GetValue()));
        }

        /// <summary>
        /// Each RslContribution is cast to decimal? so that the nullable overload of Sum is used,
        /// which skips null contributions instead of failing.
        /// </summary>
        [DependsOn(6687)]
        [DependsOn(6687, 5745)]
        [DependsOn(5745)]
        public override void CalculateCapitalContribution()
        {
            CapitalContribution.SetValue(Appraisals.Sum(a => (decimal?)a.RslContribution.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5445)]
        [DependsOn(5445)]
        public override void CalculateCapitalValueOfScheme()
        {
            CapitalValueOfScheme.SetValue(Appraisals.Sum(a => a.CapitalValueOfScheme.GetValue()));
        }

        /// <summary>
        /// DependsOn(6691) is ConsolidationName's PropID, so renaming the consolidation also reruns
        /// this method and refreshes SchemeName.
        /// </summary>
        [DependsOn(6691)]
        [DependsOn(6687)]
        [DependsOn(6687, 5677)]
        [DependsOn(5677)]
        public override void CalculateNetLoan()
        {
            // SchemeName mirrors ConsolidationName here, and ToString returns SchemeName, so the
            // consolidation shows under its own name.
            SchemeName.SetValue(ConsolidationName.GetValue());
            NetLoan.SetValue(Appraisals.Sum(a => a.NetLoan.GetValue()));
        }

        [DependsOn(6687)]
        [DependsOn(6687, 5688)]
        [DependsOn(5688)]
        public void CalculateNetPresentValueOfNetRentAppraisal()
        {
            NetPresentValueOfNetRentAppraisal.SetValue(Appraisals.Sum(a => a.NetPresentValueOfNetRentAppraisal.GetValue()));
        }

        /// <summary>
        /// Builds the consolidation NPV bottom-up from each valid unit's NPV measured at the
        /// consolidation's handover, rather than summing the appraisals' own NPV answers.
        /// </summary>
        [DependsOn(5473)]
        [DependsOn(6687)]
        [DependsOn(6687, 5113)]
        [DependsOn(5113)]
        public void CalculateConNetPresentValueOfNetRentPlusCapValMinusLoan()
        {
            decimal totalNpv = 0;

            foreach ( cBusinessAppraisal appraisal in Appraisals )
            {
                decimal appNpv = 0;

                foreach (cUnitType units in appraisal.ValidUnits)
                {
                    decimal unitNpv = units.GetNPVAtConsolidationHandover();

                    // Each unit's NPV is per unit and is weighted by its count; for example, an
                    // NPV of 1,000 with 3 units adds 3,000 to that appraisal.
                    appNpv += unitNpv * units.SafeUnits;
                }
              
                totalNpv += appNpv;
            }
            // The same total is written to three NPV answers so that every view of the
            // consolidation NPV agrees; GetNPV calls this method and returns the first of them.
            NetPresentValueOfNetRentPlusCapValMinusLoan.SetValue(totalNpv);
            NetPresentValueAppraisal.SetValue(totalNpv);
            NPV.SetValue(totalNpv);
        }

        /// <summary>
        /// Finds the month with the highest combined cumulative development cashflow across all
        /// appraisals and records whether every appraisal's development cashflow is complete.
        /// </summary>
        [DependsOn( 6687 )]
        [DependsOn(6687, 6662)]
        [DependsOn( 6662 )]
        [DependsOn( 6687, 5851 )]
        [DependsOn( 5851 )]
        [DependsOn( 6687, 5865 )]
        [DependsOn( 5865 )]
        public void CalculatePeakDevCashflow()
        {
            try
            {
                // Month-keyed totals: each appraisal's cumulative cashflow columns are placed on
                // calendar months so that appraisals starting at different dates line up.
                DatedAmounts devCashflow = new DatedAmounts();

                Boolean devComplete = true;

                foreach (cBusinessAppraisal businessAppraisal in Appraisals)
                {
                    AnswerLight<DateTime?> startDate = businessAppraisal.CashflowStartDate;

                    // Only the cumulative cashflow row is used, so the peak found below is the
                    // highest running balance, not the highest single month.
                    cDevCashflowItem dev = businessAppraisal.DevCashflow[DevCashSections.CumulativeCashflow];

                    // One incomplete appraisal makes the consolidation incomplete, because the
                    // flag is ANDed across all of them.
                    devComplete &= businessAppraisal.IsDevCashflowComplete.GetValue();

                    for (int column = 0; column < dev.Count; column++)
                    {
                        // Column n is the month n months after the appraisal's cashflow start; a
                        // null start date makes .Value throw, which the catch below handles.
                        DateTime key = startDate.GetValue().Value.AddMonths( column );

                        decimal cost = dev[column].Value.GetValue();

                        // Months shared by several appraisals add together; for example, A
                        // starting in January with [-10, -30, 5] and B starting in February with
                        // [-20, -5] give January -10, February -50 and March 0.
                        if ( devCashflow.ContainsKey( key ) )
                            devCashflow[key] += cost;
                        else
                            devCashflow.Add( key, cost );
                    }
                }

                // Starts below any real value so the first month always replaces it; with no
                // columns at all, the peak stays decimal.MinValue and the date stays
                // DateTime.MinValue.
                decimal peakCost = decimal.MinValue;

                DateTime peakMonth = DateTime.MinValue;

                // The peak is the largest value, and the strict > keeps the first month met on
                // ties; in the January–March example above, March's 0 is the peak.
                foreach (KeyValuePair<DateTime, decimal> kvp in devCashflow)
                {
                    if (kvp.Value > peakCost)
                    {
                        peakCost = kvp.Value;
                        peakMonth = kvp.Key;
                    }
                }

                PeakDevCashflow.SetValue(peakCost);
                PeakDevCashflowDate.SetValue(peakMonth);

                IsDevCashflowComplete.SetValue(devComplete);
            }
            catch (Exception e) 
            {
                // Any failure, such as a missing start date or cashflow row, is logged and then
                // raised as a calculation exception, so the caller sees that the peak was not
                // produced.
                DebugOnly.Break();
                HelperFuncs.Writeline(e);
                CalculationException.Throw();
            }
        }

        /// <summary>
        /// Sets the consolidation handover to the earliest real handover date among the appraisals.
        /// </summary>
        [DependsOn( 6692 )]
        [DependsOn(6692, 5473)]
        [DependsOn( 5473 )]
        public void CalculateHandOverDate()
        {
            // Starts at DateTime.MaxValue so that any real date replaces it; if no appraisal has a
            // date after DateTime.MinValue, MaxValue is what gets stored.
            DateTime firstHandover = DateTime.MaxValue;
            foreach (cBusinessAppraisal appraisal in Appraisals)
            {
                // DateTime.MinValue marks an appraisal with no handover and is excluded; for
                // example, dates of June, MinValue and March give March.
                if ( appraisal.FirstHandoverDate.GetValue() < firstHandover && appraisal.FirstHandoverDate.GetValue() > DateTime.MinValue )
                    firstHandover = appraisal.FirstHandoverDate.GetValue();
            }

            SchemeHandoverDate.SetValue( firstHandover );
            // FirstHandoverDate copies SchemeHandoverDate, with DateTime.MinValue when it is null;
            // GetLongTermOffset treats such out-of-range years as unset.
            FirstHandoverDate.SetValue( SchemeHandoverDate.GetValue() ?? DateTime.MinValue );
        }

        [DependsOn(6692)]
        [DependsOn(6692, 5704)]
        public void CalculateOrganisation()
        {
            // With no appraisals, Organisation keeps its previous value; otherwise it is taken
            // from the first appraisal only.
            if (Appraisals.Count > 0)
            {
                Organisation.SetValue(Appraisals.First().Organisation.GetValue());
            }
        }

        /// <summary>
        /// The consolidation's scheme cost is rebuilt from its own five totals, each of which is
        /// itself a sum over the appraisals.
        /// </summary>
        [DependsOn(6695)]
        [DependsOn(6694)]
        [DependsOn(6697)]
        [DependsOn(6698)]
        [DependsOn(6699)]
        public void CalculateTotalSchemeCost()
        {
            // For example, acquisition 100, works 500, fees 50, other 20 and interest 30 give 700.
            TotalSchemeCost.SetValue( TotalAcquisition.GetValue()
                                    + TotalWorks.GetValue()
                                    + TotalFees.GetValue()
                                    + TotalOtherCosts.GetValue()
                                    + TotalInterestCost.GetValue() );
        }

        /// <summary>
        /// Changes to any of these totals only set the product summary signal; the background
        /// worker in LTCFCalculator then rebuilds the list, so the work happens off the caller's
        /// thread.
        /// </summary>
        [DependsOn(6692)]
        [DependsOn(6693)]
        [DependsOn(5842)]
        [DependsOn(5905)]
        [DependsOn(5146)]
        [DependsOn(5149)]
        [DependsOn(5865)]
        [DependsOn(5891)]
        [DependsOn(5677)]
        [DependsOn(5899)]
        [DependsOn(5572)]
        [AffectsAttribute(6687, 5306)]
        public void CalculateProductsSummaryItems()
        {
            SetProductSummarySignal();
        }

        /// <summary>
        /// Rebuilds the long-term cashflow and its results; returns 1 on success, and 0 when there
        /// is no combined cashflow or when any step throws.
        /// </summary>
        private int LTCFCalc()
        {
            try
            {
                // Combined mode merges the appraisals' own loan cashflows into Cashflow; otherwise
                // the separate LTCF model is recalculated.
                if ( ShowCombinedCashflow )
                {
                    if ( Cashflow == null )
                    {
                        return 0;
                    }

                    // Set before merging so that cost and subsidy lines from different appraisals
                    // are matched by name when they are combined.
                    Cashflow.FindCostAndSubsidyLinesByName = true;

                    // Subsidy lines and cost totals are pushed into Cashflow first, so the
                    // combined figures reflect the current appraisal values.
                    SyncSubsidySourcesWithCashflow();

                    UpdateCashflowCostTotals();

                    // Each appraisal's combined cashflow is refreshed before its loan cashflows
                    // are collected, so the merge uses current figures.
                    foreach ( cBusinessAppraisal appraisal in Appraisals )
                    {
                        appraisal.CalculateCombinedCashflow( false );
                    }

                    List<CombinedCashflow> cashflows = new List<CombinedCashflow>();

                    // Earliest cashflow start year across all appraisals; with no appraisals, Min
                    // throws and the catch returns 0.
                    int minStart = Appraisals.Min( app => app.Cashflow.StartDate.Year );

                    foreach ( cBusinessAppraisal businessAppraisal in Appraisals )
                    {
                        foreach ( cLoan loan in businessAppraisal.LoansWithCashflows )
                        {
                            // Each loan cashflow is padded by the number of years it starts after
                            // the earliest one; for example, starts in 2023 and 2025 give 0 and 2
                            // extra years, so the loans align on a common first year.
                            loan.Cashflow.ExtraConsolidationYears = loan.Cashflow.StartDate.Year - minStart;
                            cashflows.Add( loan.Cashflow );
                        }
                    }

                    // Merges every collected loan cashflow into the consolidation's Cashflow.
                    Cashflow.Combine( cashflows, false, true);
                }
                else
                {
                    LTCF.Recalculate();
                }

                // Runs on both paths, so cashflow result figures are refreshed whichever model was
                // recalculated.
                CalculateCashflowResults();

                return 1;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as 0 instead of propagating, so one failure does
                // not stop the background worker.
                DebugOnly.Break();

                HelperFuncs.Writeline( ex );

                return 0;
            }
        }

        #endregion

        /// <summary>
        /// The Affects list names the answers the product summary rebuild can change; it is also
        /// what makes RecalculateAll invoke this method.
        /// </summary>
        [ DependsOn(5684) ]

        [ Affects(5365) ]
        [ Affects(6451) ]
        [ Affects(6455) ]
        [ Affects(6452) ]
        [ Affects(6454) ]
        [ Affects(6457) ]
        [ Affects(6458) ]
        [ Affects(6464) ]
        [ Affects(6470) ]
        [ Affects(6480) ]
        [ Affects(6490) ]
        [ Affects(6495) ]
        [ Affects(6538) ]
        [ Affects(6517) ]
        [ Affects(6459) ]
        [ Affects(6121) ]
        [ Affects(6223) ]
        [ Affects(6449) ]
        [ Affects(6038) ]
        [ Affects(6462) ]
        [ Affects(6463) ]
        [ Affects(6503) ]
        public void CalculateProductSummaryList()
        {
            InternalCalculateProductSummaryList();
        }

        /// <summary>
        /// Convenience constructor with no parent property; it forwards to the full constructor.
        /// </summary>
        public cConsolidation(ICalculator parent, int propID, System.Collections.Generic.Dictionary<int, object> attributes = null)
            : this(parent, null, propID, attributes)
        {

        }

        /// <summary>
        /// Passes true to the base constructor, and the attributes dictionary can preset values, as
        /// Load does for the ShowCombinedCashflow flag.
        /// </summary>
        public cConsolidation(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID, System.Collections.Generic.Dictionary<int, object> attributes = null)
            : base(parent, parentProperty, propID, true, null, attributes)
        {
            // The three signals are registered with this instance as owner; Dispose removes the
            // same three.
            _ManualResetEvents.Add(LtcfSignal, "LtcfSignal", this);
            _ManualResetEvents.Add(CombinedCashflowSignal, "CombinedCashflowSignal", this);
            _ManualResetEvents.Add(ProductSummarySignal, "ProductSummarySignal", this);

            // Starts the polling job that runs LTCFCalculator for the life of the object until
            // StopThreads disposes the pool.
            jobPool.StartBackgroundJob("LTCF Worker", e => LTCFCalculator(e));

            // Collections are not deserialised by the base class, because the child appraisals are
            // built from their own XML in Deserialize.
            DeserialiseCollections = false;
        }

        /// <summary>
        /// Merges capital receipts from all appraisals into CapitalReceiptList, combining those
        /// with the same description.
        /// </summary>
        public void UpdateCapitalReceipts()
        {
            // Runs only once: once the list has any entries, later calls leave it as it is.
            if (CapitalReceiptList.Count > 0)
            {
                return;
            }

            // Descriptions are matched ignoring case, so "Grant" and "grant" end up in one
            // combined receipt.
            Dictionary<string, cCapitalReceipt> dict = new Dictionary<string, cCapitalReceipt>(StringComparer.OrdinalIgnoreCase);

            foreach (cBusinessAppraisal appraisal in Appraisals)
            {
                foreach (cCapitalReceipt receipt in appraisal.CapitalReceiptList)
                {
                    string key = receipt.Description.GetValue();

                    // A repeated description adds into the existing entry, with nulls counted as
                    // 0; for example, receipts of 100 and 50 become one entry of 150.
                    if (dict.ContainsKey(key))
                    {
                        cCapitalReceipt combinedReceipt = dict[key];

                        combinedReceipt.Amount.SetValue((combinedReceipt.Amount.GetValue() ?? 0M) + (receipt.Amount.GetValue() ?? 0M));
                        combinedReceipt.AmountReceived.SetValue((combinedReceipt.AmountReceived.GetValue() ?? 0M) + (receipt.AmountReceived.GetValue() ?? 0M));
                    }
                    else
                    {
                        // The first receipt with a description is cloned, and later matches add
                        // into that clone rather than into the appraisal's own receipt.
                        dict.Add(key, receipt.Clone(receipt.ParentElement, null) as cCapitalReceipt);
                        CapitalReceiptList.Add(dict[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a consolidation from its stored XML and the list of member appraisals, then sets
        /// its display flags, creates a combined cashflow when one is needed and recalculates
        /// everything.
        /// </summary>
        public static cConsolidation Load(IEditableAppraisal appraisal, List<IEditableAppraisal> appraisals, Guid consID)
        {
            // Reference data is loaded first because the constructor and deserialisation below
            // read it.
            cProValBase.LoadReferenceData();
            string xml = appraisal.GetAppraisalXml( false );

            Dictionary<int, object> attributes = new Dictionary<int, object>();

            {
                // Reads ShowCombinedCashflow from the consolidation XML before construction so
                // that it can be passed in as a constructor attribute.
                string showCombined = LandscapeHelper.Helper.GetFirstXMLAttribute( "cConsolidation", xml, "ShowCombinedCashflow" );

                if (!String.IsNullOrWhiteSpace(showCombined))
                {
                    // Only a non-blank value is converted; a value that is not a boolean makes
                    // Convert.ToBoolean throw.
                    attributes.Add( 3, Convert.ToBoolean(showCombined) );
                }
            }

            // A null parent and int.MinValue property id mark this as a top-level object not owned
            // by another calculator.
            cConsolidation con = new cConsolidation(null, int.MinValue, attributes)
                { Appraisal = appraisal };

            // Builds the child appraisals and applies the consolidation XML, in that order, inside
            // Deserialize.
            con.Deserialize(appraisals, xml);

            // Summary items are registered only when deserialisation restored none, which avoids
            // duplicate registrations.
            if (con.SummaryItems.Count == 0)
                con.RegisterSummaryItems();

            con.ID.SetValue(consID);

            {
                bool? showCombinedCashFlow = null;

                // Each appraisal that has the flag overwrites the result, so the last appraisal in
                // the list that states a value decides it.
                foreach (IEditableAppraisal app in appraisals)
                {
                    string ls5Xml = app.GetAppraisalXml( false );

                    string showCombined = LandscapeHelper.Helper.GetFirstXMLAttribute( "cBusinessAppraisal", ls5Xml, "ShowCombinedCashflow" );

                    if (!String.IsNullOrWhiteSpace(showCombined))
                    {
                        // The attribute form is read first; the element form below is the fallback
                        // when the flag is stored as a child element with a Value attribute.
                        showCombinedCashFlow = (Boolean?)Converter.Convert( showCombined, typeof( Boolean? ) );
                    }
                    else if ( ls5Xml.Contains( "ShowCombinedCashflow" ) )
                    {
                        // Parses the whole appraisal XML and takes the first ShowCombinedCashflow
                        // element; a match only in text and not as an element makes [0] throw.
                        string val = System.Xml.Linq.XElement.Parse( ls5Xml )
                                    .Descendants( "ShowCombinedCashflow" )
                                    .ToList()[0]
                                    .Attribute( "Value" ).Value;

                        showCombinedCashFlow = val == "True";
                    }
                }

                // One flag drives all three settings, so both hide flags equal
                // ShowCombinedCashflow, and false is used when no appraisal states it.
                con.ShowCombinedCashflow.SetValue( showCombinedCashFlow ?? false );
                con.HideLongTermCashflow.SetValue( showCombinedCashFlow ?? false );           // Hide unless we need them.
                con.HideDevelopmentCashflow.SetValue( showCombinedCashFlow ?? false );        // Hide unless we need them.
            }

            // A combined cashflow is created when it is shown or when the consolidation has no XML
            // yet.
            if (con.ShowCombinedCashflow || appraisal.GetAppraisalXml( false ) == null )
            {
                if ( con.Cashflow == null )
                {
                    cBusinessAppraisal bizApp = con.Appraisals.FirstOrDefault();

                    // Takes the financial year start month from the first appraisal, with 4 as the
                    // fallback when there are none.
                    con.Cashflow = new CombinedCashflow( bizApp?.GetFinancialYearStartMonth() ?? 4, false, null, null );
                    // The first appraisal's first handover becomes the cashflow's handover, and
                    // today's date is used when there is no appraisal.
                    con.Cashflow.FirstHandover = (object)bizApp?.FirstHandoverDate != null ? (DateTime)bizApp.FirstHandoverDate : DateTime.Today;
                    con.Cashflow.DevelopmentCostsOccurAtStartOfMonth = bizApp?.DevelopmentCostsOccurAtStartOfMonth.GetValue() ?? true;
                    con.Cashflow.Title = "Consolidation";
                }
            }

            // Recalculates all totals now that the appraisals, flags and cashflow are in place.
            con.RecalculateAll();

            // A comment holding exactly this literal text is cleared to null.
            if (String.Equals(con.AppraisalComments.GetValue(), " (String)"))
            {
                con.AppraisalComments.SetValue(null);
            }

            return con;
        }

        /// <summary>
        /// Applies one consolidation rule to one property: it finds the same-named property on
        /// cBusinessAppraisal and writes the combined value into this consolidation's answer.
        /// </summary>
        static void Calculate(System.Reflection.PropertyInfo property, cConsolidation consolidation, cConsolidationBehaviourTypes behaviour, Type appraisal, Type underlyingType)
        {
            // A property with no counterpart on the appraisal type is left untouched.
            System.Reflection.PropertyInfo otherProperty = appraisal.GetProperty(property.Name);

            if ( otherProperty == null )
            {
                return;
            }

            // The types must match exactly; a mismatch is logged and skipped.
            if ( otherProperty.PropertyType != property.PropertyType )
            {
                HelperFuncs.Writeline( $"Property '{property.Name}' does not have the same type in both cConsolidation and cBusinessAppraisal classes." );
                return;
            }

            // Only answer-typed properties can be set; any other value is skipped.
            AnswerBase totalsProperty = property.GetValue(consolidation, null) as AnswerBase;

            if ( totalsProperty == null )
            {
                return;
            }

            // None and any unlisted behaviour leave the answer as it is.
            switch (behaviour)
            {
                default:
                    return;

                // Sums decimal and int answers; any other underlying type is logged and left
                // unchanged.
                case cConsolidationBehaviourTypes.Sum:

                    if (underlyingType == typeof(Decimal)
                        || underlyingType == typeof(Decimal?))
                    {
                        // A null answer adds 0, so nulls count as zero; for example, 10, null and
                        // 5 sum to 15.
                        decimal? sum = 0M;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            sum += (decimal?)answer.GetAnswer() ?? 0M;
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(sum ?? 0M);
                        return;
                    }

                    if (underlyingType == typeof(int)
                        || underlyingType == typeof(int?))
                    {
                        // Same as the decimal sum but in int, with null answers counted as 0.
                        int? sum = 0;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            sum += (int?)answer.GetAnswer() ?? 0;
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(sum ?? 0);
                        return;
                    }


                    DebugOnly.Break();
                    Converter.WriteToLog(() => $"cConsolidation.Calculate ({"Sum"}) does not implement '{underlyingType}' type.");

                    return;

                // The Max case handles DateTime, decimal, int, byte and short answers, each
                // starting from its type's minimum.
                case cConsolidationBehaviourTypes.Max:

                    if (underlyingType == typeof(DateTime)
                        || underlyingType == typeof(DateTime?))
                    {
                        // A null date never replaces the maximum, because a lifted < with null is
                        // false; so with all dates null, or no appraisals, the result is
                        // DateTime.MinValue.
                        DateTime? max = DateTime.MinValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            DateTime? date = (DateTime?)answer.GetAnswer();

                            // For example, March, null and June give June.
                            if (max < date)
                            {
                                max = date;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(max ?? DateTime.Today);
                        return;
                    }

                    if (underlyingType == typeof(Decimal)
                        || underlyingType == typeof(Decimal?))
                    {
                        // Starts at decimal.MinValue, so with no appraisals, or only null answers,
                        // decimal.MinValue is what gets written.
                        decimal? max = new Decimal?(decimal.MinValue);

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            Decimal? woz = (Decimal?)answer.GetAnswer();

                            if (max < woz)
                            {
                                max = woz;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(max ?? 0M);
                        return;
                    }

                    if (underlyingType == typeof(int)
                        || underlyingType == typeof(int?))
                    {
                        // Same pattern as the decimal maximum, with int.MinValue as the starting
                        // value.
                        int? max = int.MinValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            int? val = (int?)answer.GetAnswer();

                            if (max < val)
                            {
                                max = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(max ?? 0);
                        return;
                    }

                    // Byte and short values are compared as int? so the nullable comparison skips
                    // nulls in the same way as the other branches.
                    if (underlyingType == typeof(Byte)
                        || underlyingType == typeof(Byte?))
                    {
                        byte? max = byte.MinValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            byte? val = (byte?)answer.GetAnswer();

                            if ( (int?)max < (int?)val )
                            {
                                max = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(max ?? 0);
                        return;
                    }

                    if (underlyingType == typeof(Int16)
                        || underlyingType == typeof(Int16?))
                    {
                        short? max = short.MinValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            short? val = (short?)answer.GetAnswer();

                            if ( (int?)max < (int?)val )
                            {
                                max = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(max ?? 0);
                        return;
                    }

                    DebugOnly.Break();
                    Converter.WriteToLog(() => $"cConsolidation.Calculate ({"Max"}) does not implement '{underlyingType}' type.");

                    return;


                // The Min case handles the same five types, each starting from its type's maximum,
                // and null answers are skipped.
                case cConsolidationBehaviourTypes.Min:

                    if (underlyingType == typeof(DateTime)
                        || underlyingType == typeof(DateTime?))
                    {
                        // With all dates null or no appraisals, DateTime.MaxValue remains and is
                        // written.
                        DateTime? min = DateTime.MaxValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            DateTime? date = (DateTime?)answer.GetAnswer();

                            // For example, March, null and June give March.
                            if (min > date)
                            {
                                min = date;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(min ?? DateTime.Today);
                        return;
                    }

                    if (underlyingType == typeof(Decimal)
                        || underlyingType == typeof(Decimal?))
                    {
                        decimal? min = new Decimal?(decimal.MaxValue);

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            Decimal? val = (Decimal?)answer.GetAnswer();

                            if (min > val)
                            {
                                min = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(min ?? 0M);
                        return;
                    }

                    if (underlyingType == typeof(int)
                        || underlyingType == typeof(int?))
                    {
                        int? min = int.MaxValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            int? val = (int?)answer.GetAnswer();

                            if (min > val)
                            {
                                min = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(min ?? 0);
                        return;
                    }

                    if (underlyingType == typeof(Byte)
                        || underlyingType == typeof(Byte?))
                    {
                        byte? min = byte.MaxValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            byte? val = (byte?)answer.GetAnswer();

                            if ( (int?)min > (int?)val )
                            {
                                min = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(min ?? 0);
                        return;
                    }

                    if (underlyingType == typeof(Int16)
                        || underlyingType == typeof(Int16?))
                    {
                        short? min = short.MaxValue;

                        foreach (cBusinessAppraisal app in consolidation.Appraisals)
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue(app, null);

                            short? val = (short?)answer.GetAnswer();

                            if ( (int?)min > (int?)val )
                            {
                                min = val;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer(min ?? 0);
                        return;
                    }

                    DebugOnly.Break();
                    Converter.WriteToLog(() => $"cConsolidation.Calculate ({"Min"}) does not implement '{underlyingType}' type.");
                    return;

                    // Copies the first appraisal's property into the consolidation answer; with no
                    // appraisals, nothing changes.
                    case cConsolidationBehaviourTypes.First:
                    {
                        cBusinessAppraisal firstAppraisal = consolidation.Appraisals.GetFirst();

                        if ( firstAppraisal == null )
                        {
                            return;
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer( otherProperty.GetValue( firstAppraisal, null ) );
                        return;
                    }

                // As First, but taken from the last appraisal.
                case cConsolidationBehaviourTypes.Last:

                    cBusinessAppraisal lastAppraisal = consolidation.Appraisals.LastOrDefault();

                    if ( lastAppraisal == null )
                    {
                        return;
                    }

                    ((AnswerLightBase)totalsProperty).SetAnswer( otherProperty.GetValue( lastAppraisal, null ) );
                    return;

                // Averages decimal and int answers; the two branches treat nulls differently.
                case cConsolidationBehaviourTypes.Average:

                    if ( underlyingType == typeof( Decimal )
                        || underlyingType == typeof( Decimal? ) )
                    {
                        // Decimal average counts only non-null answers; for example, 10, null and
                        // 20 give 30 / 2 = 15, and a null result from Converter.Divide becomes 0.
                        decimal? sum = 0M;
                        int count = 0;

                        foreach ( cBusinessAppraisal app in consolidation.Appraisals )
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue( app, null );

                            Decimal? amt = (Decimal?)answer.GetAnswer();

                            if ( amt != null )
                            {
                                sum += amt;
                                count++;
                            }
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer( Converter.Divide( sum, (decimal)count ) ?? 0m );
                        return;
                    }

                    // Int average divides by the total number of appraisals, and a single null
                    // answer makes the lifted sum null, which ends as 0.
                    if ( underlyingType == typeof( int )
                        || underlyingType == typeof( int? ) )
                    {
                        int? sum = 0;

                        foreach ( cBusinessAppraisal app in consolidation.Appraisals )
                        {
                            AnswerLightBase answer = (AnswerLightBase)otherProperty.GetValue( app, null );

                            sum += (int?)answer.GetAnswer();
                        }

                        ((AnswerLightBase)totalsProperty).SetAnswer( (int?)Converter.Divide( sum, (decimal)consolidation.Appraisals.Count ) ?? 0 );
                        return;
                    }


                    DebugOnly.Break();
                    Converter.WriteToLog( () => $"cConsolidation.Calculate ({"Avg"}) does not implement '{underlyingType}' type." );
                    return;

            }
        }
        /// <summary>
        /// Recalculate all values from the various appraisals, adding the totals to the consolidation object.
        /// </summary>
        public void RecalculateAll()
        {
            Type iCalc = typeof(ICalculator);
            Type conType = typeof(cConsolidation);
            Type appType = typeof(cBusinessAppraisal);
            
            // First pass: every public property with a PropID and exactly one generic argument is
            // combined by reflection.
            foreach (System.Reflection.PropertyInfo property in conType.GetProperties())
            {
                object[] attribs = property.GetCustomAttributes(typeof(PropIDAttribute), false);

                if ( attribs.Any() == false )
                {
                    continue;
                }

                // Answer<T> exposes T as its only generic argument, and that type picks the
                // default rule below.
                Type[] types = property.PropertyType.GetGenericArguments();

                if ( types.Length != 1 )    // Should have a generic type as an Answer<>!
                {
                    continue;
                }

                Type underlyingType = types[0];

                // An explicit cConsolidationBehaviour attribute wins; otherwise the rule comes
                // from the value type.
                cConsolidationBehaviourTypes behaviourAtt = cConsolidationBehaviourTypes.None;

                object[] customAttribs = property.GetCustomAttributes(typeof(cConsolidationBehaviourAttribute), true);

                if ( customAttribs.Length > 0 )
                {
                    behaviourAtt = (customAttribs[0] as cConsolidationBehaviourAttribute).Behaviour;
                }
                else if ( underlyingType == typeof( DateTime )
                    || underlyingType == typeof( DateTime? ) )
                {
                    // Dates default to the latest date across the appraisals.
                    behaviourAtt = cConsolidationBehaviourTypes.Max;
                }
                else if ( underlyingType == typeof( Byte )
                    || underlyingType == typeof( Byte? ) )
                {
                    // Byte and short values default to the smallest value.
                    behaviourAtt = cConsolidationBehaviourTypes.Min;
                }
                else if ( underlyingType == typeof( Int16 )
                    || underlyingType == typeof( Int16? ) )
                {
                    behaviourAtt = cConsolidationBehaviourTypes.Min;
                }
                else if ( underlyingType == typeof( String ) )
                {
                    // Strings default to the first appraisal's value.
                    behaviourAtt = cConsolidationBehaviourTypes.First;
                }
                else if ( underlyingType == typeof( Guid ) ||
                      underlyingType == typeof( Boolean ) ||
                      underlyingType.IsEnum ||
                      iCalc.IsAssignableFrom( underlyingType ) )
                {
                    // Guids, booleans, enums and nested calculators are not combined by default.
                    behaviourAtt = cConsolidationBehaviourTypes.None;
                }
                else
                {
                    // Everything else, chiefly decimal and int, is summed; a Sum over an
                    // unsupported type is only logged.
                    behaviourAtt = cConsolidationBehaviourTypes.Sum;
                }

                // The value has to be written into this consolidation's answer object, which is
                // why the instance is passed along with the property.
                Calculate(property, this, behaviourAtt, appType, underlyingType);
            }

            // Second pass: invokes every public method with DependsOn or Affects attributes, in
            // reflection order, which is not guaranteed to match declaration order.
            foreach (System.Reflection.MethodInfo method in conType.GetMethods())
            {
                object[] attribsDependsOn = method.GetCustomAttributes(typeof(DependsOnAttribute), false);
                object[] attribsAffects = method.GetCustomAttributes(typeof(AffectsAttribute), false);

                // Unattributed methods such as Serialize or Dispose are skipped, so only
                // calculation methods run.
                if (attribsDependsOn.Any() == false && attribsAffects.Any() == false)
                {
                    continue;
                }

                try
                {
                    // Methods are invoked without arguments, and each failure is logged so that
                    // the remaining methods still run.
                    method.Invoke(this, null);
                }
                catch (Exception e)
                {
                    DebugOnly.Break(e);
                    Converter.WriteToLog(() => e.ToString());
                }
            }
        }

        public override IEnumerable<cSubsidySource> GetUniqueSubsidySources()
        {
            foreach (cBusinessAppraisal app in this.Appraisals)
            {
                foreach (cSubsidySource source in app.SubsidySources)
                {
                    // Sources whose DuplicateOf is set are skipped.
                    if (source.DuplicateOf == null)
                    {
                        yield return source;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Rebuilds the long-term cashflow whenever units (5829), scheme count (6692), id 6693 or
        /// handover (5473) change, by signalling the background worker rather than calculating
        /// inline.
        /// </summary>
        [DependsOn(5829)]
        [DependsOn(6692)]
        [DependsOn(6693)]
        [DependsOn(5473)]
        public override void TriggerLTCFCalculation()
        {
            // Without an LTCF object nothing is signalled, so no background rebuild starts.
            if ( LTCF != null )
            {
                LtcfSignal.Set();
            }
        }

        public override String ToString()
        {
            return SchemeName.GetValue();
        }

        /// <summary>
        /// The loan is ignored: every milestone uses the consolidation-wide year 1 offset.
        /// </summary>
        public override int GetYear1MonthsOffsetForMilestone(cLoan loan)
        {
            return GetYear1MonthsOffset();
        }

        /// <summary>
        /// The GetAll*Costs overrides give the base class the flattened cost lines of every
        /// appraisal, in appraisal order, rather than lines of the consolidation itself.
        /// </summary>
        protected override IEnumerable<cCostBase> GetAllAcquisitionCosts()
        {
            foreach (var combinedAcq in Appraisals.SelectMany(bizApp => bizApp.BusinessAcquisitionCosts))
            {
                yield return combinedAcq;
            }
        }

        protected override IEnumerable<cCostBase> GetAllWorksCosts()
        {
            foreach (var combinedWorks in Appraisals.SelectMany(bizApp => bizApp.BusinessWorksCosts))
            {
                yield return combinedWorks;
            }
        }

        protected override IEnumerable<cCostBase> GetAllFees()
        {
            foreach (var combinedFees in Appraisals.SelectMany(bizApp => bizApp.BusinessFeeCosts))
            {
                yield return combinedFees;
            }
        }

        protected override IEnumerable<cCostBase> GetAllOtherCosts()
        {
            foreach (var combinedOtherCosts in Appraisals.SelectMany(bizApp => bizApp.BusinessOtherCosts))
            {
                yield return combinedOtherCosts;
            }
        }

        /// <summary>
        /// Fee spreading cannot be edited manually on a consolidation.
        /// </summary>
        protected override bool GetCanSpreadFeesManually()
        {
            return false;
        }

        /// <summary>
        /// One tick of the background job: it waits briefly on each signal, runs the requested
        /// rebuild and sets the next polling interval through e.NextInterval.
        /// </summary>
        private void LTCFCalculator(JobPool.JobArguments e)
        {
            // While another calculation or global update is running, nothing is done and the job
            // checks again after 100 ms.
            if (_IsCalculating || InGlobalUpdate)
            {
                e.NextInterval = 100;
                return;
            }

            // Off the hand chance we end up here again.
            if (LtcfSignal.WaitOne(250))
            {
                // The signal is reset before calculating, so a trigger that arrives during the
                // calculation sets it again and is picked up on a later tick.
                LtcfSignal.Reset();

                try
                {
                    // The increment is paired with the decrement in finally, so the counter stays
                    // balanced even when a step throws.
                    JobPool.IncrementCalculationCounter();

                    if ( LTCFCalc() == -1 )
                    {
                        e.NextInterval *= 1.5;
                    }
                    else
                    {
                        e.NextInterval = 100;
                    }

                    // The pending product summary signal is cleared because the list is rebuilt
                    // right here after the cashflow.
                    ProductSummarySignal.Reset();

                    CalculateProductSummaryList();
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
            }

            // Summary rebuilds requested without a cashflow change are handled here; the 250 ms
            // sleep lets further changes arrive before one rebuild runs.
            if (ProductSummarySignal.WaitOne(250))
            {
                // Delay to allow more changes to be actioned
                Thread.Sleep(250);
                // Resetting after the sleep folds every request made during the delay into this
                // single rebuild.
                ProductSummarySignal.Reset();
                try
                {
                    JobPool.IncrementCalculationCounter();

                    CalculateProductSummaryList();
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
            }

            // The interval always grows on exit; for example, after a cashflow run sets 100 it
            // becomes 150, and it keeps growing on idle ticks until a busy tick resets it to 100.
            e.NextInterval *= 1.5;
        }

        /// <summary>
        /// Yields nothing unless the combined cashflow is shown; otherwise this consolidation comes
        /// first, followed by each appraisal's instances.
        /// </summary>
        public override IEnumerable<IHasCashflow> GetAllCashflowInstances()
        {
            if ( ShowCombinedCashflow )
            {
                yield return this;

                foreach ( cBusinessAppraisal appraisal in Appraisals )
                {
                    foreach ( IHasCashflow instance in appraisal.GetAllCashflowInstances() )
                    {
                        yield return instance;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the summed subsidy totals of all appraisals into the three subsidy line lists of
        /// the combined cashflow.
        /// </summary>
        private void SyncSubsidySourcesWithCashflow()
        {
            // Locked on SubsidySources so that concurrent callers do not update the same cashflow
            // lines at once.
            lock ( SubsidySources )
            {
                // Keys are the subsidy total objects themselves, so entries merge only when
                // cSubsidyTotalPerUnit equality treats two of them as the same.
                Dictionary<cSubsidyTotalPerUnit, decimal> totals = new Dictionary<cSubsidyTotalPerUnit, decimal>();

                List<Guid> ids = new List<Guid>();

                foreach ( cBusinessAppraisal app in Appraisals )
                {
                    foreach ( cSubsidyTotalPerUnit source in app.BusinessSubsidyPerUnitTotals )
                    {
                        // A null value counts as 0.
                        decimal val = source.Value.GetValue() ?? 0;

                        if ( totals.ContainsKey( source ) )
                        {
                            totals[source] += val;
                        }
                        else
                        {
                            totals[source] = val;
                        }

                        // Each source id is recorded once, whichever appraisal it first appears
                        // in.
                        if ( !ids.Contains( source.ID ) )
                        {
                            ids.Add( source.ID );
                        }
                    }
                }

                // Ordering by Guid gives the same line order whatever the order of the appraisals.
                List<Guid> orderedIDs = ids.OrderBy( id => id ).ToList();

                // The deletes run first, then the updates and adds, then the sorts, each over the
                // same three lists, so all three lists end with the same ids in the same order.
                CombinedCashflowInjector.SyncDelete( Cashflow.SubsidySources, orderedIDs );
                CombinedCashflowInjector.SyncDelete( Cashflow.BalanceToForecastSubsidySources, orderedIDs );
                CombinedCashflowInjector.SyncDelete( Cashflow.TotalsSubsidySources, orderedIDs );

                foreach ( var kvp in totals )
                {
                    cSubsidyTotalPerUnit source = kvp.Key;

                    // The source lines carry each source's Source value, balance-to-forecast lines
                    // are set to 0, and totals lines carry the summed value.
                    CombinedCashflowInjector.UpdateOrAdd( Cashflow.SubsidySources, Cashflow, source, source.ID, source.Source, false );
                    CombinedCashflowInjector.UpdateOrAdd( Cashflow.BalanceToForecastSubsidySources, Cashflow, source, source.ID, 0, false );
                    CombinedCashflowInjector.UpdateOrAdd( Cashflow.TotalsSubsidySources, Cashflow, source, source.ID, kvp.Value, false );
                }

                CombinedCashflowInjector.SyncSort( Cashflow.SubsidySources, orderedIDs );
                CombinedCashflowInjector.SyncSort( Cashflow.BalanceToForecastSubsidySources, orderedIDs );
                CombinedCashflowInjector.SyncSort( Cashflow.TotalsSubsidySources, orderedIDs );                
            }
        }

        /// <summary>
        /// Recomputes the consolidation NPV before returning it, so callers always get a figure
        /// based on the current units.
        /// </summary>
        public override Decimal GetNPV()
        {
            CalculateConNetPresentValueOfNetRentPlusCapValMinusLoan();

            return NetPresentValueOfNetRentPlusCapValMinusLoan.GetValue();
        }

        public override Decimal? GetIRR()
        {
            return IRR.GetValue();
        }

        private Boolean HasBeenDisposed;

        /// <summary>
        /// Removes the signals and stops the background job, then disposes the owned objects once;
        /// any exception is logged rather than thrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _ManualResetEvents.Remove( LtcfSignal );
                _ManualResetEvents.Remove( CombinedCashflowSignal );
                _ManualResetEvents.Remove( ProductSummarySignal );
                this.StopThreads();

                // The flag makes a second Dispose skip the child disposal.
                if ( HasBeenDisposed )
                {
                    return;
                }

                HasBeenDisposed = true;
                this.ConsolidationAppraisal?.Dispose();
                this.LTCF?.Dispose();
                // Each child appraisal is disposed along with the consolidation that holds it.
                foreach ( var businessAppraisal in this.Appraisals )
                {
                    businessAppraisal.Dispose();
                }
                base.Dispose();
            }
            catch (Exception e)
            {
                DebugOnly.Break();
                HelperFuncs.Writeline( e );
            }
        }

        /// <summary>
        /// Sets quit and disposes the job pool, then clears the reference so the null check guards
        /// later calls.
        /// </summary>
        public override void StopThreads()
        {
            base.StopThreads();

            quit = true;

            if ( jobPool != null )
            {
                jobPool.Dispose();
            }

            jobPool = null;
        }

        /// <summary>
        /// The allowance for a year is the sum of each appraisal's allowance for that year.
        /// </summary>
        public override decimal GetAllowanceForYear(byte year, Allowances allowance)
        {
            decimal ans = 0;

            foreach ( cBusinessAppraisal app in Appraisals )
            {
                ans += app.GetAllowanceForYear( year, allowance );
            }

            return ans;
        }

        /// <summary>
        /// Writes this object as XML under a cConsolidation root and returns the text decoded as
        /// UTF-8.
        /// </summary>
        public override string Serialize()
        {
            using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(mem))
                {
                    using (DRABETRO_XmlWriter writer = new DRABETRO_XmlWriter(sw))
                    {
                        writer.WriteStartDocument();
                        this.Serialize(writer, @"cConsolidation");
                        writer.WriteEndDocument();
                    }
                }

                // The bytes are read only after the writers' using blocks close them, which
                // flushes all buffered output into the memory stream.
                return System.Text.Encoding.UTF8.GetString(mem.ToArray());
            }
        }

        /// <summary>
        /// Builds one cBusinessAppraisal from each editable appraisal's XML, then applies the
        /// consolidation's own XML when it is given.
        /// </summary>
        public void Deserialize(List<IEditableAppraisal> ids, String xml)
        {
            foreach (IEditableAppraisal id in ids)
            {
                try
                {
                    // Each appraisal is created without a parent and attached to this
                    // consolidation by ParentElement after it is added.
                    cBusinessAppraisal app = new cBusinessAppraisal( null, 5307 )
                    {
                        Appraisal = id
                    };

                    string appXml = id.GetAppraisalXml( false );

                    app.Deserialize( appXml, false );

                    // An appraisal saved without a scheme name takes the editable appraisal's
                    // name.
                    if(String.IsNullOrEmpty(app.SchemeName.GetValue()))
                    {
                        app.SchemeName.SetValue(id.Name);
                    }

                    this.Appraisals.Add( app );
                    app.ParentElement = this;
                }
                catch ( Exception ex )
                {
                    // An appraisal that fails to load is logged and left out, and the remaining
                    // ones still load.
                    DebugOnly.Break();
                    HelperFuncs.Writeline( ex );
                }
            }

            if ( xml != null )
            {
                // Before the base XML is applied, combined display is switched on if any appraisal
                // has it on; Load later sets the flag again from the appraisals' XML.
                ShowCombinedCashflow.SetValue( Appraisals.Any( a => a.ShowCombinedCashflow.GetValue() ) );
                base.Deserialise( xml );
            }
        }

        /// <summary>
        /// Yields each appraisal's valid units lazily, recomputing every unit's validity first so
        /// that ValidUnits reflects the current data.
        /// </summary>
        public override IEnumerable<cUnitType> ValidUnits
        {
            get
            {
                foreach ( cBusinessAppraisal app in this.Appraisals )
                {
                    if ( app != null )
                    {
                        foreach ( cUnitType unit in app.UnitTypes )
                        {
                            unit.CalculateIsValid();
                        }

                        foreach ( cUnitType unitType in app.ValidUnits )
                        {
                            yield return unitType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields every unit of every appraisal, valid or not, with no validity recalculation.
        /// </summary>
        public override IEnumerable<cUnitType> AllUnits
        {
            get
            {
                foreach ( cBusinessAppraisal app in this.Appraisals )
                {
                    if ( app != null )
                    {
                        foreach ( cUnitType unitType in app.AllUnits )
                        {
                            yield return unitType;
                        }
                    }
                }
            }
        }
    }
}
