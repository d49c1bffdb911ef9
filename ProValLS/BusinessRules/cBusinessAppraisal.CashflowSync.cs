/*
 * Keeps the business appraisal's development cashflow in step with its subsidy and cost totals,
 * and recalculates inflation margins and milestone NPV. Attribute-tagged handlers such as
 * AddSubsidy or AddWorksCosts only set a per-section cManualResetEvent. The matching
 * DevCashflowSyncer_ method, run with JobPool.JobArguments, waits briefly on that event, resets it
 * and pushes the section into DevCashflow, setting it again if the push throws so a later run
 * retries. Subsidy totals are rebuilt under a lock: per-unit totals are matched to SubsidySources,
 * stale or duplicate entries are removed, and grant amount times units is summed per source. The
 * constructor chain registers every event in _ManualResetEvents, builds the combined cashflow and
 * optionally starts background jobs and loads benchmarking.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

using DRABETRO.BL.Core;
using Questions;
using Interfaces;
using FinancialCalculations;

using ProValLS.BusinessRules;

using ProValCashflow;
using LandscapeHelper;
using ConfigurationSettings;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal, IHaveAppraisal, DRABETRO.BL.Core.ICalculator, DRABETRO.BL.Core.ISerializable, System.IDisposable, ProValCashflow.ILogImbalanceError, ICashflowCellChanged
    {
        /// <summary>
        /// Brings BusinessSubsidyPerUnitTotals into line with SubsidySources in three passes: add
        /// missing totals, queue duplicates and orphans, then remove the queued ones. It finishes
        /// by signalling the subsidy syncer through AddSubsidy, so the development cashflow is
        /// refreshed later.
        /// </summary>
        [Affects(EventNames.Subsidy)]
        [Affects(EventNames.AddedSubsidy)]
        protected void AddAllSubsidies()
        {
            // Counts every position in UniqueSources, including sources that already have a total,
            // so a new total's Id is that source's position; the third source gets Id 2.
            int index = 0;
            foreach (var source in SubsidySources.UniqueSources)
            {
                // A source counts as covered if any existing total matches it by ID or by source
                // value, so a total keyed only by source still blocks a duplicate.
                if (!BusinessSubsidyPerUnitTotals.Where(sourceTotal => sourceTotal.ID == source.ID || sourceTotal.Source.GetValue() == source.Source.GetValue()).Any())
                {
                    var newPercentage = new cSubsidyTotalPerUnit(BusinessSubsidyPerUnitTotals, EventNames.Subsidy);
                    newPercentage.Source = source.Source;
                    newPercentage.ID = source.ID;
                    newPercentage.Id = index;
                    // New totals start at zero; Subsidy_CollectionChanged fills in the real sums
                    // afterwards.
                    newPercentage.Value.SetValue(0);
                    BusinessSubsidyPerUnitTotals.Add(newPercentage);
                }
                index++;
            }

            // Totals already visited in this pass; a later total with the same Source and ID as
            // one of these is a duplicate, and the first occurrence is kept.
            var seenAndFixedSources = new List<cSubsidyTotalPerUnit>();
            // Removals are collected here and applied after the loop, because removing from
            // BusinessSubsidyPerUnitTotals while enumerating it would break the foreach.
            var sourceTotalsToDelete = new List<cSubsidyTotalPerUnit>();

            foreach (var subsidyTotaler in BusinessSubsidyPerUnitTotals)
            {
                foreach (var other in seenAndFixedSources)
                {
                    if (other.Source == subsidyTotaler.Source && other.ID == subsidyTotaler.ID)
                    {
                        sourceTotalsToDelete.Add(subsidyTotaler);
                    }
                }

                seenAndFixedSources.Add(subsidyTotaler);

                // A total is an orphan only when neither its ID nor its source value matches any
                // current subsidy source.
                if (!SubsidySources.Any(source => source.ID.GetValue() == subsidyTotaler.ID || source.Source.GetValue() == subsidyTotaler.Source.GetValue()))
                {
                    // We need to delete sourceTotals that are unsound!
                    sourceTotalsToDelete.Add(subsidyTotaler);
                }
                else if (subsidyTotaler.ID == Guid.Empty)
                {
                    // A total with an empty ID but a known source value takes the ID of the first
                    // source with that value, so later ID matching works for it.
                    var subsidyWithSource = SubsidySources.FirstOrDefault(source => source.Source.GetValue() == subsidyTotaler.Source.GetValue());
                    if (subsidyWithSource != null)
                    {
                        subsidyTotaler.ID = subsidyWithSource.ID.GetValue();
                    }
                }
            }

            foreach (var sourceTotalToDelete in sourceTotalsToDelete)
            {
                BusinessSubsidyPerUnitTotals.Remove(sourceTotalToDelete);
            }

            // Signals the development cashflow sync; the actual push runs on
            // DevCashflowSyncer_Subsidy.
            AddSubsidy();
        }

        [DependsOn(EventNames.ValidUnits)]
        [DependsOn(EventNames.SubsidySources)]
        [DependsOn(EventNames.SubsidySources, EventNames.BusinessSubsidyReceiptType)]
        [DependsOn(EventNames.SubsidySources, EventNames.BusinessSubsidyProfile)]
        [Affects(EventNames.Subsidy)]
        [Affects(EventNames.BusinessSubsidyItems)]
        public void Subsidy_CollectionChanged()
        {
            try
            {
                // Counts callers that are waiting for or inside the recalculation; the finally
                // block decrements it even when an exception escapes.
                Interlocked.Increment(ref subsidyCalculatorsWaiting);
                // Serialises recalculations, so two callers cannot zero and re-sum the same totals
                // at once.
                lock (this)
                {
                    AddAllSubsidies();

                    foreach (var subsidyTotal in BusinessSubsidyPerUnitTotals)
                    {
                        // Totals are reset before summing, so each run recomputes them from
                        // scratch instead of adding to the previous result.
                        subsidyTotal.Value.SetValue(0);
                    }
                    var seenAndFixedSources = new List<string>();

                    foreach (var unit in ValidUnits)
                    {
                        foreach (var input in unit.UnitGrantInput)
                        {
                            // Grant inputs with no source are skipped, since no total can be
                            // matched to them.
                            if (!string.IsNullOrEmpty(input.Source.GetValue()))
                            {
                                if (!seenAndFixedSources.Contains(input.Source))
                                {
                                    seenAndFixedSources.Add(input.Source);
                                }
                                // Only the first total with a matching source receives the amount;
                                // both paths through the body end in break.
                                foreach (var totaler in BusinessSubsidyPerUnitTotals.Where(c => c.Source == input.Source))
                                {
                                    // A unit with no unit count contributes nothing for this
                                    // input.
                                    if (!unit.Units.GetValue().HasValue)
                                    {
                                        break;
                                    }
                                    // Adds amount per unit times unit count; an input of 500 on a
                                    // unit type with 4 units adds 2,000 to that source's total.
                                    totaler.Value.SetValue(totaler.Value.GetValue() + (input.Amount.GetValue() * unit.Units.GetValue().Value));

                                    break;
                                }
                            }
                        }

                    }

                    NotifySubsidyChanged(new EventArgs());
                }
            }
            finally
            {
                Interlocked.Decrement(ref subsidyCalculatorsWaiting);
            }
        }

        /// <summary>
        /// Public entry that runs the subsidy recalculation synchronously on the calling thread.
        /// </summary>
        public void UpdateBusinessSubsidy()
        {
            Subsidy_CollectionChanged();
        }

        [DependsOn(EventNames.Subsidy)]
        [DependsOn(EventNames.Subsidy, EventNames.BusinessSubsidyItems)]
        [DependsOn(EventNames.Subsidy, EventNames.AddedSubsidyAmount)]
        [DependsOn(EventNames.AppraisalStartDate)]
        [Affects(EventNames.DevCashflow)]
        public void AddSubsidy()
        {
            devCashflowSync_Subsidy.Set();
        }

        [DependsOn(EventNames.TotalAcquisitionCost)]
        [DependsOn(EventNames.TotalAcquisitionCost, EventNames.StartDate)]
        [Affects(EventNames.DevCashflow)]
        public void AddAcquisitionCosts()
        {
            devCashflowSync_Acquisition.Set();
        }

        [DependsOn(EventNames.TotalWorkCost)]
        [DependsOn(EventNames.TotalWorkCost, EventNames.StartDate)]
        [Affects(EventNames.DevCashflow)]
        public void AddWorksCosts()
        {
            devCashflowSync_Works.Set();
        }

        [DependsOn(EventNames.TotalFeeCost)]
        [DependsOn(EventNames.TotalFeeCost, EventNames.StartDate)]
        [Affects(EventNames.DevCashflow)]
        public void AddFeesCosts()
        {
            devCashflowSync_Fees.Set();
        }

        [DependsOn(EventNames.TotalOtherCost)]
        [DependsOn(EventNames.TotalOtherCost, EventNames.StartDate)]
        [Affects(EventNames.DevCashflow)]
        public void AddOtherCosts()
        {
            devCashflowSync_Other.Set();
        }

        #region SubsidyProperty
        /// <summary>
        /// Background job step for the subsidy section. It sets e.NextInterval to tell the job
        /// runner when to call again: 500 ms while busy or after a failed push, 250 ms after a
        /// push. If the event is not set within the wait, the interval is left unchanged.
        /// </summary>
        internal void DevCashflowSyncer_Subsidy(JobPool.JobArguments e)
        {
            // While this appraisal or a global update is calculating, the push is deferred; the
            // event stays set, so the work is not lost.
            if (_IsCalculating || CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }
            // Blocks for at most 250 ms waiting for a signal, which keeps each job step short.
            if (devCashflowSync_Subsidy.WaitOne(250))
            {
                try
                {
                    // Raises the shared calculation counter for the whole push; the finally block
                    // lowers it again on every exit path, including the early return.
                    JobPool.IncrementCalculationCounter();
                    // The pause lets further Set calls from a burst of changes land before the
                    // Reset, so they are absorbed into this single push.
                    Thread.Sleep(250);
                    // Resetting before the update, not after, means a change that arrives during
                    // UpdateSection sets the event again and triggers another run.
                    devCashflowSync_Subsidy.Reset();

               
                    if (DevCashflow != null)
                    {
                        try
                        {
                            // Passes the whole per-unit totals collection; the cost syncers also
                            // pass a section name.
                            DevCashflow.UpdateSection(BusinessSubsidyPerUnitTotals);
                        }
                        catch (Exception ex)
                        {
                            Converter.WriteToLog(() => ex.ToString());
                            // Sets the event again so the next job step retries the push.
                            devCashflowSync_Subsidy.Set();

                            // Likely locked at the moment.
                            e.NextInterval = 500;
                            return;
                        }
                    }
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
                e.NextInterval = 250;
            }

        }
        #endregion

        #region AcquisitionCosts
        /// <summary>
        /// Background job step for acquisition costs; it follows the same wait, delay, reset and
        /// push sequence as the subsidy syncer.
        /// </summary>
        internal void DevCashflowSyncer_Acquisition(JobPool.JobArguments e)
        {
            // Defers the push while a calculation or global update is running; the event stays set
            // for a later step.
            if (_IsCalculating || CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }

            // Waits at most 250 ms; without a signal the step ends and leaves the interval
            // unchanged.
            if (devCashflowSync_Acquisition.WaitOne(250))
            {
                try
                {
                    JobPool.IncrementCalculationCounter();
                    // The delay before Reset folds a burst of Set calls into one push.
                    Thread.Sleep(250);
                    devCashflowSync_Acquisition.Reset();

               
                    if (DevCashflow != null)
                    {
                        try
                        {
                            // Writes BusinessAcquisitionCosts into the AcquistionCosts section of
                            // the development cashflow.
                            DevCashflow.UpdateSection(BusinessAcquisitionCosts, DevCashSections.AcquistionCosts);
                        }
                        catch (Exception ex)
                        {
                            Converter.WriteToLog(() => ex.ToString());
                            // Sets the event again so the failed push is retried on a later step.
                            devCashflowSync_Acquisition.Set();

                            // Likely locked at the moment.
                            e.NextInterval = 500;
                            return;
                        }
                    }
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }

                e.NextInterval = 250;
            }
        }
        #endregion

        #region WorksCosts
        /// <summary>
        /// Background job step for works costs, using the same defer, wait, delay, reset and push
        /// sequence.
        /// </summary>
        internal void DevCashflowSyncer_Works(JobPool.JobArguments e)
        {
            if (_IsCalculating || CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }

            // Waits up to 250 ms for AddWorksCosts to have signalled a change.
            if (devCashflowSync_Works.WaitOne(250))
            {

                try
                {
                    JobPool.IncrementCalculationCounter();
                    Thread.Sleep(250);
                    // Reset happens after the delay and before the push, so changes made during
                    // the push are not lost.
                    devCashflowSync_Works.Reset();

               
                    if (DevCashflow != null)
                    {
                        try
                        {
                            // Writes BusinessWorksCosts into the WorksCosts section.
                            DevCashflow.UpdateSection(BusinessWorksCosts, DevCashSections.WorksCosts);
                        }
                        catch (Exception ex)
                        {
                            Converter.WriteToLog(() => ex.ToString());
                            // Sets the event again so the next step retries.
                            devCashflowSync_Works.Set();

                            // Likely locked at the moment.
                            e.NextInterval = 500;
                            return;
                        }
                    }
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
                e.NextInterval = 250;
            }
        }
        #endregion

        #region FeesCosts
        /// <summary>
        /// Background job step for fee costs, using the same sequence as the other syncers.
        /// </summary>
        internal void DevCashflowSyncer_Fees(JobPool.JobArguments e)
        {
            if (_IsCalculating || CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }
            // Waits up to 250 ms for AddFeesCosts to have signalled a change.
            if (devCashflowSync_Fees.WaitOne(250))
            {

                try
                {
                    JobPool.IncrementCalculationCounter();
                    Thread.Sleep(250);
                    // Reset follows the delay, so signals raised during it are merged into this
                    // push.
                    devCashflowSync_Fees.Reset();

               
                    if (DevCashflow != null)
                    {
                        try
                        {
                            // Writes BusinessFeeCosts into the FeeCosts section.
                            DevCashflow.UpdateSection(BusinessFeeCosts, DevCashSections.FeeCosts);
                        }
                        catch (Exception ex)
                        {
                            Converter.WriteToLog(() => ex.ToString());
                            // Sets the event again so the push is retried after the 500 ms
                            // interval.
                            devCashflowSync_Fees.Set();

                            // Likely locked at the moment.
                            e.NextInterval = 500;
                            return;
                        }
                    }
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
                e.NextInterval = 250;
            }
        }
        #endregion

        #region OtherCosts
        /// <summary>
        /// Background job step for other costs, using the same sequence as the other syncers.
        /// </summary>
        internal void DevCashflowSyncer_Other(JobPool.JobArguments e)
        {
            if (_IsCalculating || CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = 500;
                return;
            }
            // Waits up to 250 ms for AddOtherCosts to have signalled a change.
            if (devCashflowSync_Other.WaitOne(250))
            {

                try
                {
                    JobPool.IncrementCalculationCounter();
                    Thread.Sleep(250);
                    // Reset follows the delay and comes before the push, so later changes trigger
                    // a new run.
                    devCashflowSync_Other.Reset();

               
                    if (DevCashflow != null)
                    {
                        try
                        {
                            // Writes BusinessOtherCosts into the OtherCosts section.
                            DevCashflow.UpdateSection(BusinessOtherCosts, DevCashSections.OtherCosts);
                        }
                        catch (Exception ex)
                        {
                            Converter.WriteToLog(() => ex.ToString());
                            // Sets the event again so the next step retries.
                            devCashflowSync_Other.Set();

                            // Likely locked at the moment.
                            e.NextInterval = 500;
                            return;
                        }
                    }
                }
                finally
                {
                    JobPool.DecrementCalculationCounter();
                }
                e.NextInterval = 250;
            }
        }
        #endregion

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ResRentInflation)]
        [DependsOn(EventNames.ResRentInflation, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ResRentInflation, EventNames.CombinedCashflow)]
        [Affects(EventNames.ResRentInflation)]
        public void CalculateResRentInflationMargin()
        {
            var inflatable = Inflatables?.GetInflatable(InflatableItems.ResidentialRent);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ComRentInflation)]
        [DependsOn(EventNames.ComRentInflation, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ComRentInflation, EventNames.CombinedCashflow)]
        [Affects(EventNames.ComRentInflation)]
        public void CalculateComRentInflationMargin()
        {
            var inflatable = Inflatables?.GetInflatable(InflatableItems.CommercialRent);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.GrndRentInfl)]
        [DependsOn(EventNames.GrndRentInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.GrndRentInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.GrndRentInfl)]
        public void CalculateGroundRentInflationMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.GroundRent);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.OtherIncomeInfl)]
        [DependsOn(EventNames.OtherIncomeInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.OtherIncomeInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.OtherIncomeInfl)]
        public void CalculateOtherIncomeInflationMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.OtherIncome);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ServicesInfl)]
        [DependsOn(EventNames.ServicesInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ServicesInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.ServicesInfl)]
        public void CalculateServicesInflationMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.Services);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ResMSVInfl)]
        [DependsOn(EventNames.ResMSVInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ResMSVInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.ResMSVInfl)]
        public void CalculateResMsvMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.ResidentialMarketSalesValues);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ComMSVInfl)]
        [DependsOn(EventNames.ComMSVInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ComMSVInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.ComMSVInfl)]
        public void CalculateComMsvMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.CommercialMarketSalesValues);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }
        
        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.MisInfl)]
        [DependsOn(EventNames.MisInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.MisInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.MisInfl)]
        public void CalculateManagementMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.Management);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.MntcInfl)]
        [DependsOn(EventNames.MntcInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.MntcInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.MntcInfl)]
        public void CalculateMaintenanceMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.Maintenence);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }
        
        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.ReinstInfl)]
        [DependsOn(EventNames.ReinstInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.ReinstInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.ReinstInfl)]
        public void CalculateReinstatementMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.Reinstatement);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }
        
        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.OthInfl)]
        [DependsOn(EventNames.OthInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.OthInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.OthInfl)]
        public void CalculateOtherAllowanceMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.AnotherAllowance);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }
        
        [DependsOn(EventNames.BusinessPlan)]
        [DependsOn(EventNames.MajRepInfl)]
        [DependsOn(EventNames.MajRepInfl, EventNames.LTCFInflatables)]
        [DependsOn(EventNames.MajRepInfl, EventNames.CombinedCashflow)]
        [Affects(EventNames.MajRepInfl)]
        public void CalculateMajorRepairsMargin()
        {
            var inflatable = Inflatables.GetInflatable(InflatableItems.MajorRepairs);
            inflatable?.RecalculateInflationRates();
            TriggerLTCFCalculation();
            TriggerCombinedCashflowCalculation();
        }

        [DependsOn(EventNames.UnitsPerType)]
        [DependsOn(EventNames.NpvAtCustomMilestone)]
        [Affects(EventNames.ActualNpvAtCustomMilestone)]
        public void CalculateNpvAtCustomMilestone()
        {
            // Uses the milestone name currently chosen in NpvMilestone and only the valid units.
            var result = GetNPVAtCustomMilestone(NpvMilestone.GetValue(), ValidUnits);
            NpvAtCustomMilestone.SetValue(result);
        }

        public static decimal GetNPVAtCustomMilestone(string milestoneName, IEnumerable<cUnitType> units)
        {
            // Weights each unit type's per-unit NPV by its unit count; 10 units at 1,000 plus 5 at
            // 2,000 give 20,000, and an empty sequence gives 0.
            return units.Sum(unit => unit.SafeUnits * unit.GetNPVAtMilestone(milestoneName));
        }

        [XmlIgnore]
        [JsonIgnore]
        public cBusinessAppraisal Finished { get { return this; } }

        /// <summary>
        /// Shortest overload: passes a null parent property and defers to the overload that starts
        /// workers.
        /// </summary>
        public cBusinessAppraisal(DRABETRO.BL.Core.ICalculator parent, 
            int propID,
            CalculationWorker calculationWorker = null, 
            Dictionary<int, object> attributes = null)
            : this(parent, 
                  null,
                  propID,
                  calculationWorker,
                  attributes)
        {
        }

        /// <summary>
        /// Defaults startWorkers to true.
        /// </summary>
        public cBusinessAppraisal(DRABETRO.BL.Core.ICalculator parent,
            PropertyInfo parentProperty, 
            int propID,
            CalculationWorker calculationWorker = null, 
            Dictionary<int, object> attributes = null)
            : this(parent,
                  parentProperty,
                  propID,
                  true,
                  calculationWorker,
                  attributes)
        {
        }

        /// <summary>
        /// Defaults loadBenchmarking to true, then reaches the full constructor.
        /// </summary>
        public cBusinessAppraisal(DRABETRO.BL.Core.ICalculator parent,
            PropertyInfo parentProperty,
            int propID,
            bool startWorkers,
            CalculationWorker calculationWorker = null,
            Dictionary<int, object> attributes = null)
            : this(parent,
                  parentProperty,
                  propID,
                  startWorkers,
                  true,
                  calculationWorker,
                  attributes)
        {
        }
        
        string _templateName = "";
        /// <summary>
        /// Holds 6 by default; its use lies outside these methods.
        /// </summary>
        int NumberOfExtraReceiptYears = 6;

        /// <summary>
        /// One event per development cashflow section; the Add methods set these and the matching
        /// syncers wait on and reset them. All start unset, so no push happens until a change is
        /// signalled.
        /// </summary>
        internal cManualResetEvent devCashflowSync_Subsidy = new cManualResetEvent(false);
        internal cManualResetEvent devCashflowSync_Acquisition = new cManualResetEvent(false);
        internal cManualResetEvent devCashflowSync_Works = new cManualResetEvent(false);
        internal cManualResetEvent devCashflowSync_Fees = new cManualResetEvent(false);
        internal cManualResetEvent devCashflowSync_Other = new cManualResetEvent(false);

        private cManualResetEvent PrivateFinanceSignal = new cManualResetEvent(false);
        private cManualResetEvent PrivateFinanceSignal2 = new cManualResetEvent(false);

        int goalSeekIterations = 100;
        
        int msGoalSeekTimeout = 10000;

        public List<IBenchmark> Benchmarks = new List<IBenchmark>();

        private ThreadSafeBasicCollection<string> _npvMilestones = new ThreadSafeBasicCollection<string>();

        /// <summary>
        /// Keyed by Guid, holding AnswerBase values.
        /// </summary>
        Dictionary<Guid, AnswerBase> _singleCashflowImbalanceErrors = new Dictionary<Guid, AnswerBase>();

        public cBusinessAppraisal(
            DRABETRO.BL.Core.ICalculator parent, 
            PropertyInfo parentProperty,
            int propID,
            bool startWorkers, 
            bool loadBenchmarking,
            CalculationWorker calculationWorker = null,
            Dictionary<int, object> attributes = null)
            : base(parent, parentProperty, propID, startWorkers, calculationWorker, attributes)
        {
            // Registers each event with a name and this owner in _ManualResetEvents.
            _ManualResetEvents.Add(LtcfSignal, "LtcfSignal", this);
            _ManualResetEvents.Add(devCashflowSync_Subsidy, "devCashflowSync_Subsidy", this);
            _ManualResetEvents.Add(devCashflowSync_Acquisition, "devCashflowSync_Acquisition", this);
            _ManualResetEvents.Add(devCashflowSync_Works, "devCashflowSync_Works", this);
            _ManualResetEvents.Add(devCashflowSync_Fees, "devCashflowSync_Fees", this);
            _ManualResetEvents.Add(devCashflowSync_Other, "devCashflowSync_Other", this);

            _ManualResetEvents.Add(PrivateFinanceSignal, "PrivateFinanceSignal", this);
            _ManualResetEvents.Add(PrivateFinanceSignal2, "PrivateFinanceSignal2", this);

            _ManualResetEvents.Add(ProductSummarySignal, "LtcfSignal", this);

            // Every new appraisal gets a fresh ID, which overrides any value set earlier in the
            // chain.
            this.ID.SetValue(Guid.NewGuid());
            IsDevCashflowComplete.SetValue(true);

            FeesMechanism.SetValue(COMBINED);

            this.BuildLocalAuthorities();

            // Mirrors the allowed product types as a list of names; ToList takes a snapshot before
            // iterating.
            AllowedProductTypeNames = new ThreadSafeLinkedList<string>();
            foreach (var pt in AllowedProductTypes.ToList())
            {
                AllowedProductTypeNames.Add(pt.ptName);
            }

            this.BuildProductTypeInflations();
            InflationBaseYears = new List<string>(); // We need this so it is not null, prior to UpdateInflationBaseYears()
            // Runs after the base years list exists and before the background jobs or cashflow are
            // created.
            UpdateInflationBaseYears();

            if (startWorkers)
            {
                // Background jobs start only when the caller asks, so an appraisal built with
                // startWorkers false has no syncers running yet.
                StartBackgroundJobs();
            }
           
            if (loadBenchmarking)
            {
                LoadBenchmarking();
            }

            // The combined cashflow is built last, after the financial year and inflation data
            // above have been set up.
            Cashflow = new CombinedCashflow(GetFinancialYearStartMonth(), true, this, this);
            Cashflow.FirstHandover = (DateTime)FirstHandoverDate;
            Cashflow.DevelopmentCostsOccurAtStartOfMonth = DevelopmentCostsOccurAtStartOfMonth.GetValue();
            // Lets WPF bindings access the cashflow collection from other threads, using this new
            // object as the lock.
            BindingOperations.EnableCollectionSynchronization(Cashflow, new object());
        }

        /// <summary>
        /// ICashflowCellChanged callback; an edited cell regenerates the manual spreading data for
        /// its item.
        /// </summary>
        public void CellChanged(IManualSpreadingItem item)
        {
            GenerateManualSpreadingData(item);
        }

        public override void StartWorkers()
        {
            // Starts the base workers first, then the development cashflow's own background jobs.
            base.StartWorkers();
            DevCashflow.StartBackgroundJobs();
        }

        [XmlIgnore]
        [JsonIgnore]
        protected override bool IsUnitAcquisitionEditable
        {
            // Per-unit acquisition values can be edited only when their spreading method is
            // Manual; the three properties below apply the same rule to their own sections.
            get { return UnitAcquisitionSpreading.GetSpreadMethod() == SpreadMethods.Manual; }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected override bool IsUnitWorksEditable
        {
            get { return UnitWorksSpreading.GetSpreadMethod() == SpreadMethods.Manual; }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected override bool IsUnitFeesEditable
        {
            get { return UnitFeesSpreading.GetSpreadMethod() == SpreadMethods.Manual; }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected override bool IsUnitOtherCostsEditable
        {
            get { return UnitOtherCostSpreading.GetSpreadMethod() == SpreadMethods.Manual; }
        }

        /// <summary>
        /// Copies spreading from each development cashflow item back into the appraisal. Each item
        /// updates the section-level spreader first, then the per-unit child spreading located by
        /// the section's unit costs name. Items in other sections are ignored, and forceUpdate is
        /// passed through to every update.
        /// </summary>
        public void CopySpreadingDataFromDevCashflow(bool forceUpdate = false)
        {
            foreach (cDevCashflowItem item in DevCashflow)
            {
                switch (item.Section.GetValue())
                {
                    case DevCashSections.Subsidy:
                        UpdateSpreader(SubsidySpreading, item, forceUpdate);
                        // Subsidy items also copy their spreading into the per-source subsidy
                        // totals.
                        UpdateSubsidyItemSpreading(item, BusinessSubsidyPerUnitTotals, forceUpdate);
                        break;
                    case DevCashSections.AcquistionCosts:
                        UpdateSpreader(AcquisitionSpreading, item, forceUpdate);
                        UpdateChildSpreading(item, cDevCashflow._UnitAcquisitionCostsName, UnitAcquisitionSpreading, BusinessAcquisitionCosts, forceUpdate);
                        break;
                    case DevCashSections.WorksCosts:
                        UpdateSpreader(WorksSpreading, item, forceUpdate);
                        UpdateChildSpreading(item, cDevCashflow._UnitWorksCostsName, UnitWorksSpreading, BusinessWorksCosts, forceUpdate);
                        break;
                    case DevCashSections.FeeCosts:
                        UpdateSpreader(FeesSpreading, item, forceUpdate);
                        UpdateChildSpreading(item, cDevCashflow._UnitFeesName, UnitFeesSpreading, BusinessFeeCosts, forceUpdate);
                        break;
                    case DevCashSections.OtherCosts:
                        UpdateSpreader(OtherCostSpreading, item, forceUpdate);
                        UpdateChildSpreading(item, cDevCashflow._UnitOtherCostsName, UnitOtherCostSpreading, BusinessOtherCosts, forceUpdate);
                        break;
               }
            }
        }

        bool IsValidPercentSpreader(cDevCashflowItem item)
        {
            // Valid only when the percentages add up to exactly 1, so 0.5 and 0.5 pass while 0.5
            // and 0.4 fail; no tolerance is allowed.
            return item.Percentages.Sum(percentage => percentage.Percentage.GetValue()) == 1; 
        }
    }
}
