/*
 * Runs the appraisal's background cashflow recalculation and the upkeep around it. A pool job
 * polls reset-event signals. Depending on ShowCombinedCashflow it rebuilds either the combined
 * cashflow or the long-term cashflow, and then the product summary. Each stage runs only after its
 * signal is seen set, and the signal is reset just before the work starts. Both full
 * recalculations first compute every unit's long-term cashflow in parallel under a 30-second
 * cancellation timer, then aggregate and reload results. The rest of the class creates and deletes
 * cost and receipt items, builds chart series, keeps imbalance error answers under a lock, and
 * releases signals and collections on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ConfigurationSettings.Strongly_Typed_Helpers;
using FinancialCalculations;
using Interfaces;
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;
using static DRABETRO.BL.Core.JobPool;
using SelleRia;
using ZenveVel;
using static System.Convert;
using static System.Double;
using static System.Int32;
using static System.String;
using static LandscapeHelper.Helper;
using static DRABETRO.BL.Core.HelperFuncs;
using static SelleRia.International;
using Converter = System.Converter;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, IPhasable, IProVal, IHaveAppraisal, ILogImbalanceError,
        ICashflowCellChanged
    {
        /// <summary>
        /// Job callback registered by StartBackgroundJob and run repeatedly by the pool. It ends
        /// the job when quit is set. It reschedules while another calculation or a global update is
        /// running. Otherwise it runs the cashflow stage for the current mode, followed by the
        /// product summary stage.
        /// </summary>
        void LTCFCalculator(JobPool.JobArguments job)
        {
            if (quit)
            {
                job.Stop = true;
                return;
            }

            // Deferring here keeps this job from recalculating on top of an update already in
            // progress. It simply tries again after NextInterval 100.
            if (_IsCalculating || InGlobalUpdate)
            {
                job.NextInterval = 100;
                return;
            }

            // Only one mode's stage runs per pass. Resetting the other mode's signal drops any
            // request queued for the mode that is not shown, so switching modes later does not
            // replay a stale request.
            if (ShowCombinedCashflow)
            {
                ExecuteOperationWhenSignalSet(job, CombinedCashflowSignal, "AppraisalCashflowCalculator", () =>
                {
                    var success = CalculateCombinedCashflow();
                    // Setting the summary signal inside the operation means the product summary
                    // stage at the end of this same pass finds it set and runs without waiting.
                    ProductSummarySignal.Set();
                    return success;
                });
                LtcfSignal.Reset();
            }
            else
            {
                ExecuteOperationWhenSignalSet(job, LtcfSignal, "AppraisalLTCFCalculator", () =>
                {
                    var success = CalculateLongTermCashflow();
                    ProductSummarySignal.Set();
                    return success;
                });
                CombinedCashflowSignal.Reset();
            }

            // Runs after either cashflow path. It also runs alone when only the summary signal was
            // set, and it is skipped if that signal stays clear for 250 ms.
            ExecuteOperationWhenSignalSet(job, ProductSummarySignal, "ProductSummaryCalculator",
                CalculateProductSummaryList);
        }

        /// <summary>
        /// Waits up to 250 ms for the signal and returns with the job's interval unchanged if the
        /// signal stays clear. Otherwise it pauses 250 ms and then resets the signal. Any sets that
        /// arrive during the pause are cleared, so a burst of changes produces one run, while sets
        /// that arrive during the operation trigger another run. A failed operation multiplies
        /// NextInterval by 1.5 (100, then 150, then 225) and a success restores 100.
        /// </summary>
        static void ExecuteOperationWhenSignalSet(JobArguments job, cManualResetEvent signal, string threadName, Func<bool> operation)
        {
            //If the cashflow has not been updated no need to rebuild the combined cashflow.
            if (!signal.WaitOne(250))
                return;

            try
            {
                JobPool.IncrementCalculationCounter();
                Thread.Sleep(250);
                signal.Reset();
                if (!operation())
                {
                    job.NextInterval *= 1.5;
                    return;
                }

                job.NextInterval = 100;
            }
            finally
            {
                // Sits in finally so the counter stays balanced when the operation fails or
                // throws. The early return at the failure branch also passes through here.
                JobPool.DecrementCalculationCounter();
            }
        }

        /// <summary>
        /// Computes each unit's long-term cashflow in parallel, with a 30000 ms limit for the whole
        /// loop.
        /// </summary>
        void CalculateAllUnitLongTermCashflows()
        {
            const int milliseconds = 30000;

            var cts = new CancellationTokenSource();
            var po = new ParallelOptions();
            // With NeverStopCashflowCalculations set, the timer still cancels the source, but the
            // loop never observes the token. When the token is attached and fires,
            // Parallel.ForEach throws OperationCanceledException, which the callers' catch blocks
            // turn into a false result and a longer retry interval.
            if (!Globals.NeverStopCashflowCalculations)
                po.CancellationToken = cts.Token;

            // One-shot timer, since a period of -1 means no repeat. Disposing it when the loop
            // ends stops a cancel from firing after the work is done.
            using (new Timer(_ => { cts.Cancel(); }, null, milliseconds, -1))
            {
                // Iterates over a list copied from AllUnits before the loop starts, not over the
                // live collection.
                Parallel.ForEach(AllUnits.ToList(), po,
                    unit =>
                    {
                        // A thread's Name can be assigned only once, so each pool thread keeps the
                        // name of the first unit it processed.
                        if (IsNullOrEmpty(Thread.CurrentThread.Name))
                            Thread.CurrentThread.Name = "unit LTCF Worker " + unit.DwellingDescription;
                        CalculateUnitLTCF(unit);
                    });
            }
        }


        /// <summary>
        /// The order matters because each step reads the previous one's output: unit cashflows,
        /// then the LTCF base, then the results, the loan report and the formula answers. Any
        /// exception makes it return false, which LTCFCalculator treats as a failure.
        /// </summary>
        public bool CalculateLongTermCashflow()
        {
            try
            {
                CalculateAllUnitLongTermCashflows();

                GetLTCFBase().Recalculate();

                CalculateCashflowResults();

                LoanReport.Reload();

                RecalcAllAnswersWithFormulas();
                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break(e);
                return false;
            }
        }

        /// <summary>
        /// Builds the appraisal cashflow bottom-up. First the unit cashflows, then the unit cost
        /// totals, then the loan cashflows, then the appraisal cost totals and balances, and
        /// finally the results. Passing updateConsolidation false stops it from triggering the
        /// parent consolidation's two recalculations.
        /// </summary>
        public bool CalculateCombinedCashflow(bool updateConsolidation = true)
        {
            try
            {
                Tracer.TraceCall(this);

                CalculateAllUnitLongTermCashflows();

                UpdateCashflowUnitCostTotals();
                CombineLoanCashflows();
                CombineLoanCashflows();

                UpdateCashflowCostTotals();
                ComputeBalanceToForecast();
                CalculateCashflowResults();
                LoanReport.Reload();
                // Placed after the results are computed. It does work only on the first call after
                // CanLoadManualSpreading is set.
                InitialiseManualSpreading();
                // Falls back to the default value when the combined cashflow's Unbalanced has no
                // value.
                TotalRemainingBalanceToForecast.SetValue(Cashflow.Unbalanced.GetValueOrDefault());

                if (IsPartOfConsolidation && updateConsolidation)
                {
                    (ParentElement as cConsolidation).TriggerCombinedCashflowCalculation();
                    (ParentElement as cConsolidation).TriggerLTCFCalculation();
                }

                RecalcAllAnswersWithFormulas();
                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break(e);
                return false;
            }
        }

        /// <summary>
        /// Clears CanLoadManualSpreading before loading, so the items' manual spreading is loaded
        /// once per time the flag is raised. ManualSpreadingLoaded is set only after all five
        /// collections load without throwing.
        /// </summary>
        void InitialiseManualSpreading()
        {
            if (!CanLoadManualSpreading)
                return;
            CanLoadManualSpreading = false;

            foreach (var item in BusinessSubsidyPerUnitTotals)
                item.LoadManualSpreading();
            foreach (var item in BusinessAcquisitionCosts)
                item.LoadManualSpreading();
            foreach (var item in BusinessWorksCosts)
                item.LoadManualSpreading();
            foreach (var item in BusinessFeeCosts)
                item.LoadManualSpreading();
            foreach (var item in BusinessOtherCosts)
                item.LoadManualSpreading();

            ManualSpreadingLoaded = true;
        }

        /// <summary>
        /// Clears HasBeenReset on every item of the same five cost collections that manual
        /// spreading loads from.
        /// </summary>
        internal void CleanUpSpreadingResetFlags()
        {
            foreach (var item in BusinessSubsidyPerUnitTotals)
                item.HasBeenReset = false;
            foreach (var item in BusinessAcquisitionCosts)
                item.HasBeenReset = false;
            foreach (var item in BusinessWorksCosts)
                item.HasBeenReset = false;
            foreach (var item in BusinessFeeCosts)
                item.HasBeenReset = false;
            foreach (var item in BusinessOtherCosts)
                item.HasBeenReset = false;
        }

        /// <summary>
        /// Static so the parallel loop can call it for each unit. CalculateLTCF therefore runs on
        /// several threads at once for different units.
        /// </summary>
        static void CalculateUnitLTCF(cUnitType unit)
        {
            unit.CalculateLTCF();
        }

        /// <summary>
        /// Returns early without computing anything when there are no valid units. Exceptions are
        /// logged and swallowed, so callers carry on with their later steps.
        /// </summary>
        protected override void CalculateCashflowResults()
        {
            if (!ValidUnits.Any())
                return;
            try
            {
                base.CalculateCashflowResults();

                //Update consolidation
                if (Appraisal != null && Appraisal.IsPartOfConsolidation)
                {
                    // consol is null when the parent element is not a consolidation. The
                    // null-conditional calls then do nothing.
                    var consol = ((Appraisal as cBusinessAppraisal).ParentElement as cConsolidation);
                    consol?.TriggerLTCFCalculation();
                    //Trigger a different phase (this phase controls the combined cashflow calc;( but defers to the other phase to control slower loan processes)
                    consol?.TriggerCombinedCashflowCalculation();
                }
            }
            catch (Exception e)
            {
                Converter.WriteToLog(() => e.ToString());
                DebugOnlyBase.Break(e);
            }
        }

        /// <summary>
        /// Aligns each loan cashflow's start date to CashflowStartDate, using today when that has
        /// no value, before combining units into it. The appraisal cashflow is then combined from
        /// all loan cashflows.
        /// </summary>
        void CombineLoanCashflows()
        {
            foreach (var loan in LoansWithCashflows)
            {
                loan.Cashflow.UpdateStartDate(CashflowStartDate.GetValue() ?? DateTime.Today);
                CombineUnitCashflows(loan);
            }

            Cashflow.Combine(LoansWithCashflows.Select(loan => loan.Cashflow), false);
        }

        /// <summary>
        /// Balances are computed units first, then loans, then the appraisal. Loans whose cashflow
        /// is null are skipped.
        /// </summary>
        void ComputeBalanceToForecast()
        {
            foreach (var unitType in UnitTypes)
                unitType.Cashflow.ComputeBalanceToForecast();

            foreach (var loan in LoansWithCashflows)
                loan.Cashflow?.ComputeBalanceToForecast();

            Cashflow.ComputeBalanceToForecast();
        }

        /// <summary>
        /// Creates the loan's cashflow on first use and checks it again before combining, because
        /// creation is left to the loan. Only units with SafeUnits above 0 that are funded by this
        /// loan are combined: a unit with 0 units is left out.
        /// </summary>
        void CombineUnitCashflows(cLoan loan)
        {
            if (loan.Cashflow == null)
                CreateLoanCashflow(loan);

            if (loan.Cashflow != null)
                loan.Cashflow.Combine(
                    UnitTypes.Where(unit => unit.SafeUnits > 0 && unit.LongTermLoanSource == loan).Select(unit => unit.Cashflow));
        }

        void CreateLoanCashflow(cLoan loan) => loan.InitialiseCashflow(this);

        /// <summary>
        /// Sums long-term interest over the years whose GetYear is at most DiscountPeriod. A
        /// negative total triggers a debug break but is still stored.
        /// </summary>
        public override void CalculateTotalInterest()
        {
            var totalInterestCalc = LTCFEnumerator.Where(year => year.GetYear() <= DiscountPeriod.GetValue())
                .Sum(year => year.GetLongTermInterest());
            if (totalInterestCalc < decimal.Zero)
                DebugOnlyBase.Break();
            LongTermInterest.SetValue(totalInterestCalc);
        }

        /// <summary>
        /// Recalculates the peak loan before reading it, so the returned amount and year reflect
        /// current data.
        /// </summary>
        decimal GetPeakLoan(out byte peakLoanYear)
        {
            CalculatePeakLoan();
            peakLoanYear = (byte)PeakLoanYear.GetValue();
            return PeakLoan.GetValue();
        }


        /// <summary>
        /// With a null item it regenerates every cost collection. It also regenerates the five unit
        /// and assumption spreading rows, resetting each row's ID and Description to the
        /// cDevCashflow constants first. Otherwise it regenerates only the given item. Either way
        /// the combined cashflow recalculation is triggered afterwards.
        /// </summary>
        public void GenerateManualSpreadingData(IManualSpreadingItem? item = null)
        {
            Tracer.TraceCall(this, item);
            if (item == null)
            {
                foreach (var col in BusinessSubsidyPerUnitTotals)
                    col.GenerateManualSpreadingData();
                foreach (var col in BusinessAcquisitionCosts)
                    col.GenerateManualSpreadingData();
                foreach (var col in BusinessWorksCosts)
                    col.GenerateManualSpreadingData();
                foreach (var col in BusinessFeeCosts)
                    col.GenerateManualSpreadingData();
                foreach (var col in BusinessOtherCosts)
                    col.GenerateManualSpreadingData();

                UnitAcquisitionSpreading.ID.SetValue(cDevCashflow._GuidAcquisitionUnits);
                UnitAcquisitionSpreading.Description.SetValue(cDevCashflow._UnitAcquisitionCostsName);
                UnitAcquisitionSpreading.GenerateManualSpreadingData();

                UnitWorksSpreading.ID.SetValue(cDevCashflow._GuidWorksUnits);
                UnitWorksSpreading.Description.SetValue(cDevCashflow._UnitWorksCostsName);
                UnitWorksSpreading.GenerateManualSpreadingData();

                UnitFeesSpreading.ID.SetValue(cDevCashflow._GuidFeesUnits);
                UnitFeesSpreading.Description.SetValue(cDevCashflow._UnitFeesName);
                UnitFeesSpreading.GenerateManualSpreadingData();

                FeesSpreading.ID.SetValue(cDevCashflow._GuidAssumptionFees);
                FeesSpreading.Description.SetValue(cDevCashflow._AssumptionFeesName);
                FeesSpreading.GenerateManualSpreadingData();

                UnitOtherCostSpreading.ID.SetValue(cDevCashflow._GuidOtherUnits);
                UnitOtherCostSpreading.Description.SetValue(cDevCashflow._UnitOtherCostsName);
                UnitOtherCostSpreading.GenerateManualSpreadingData();
            }
            else
                item.GenerateManualSpreadingData();

            TriggerCombinedCashflowCalculation();
        }

        /// <summary>
        /// Registers eight named background jobs. When jobPool is null, no job is started.
        /// </summary>
        public void StartBackgroundJobs()
        {
            jobPool?.StartBackgroundJob("LTCF Worker", LTCFCalculator);
            jobPool?.StartBackgroundJob("PrivateFinance Worker", PrivateFinanceCalculator);
            jobPool?.StartBackgroundJob("PrivateFinance Worker2", PrivateFinanceCalculator2);
            jobPool?.StartBackgroundJob("DevCashflow sync subsidy", DevCashflowSyncer_Subsidy);
            jobPool?.StartBackgroundJob("DevCashflow sync acquisition", DevCashflowSyncer_Acquisition);
            jobPool?.StartBackgroundJob("DevCashflow sync works", DevCashflowSyncer_Works);
            jobPool?.StartBackgroundJob("DevCashflow sync fees", DevCashflowSyncer_Fees);
            jobPool?.StartBackgroundJob("DevCashflow sync other", DevCashflowSyncer_Other);
        }


        /// <summary>
        /// Builds three chart series from the development cashflow: cashflow and cumulative as
        /// columns on the primary axis, and interest as a line on the secondary axis. Each point's
        /// X is the column position i + 1, so the first column plots at 1. Y is the item value
        /// converted to double. Entries that are not cDevCashflowItemColumn are skipped.
        /// </summary>
        public List<SeriesInfo> GetDevCashflowChartCollection()
        {
            var l = new List<SeriesInfo>();
            var cashflowSeries = new SeriesInfo
                                     {
                                         IsVisible = true,
                                         DisplayName = "Cashflow",
                                         Type = SeriesType.Column,
                                         XFormat = "MM/yyyy",
                                         YFormat = "c0",
                                         YAxis = YAxis.Primary
                                     };
            var cashflowTotalRow = DevCashflow[DevCashSections.Cashflow];
            for (byte i = 0; i <= cashflowTotalRow.Count; i++)
            {
                var item = cashflowTotalRow[i] as cDevCashflowItemColumn;
                if (item != null)
                    cashflowSeries.Points.Add(new SeriesPoint((double)(i + 1), (double)(decimal)item.Value.GetValue()));
            }
            l.Add(cashflowSeries);

            var interestSeries = new SeriesInfo
                                     {
                                         IsVisible = true,
                                         DisplayName = "Interest",
                                         Type = SeriesType.Line,
                                         XFormat = "MM/yyyy",
                                         YFormat = "c0",
                                         YAxis= YAxis.Secondary
                                     };
            var intestTotalRow = DevCashflow[DevCashSections.Interest];
            for (byte i = 0; i <= intestTotalRow.Count; i++)
            {
                var item = intestTotalRow[i] as cDevCashflowItemColumn;
                if (item != null)
                    interestSeries.Points.Add(new SeriesPoint((double)(i + 1), (double)(decimal)item.Value.GetValue()));
            }
            l.Add(interestSeries);

            var cumulativeSeries = new SeriesInfo
                                       {
                                           IsVisible = true,
                                           DisplayName = "Cumulative",
                                           Type = SeriesType.Column,
                                           XFormat = "MM/yyyy",
                                           YFormat = "c0",
                                           YAxis = YAxis.Primary
                                       };
            var op5 = DevCashflow[DevCashSections.CumulativeCashflow];
            for (byte i = 0; i <= op5.Count; i++)
                if (op5[i] is cDevCashflowItemColumn item)
                    cumulativeSeries.Points.Add(new SeriesPoint(i + 1, (double)(decimal)item.Value.GetValue()));
            l.Add(cumulativeSeries);

            return l;
        }

        #region SUBSIDY STUFF

        public event EventHandler SubsidyChanged;

        /// <summary>
        /// Raises SubsidyChanged with this appraisal as the sender, and only when there is at least
        /// one handler.
        /// </summary>
        public void NotifySubsidyChanged(EventArgs e)
        {
            if (SubsidyChanged != null)
                SubsidyChanged(this, e);
        }

        #endregion

        #region Create element methods

        /// <summary>
        /// Applies no defaults and only writes a message.
        /// </summary>
        public void SetDefaults(object instance)
        {
            Writeline("SetDefault not implemented");
        }

        public void SetDefaults()
        {
            Writeline("SetDefault not implemented");
        }

        /// <summary>
        /// A new receipt gets a localised default description and an Index set to the given year,
        /// or 0 when none is given. It is added to CapitalReceiptList before being returned.
        /// </summary>
        public cCapitalReceipt CreateReceipt(byte? year = null)
        {
            var receipt = new cCapitalReceipt(CapitalReceiptList, Identity.Create(typeof(cCapitalReceipt)));
            receipt.Description.SetValue(International.LocalisedWithComment("New Receipt",
                                                              "Default name for a new capital receipt"));
            receipt.Index.SetValue(year ?? 0);
            CapitalReceiptList.Add(receipt);
            return receipt;
        }

        public cAcquisitionCost CreateAcquisitionCost(byte? year = null)
        {
            // All four cost kinds request their identity with typeof(cCostBase). Receipts and unit
            // types request theirs with their own type.
            var acq = new cAcquisitionCost(BusinessAcquisitionCosts, Identity.Create(typeof(cCostBase)));
            acq.Index.SetValue(year ?? 0); //From expansion panel
            BusinessAcquisitionCosts.Add(acq);
            return acq;
        }

        public cWorkCost CreateWorksCost(byte? year = null)
        {
            var works = new cWorkCost(BusinessWorksCosts, Identity.Create(typeof(cCostBase)));
            works.Index.SetValue(year ?? 0); //From expansion panel
            BusinessWorksCosts.Add(works);
            return works;
        }

        public cFeeCost CreateFeesCost(byte? year = null)
        {
            var fees = new cFeeCost(BusinessFeeCosts, Identity.Create(typeof(cCostBase)));
            fees.Index.SetValue(year ?? 0); //From expansion panel
            BusinessFeeCosts.Add(fees);
            return fees;
        }

        public cOtherCost CreateOtherCost(byte? year = null)
        {
            var other = new cOtherCost(BusinessOtherCosts, Identity.Create(typeof(cCostBase)));
            other.Index.SetValue(year ?? 0); //From expansion panel
            BusinessOtherCosts.Add(other);
            return other;
        }

        /// <summary>
        /// Removes the first item whose Index equals year from the passed list. It then removes the
        /// same item from its typed business collection, chosen by its runtime type, so both lists
        /// drop it whichever list was passed in.
        /// </summary>
        public void DeleteCost(IList<cCostBase> items, byte? year)
        {
            var item = Helper.GetFirst(items.Where(c => c.Index.GetValue() == year));
            if (item != null)
                items.Remove(item);

            if (item is cAcquisitionCost)
                BusinessAcquisitionCosts.Remove((cAcquisitionCost)item);
            if (item is cWorkCost)
                BusinessWorksCosts.Remove((cWorkCost)item);
            if (item is cFeeCost)
                BusinessFeeCosts.Remove((cFeeCost)item);
            if (item is cOtherCost)
                BusinessOtherCosts.Remove((cOtherCost)item);
            if (item is cCapitalReceipt)
                CapitalReceiptList.Remove((cCapitalReceipt)item);
        }


        /// <summary>
        /// Always adds the new unit to UnitTypes.
        /// </summary>
        public cUnitType CreateUnitType()
        {
            return CreateUnitType(true);
        }

        /// <summary>
        /// With addToCollection false the unit is returned unattached, although its constructor is
        /// still given UnitTypes.
        /// </summary>
        public cUnitType CreateUnitType(bool addToCollection = true)
        {
            var unit = new cUnitType(UnitTypes, Identity.Create(nameof(cUnitType)));
            if (addToCollection)
                UnitTypes.Add(unit);
            return unit;
        }

        /// <summary>
        /// Reads the column limit from configuration once and caches it in maxColumns. A limit of 0
        /// or less means no limit. With a limit of 10 and 10 unit types, it shows a message and
        /// returns false.
        /// </summary>
        public bool CanAddNewUnit()
        {
            // Add columns count restriction
            if (!maxColumns.HasValue)
                maxColumns = Configuration.MaxColumns;

            if ((maxColumns.GetValueOrDefault() > 0) && UnitTypes != null)
                if (UnitTypes.Count() >= maxColumns.GetValueOrDefault())
                {
                    // Your administrator has prevented users from adding more than {0} columns to appraisals.
                    MessageBox.Show(string.Format(International.LocalisedWithComment("Your administrator has prevented users from adding more than {0} columns to appraisals.", "Message Box"), maxColumns), International.LocalisedWithComment("Column Limit Reached", "Message Box"), MessageBoxButton.OK);
                    return false;
                }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns the scheme name, or an empty string when there is none.
        /// </summary>
        public override string ToString()
        {
            if (SchemeName != null && SchemeName.GetValue() != null)
                return SchemeName.GetValue();
            return string.Empty;
        }

        /// <summary>
        /// Removes this appraisal's ten signals from the shared event list before stopping threads.
        /// It then disposes or clears the owned collections and nulls them, and base disposal runs
        /// last.
        /// </summary>
        public override void Dispose()
        {
            Cashflow?.Dispose();
            _ManualResetEvents.Remove(LtcfSignal);
            _ManualResetEvents.Remove(CombinedCashflowSignal);
            _ManualResetEvents.Remove(devCashflowSync_Subsidy);
            _ManualResetEvents.Remove(devCashflowSync_Acquisition);
            _ManualResetEvents.Remove(devCashflowSync_Works);
            _ManualResetEvents.Remove(devCashflowSync_Fees);
            _ManualResetEvents.Remove(devCashflowSync_Other);
            _ManualResetEvents.Remove(PrivateFinanceSignal);
            _ManualResetEvents.Remove(PrivateFinanceSignal2);
            _ManualResetEvents.Remove(ProductSummarySignal);
            StopThreads();

            if (AllLocalAuthorities != null)
            {
                AllLocalAuthorities.Dispose();
                AllLocalAuthorities = null;
            }

            if (TCIGrantRateTypes != null)
            {
                TCIGrantRateTypes.Dispose();
                TCIGrantRateTypes = null;
            }

            if (NPVRanks != null)
            {
                NPVRanks.Clear();
                NPVRanks = null;
            }

            if (RLVRanks != null)
            {
                RLVRanks.Clear();
                RLVRanks = null;
            }

            if (IRRRanks != null)
            {
                IRRRanks.Clear();
                IRRRanks = null;
            }

            if (RentCapper != null)
            {
                RentCapper = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Returns 0 outside combined mode and uses GetYear1MonthsOffset when no milestone is
        /// named. Otherwise it computes OffsetMonths - 1 + milestone months + RentStartOffset, with
        /// unset months counting as 0. For example, 6 - 1 + 12 + 3 gives 20.
        /// </summary>
        public int GetYear1MonthsOffsetForMilestone(string milestoneAbbreviation)
        {
            if (!ShowCombinedCashflow)
                return 0;
            if (IsNullOrWhiteSpace(milestoneAbbreviation))
                return GetYear1MonthsOffset();
            var mile = DevCashflow.Milestones[milestoneAbbreviation];
            return Cashflow.OffsetMonths - 1
                   + mile.Months.GetValue().GetValueOrDefault()
                   + RentStartOffset;
        }

        /// <summary>
        /// A null milestone passes a null abbreviation, which takes the GetYear1MonthsOffset path.
        /// </summary>
        public int GetYear1MonthsOffsetForMilestone(cMilestone milestone)
        {
            return GetYear1MonthsOffsetForMilestone(milestone?.Abbreviation.GetValue());
        }

        /// <summary>
        /// A null loan, or a loan whose milestone yields no value, passes null, which leads to the
        /// same fallback.
        /// </summary>
        public override int GetYear1MonthsOffsetForMilestone(cLoan loan)
        {
            return GetYear1MonthsOffsetForMilestone(loan?.Milestone.GetValue());
        }

        /// <summary>
        /// Clears the unit types and discount rates and then recalculates everything.
        /// </summary>
        public void PrepareForDefault()
        {
            UnitTypes.Clear();
            DiscountRates.SetValue(null);
            RecalcAllNow(false);
        }

        /// <summary>
        /// Shares its lock with AddImbalanceError. Each tracked answer is taken out of
        /// ErrorsCollection before the map is cleared.
        /// </summary>
        public void RemoveImbalanceErrors()
        {
            lock (_singleCashflowImbalanceErrors)
            {
                if (_singleCashflowImbalanceErrors.Count == 0) return;
                foreach (var kvp in _singleCashflowImbalanceErrors)
                    ErrorsCollection.Remove(kvp.Value);

                _singleCashflowImbalanceErrors.Clear();
            }
        }

        /// <summary>
        /// Manual fee spreading is allowed only while FeesSpreading uses NoSpread.
        /// </summary>
        protected override bool GetCanSpreadFeesManually() =>
            FeesSpreading.SpreadMethod == SpreadMethods.NoSpread;

        /// <summary>
        /// Keeps one error answer per id. A repeated report for the same id updates that answer's
        /// value and text instead of adding a duplicate to ErrorsCollection. With comma grouping, a
        /// value of 1234567.8 shows as "Imbalance of 1,234,568".
        /// </summary>
        public void AddImbalanceError(Guid id, string display, decimal value, IWarningSource warningSource)
        {
            lock (_singleCashflowImbalanceErrors)
            {
                AnswerBase? ans = null;
                if (_singleCashflowImbalanceErrors.ContainsKey(id))
                {
                    ans = _singleCashflowImbalanceErrors[id];
                }
                else
                {
                    ans = new Answer<decimal>(null, null, 123) { __Question = new DummyQuestion(display) };
                    _singleCashflowImbalanceErrors.Add(id, ans);
                    ans.Source = warningSource.SourceName;
                    ErrorsCollection.Add(ans);
                }

                ans.SetAnswer(value);
                ans.ValidationText.Value = "Imbalance of " + value.ToString("#,0");
            }
        }

        /// <summary>
        /// Returns the first non-null VAT percent among acquisition costs, or null when none has
        /// one.
        /// </summary>
        public decimal? GetVatRateOnAcquisition()
        {
            return BusinessAcquisitionCosts.Select(cost => cost.VatPercent.GetValue()).FirstOrDefault(val => val != null);
        }

        public decimal? GetVatRateOnWorks()
        {
            return BusinessWorksCosts.Select(cost => cost.VatPercent.GetValue()).FirstOrDefault(val => val != null);
        }

        #region PRODUCT SUMMARY (AEP)

        /// <summary>
        /// Outside combined mode it reads the works section's earliest date. In combined mode it
        /// returns the first month with a negative Works amount, or null when there is none.
        /// </summary>
        public DateTime? GetFirstWorksPayment()
        {
            if (!ShowCombinedCashflow)
                return DevCashflow[DevCashSections.WorksCosts].EarliestDateValue.GetValue();
            else
                return Cashflow.Months.FirstOrDefault(year => year.Works < 0)?.Date;
        }

        /// <summary>
        /// Mirrors GetFirstWorksPayment, taking the last matching date instead of the first.
        /// </summary>
        public DateTime? GetLastWorksPayment()
        {
            if (!ShowCombinedCashflow)
                return DevCashflow[DevCashSections.WorksCosts].LastDateValue.GetValue();
            else
                return Cashflow.Months.LastOrDefault(year => year.Works < 0)?.Date;
        }

        /// <summary>
        /// Same approach as the works lookup, applied to acquisition costs and negative Acquisition
        /// amounts.
        /// </summary>
        public DateTime? GetFirstAcqPayment()
        {
            if (!ShowCombinedCashflow)
                return DevCashflow[DevCashSections.AcquistionCosts].EarliestDateValue.GetValue();
            else
                return Cashflow.Months.FirstOrDefault(year => year.Acquisition < 0)?.Date;
        }
        #endregion
    }
}
