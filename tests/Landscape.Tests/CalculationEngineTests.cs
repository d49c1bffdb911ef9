/*
 * Tests the calculation engine with small calculators built the way business rules are: answers
 * carry PropIDs and methods carry [DependsOn] or [Affects] naming those IDs. Setting an answer
 * queues every method that depends on its PropID on the calculator's CalculationWorker. A worker
 * made without a pool runs that queue only when ComputeSynchronously is called, so each test sets
 * values, computes, then reads results. An item reaches its parent's rules through the PropID of
 * the collection that holds it. The last tests run alone because JobPool.Disable and the event
 * queue are static.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using DRABETRO.BL.Core;
using Xunit;

namespace Landscape.Tests
{
    // Calculators shaped like the business rules of 010: answers with PropIDs, methods with [DependsOn].
    public class EngineItem : CalculatorBase
    {
        /// <summary>
        /// The tests pass the owning collection as parent and that collection's PropID (10 or 30)
        /// as propID. That ID is what lets an item's Amount (11) trigger a parent's [DependsOn(10,
        /// 11)] or [DependsOn(30, 11)].
        /// </summary>
        public EngineItem(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }

        [PropID(11)]
        public AnswerLight<decimal> Amount { get; internal set; }

        [PropID(15)]
        public AnswerLight<string> Label { get; internal set; }

        /// <summary>
        /// A collection nested in each item, whose own rules fire on its PropID 20 and on items
        /// made with PropID 30.
        /// </summary>
        [PropID(20)]
        public EngineRuledItems Dated { get; internal set; }

        // a unit's dependencies on its appraisal (cUnitType): a property of the root, by name and by PropID
        [DependsOn(nameof(EngineCalc.Name))]
        [DependsOn(14)]
        public void CalculateLabel()
        {
            // The cast holds only when the item sits, at any depth, under an EngineCalc.
            EngineCalc root = (EngineCalc)TopParentElement;
            // The decimal is appended as text: Name "a" with Margin 0 gives "a0", and with Margin
            // 5 gives "a5".
            Label.SetValue(root.Name.GetValue() + root.Margin.GetValue());
        }
    }

    public class EngineItems : ThreadSafeCollection<EngineItem>
    {
        public EngineItems(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }
    }

    // A collection with rules of its own, below the root as cMilestones (6647) is in cDevCashflow: [DependsOn(its PropID)]
    // on its items (cMilestones.UpdateDates) and [DependsOn(its items' PropID, ...)] (cDevCashflow.CalculateEarliestDate, 401000).
    public class EngineRuledItems : ThreadSafeCollection<EngineItem>
    {
        public EngineRuledItems(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }

        [PropID(21)]
        public AnswerLight<int> Counted { get; internal set; }

        [PropID(22)]
        public AnswerLight<decimal> Total { get; internal set; }

        /// <summary>
        /// Fires on the collection's own PropID, when items are added: one item added gives Counted
        /// 1.
        /// </summary>
        [DependsOn(20)]
        public void CountItems()
        {
            Counted.SetValue(Count);
        }

        /// <summary>
        /// The pair reads as: an item made with PropID 30 changed its answer 11. An item set to 7
        /// gives Total 7.
        /// </summary>
        [DependsOn(30, 11)]
        public void CalculateTotal()
        {
            Total.SetValue(this.Sum(i => i.Amount.GetValue()));
        }
    }

    public class EngineCalc : CalculatorBase
    {
        /// <summary>
        /// The root has no parent and has PropID 1. Tests that never compute pass a null worker.
        /// </summary>
        public EngineCalc(CalculationWorker worker) : base(null, null, 1, worker) { }

        [PropID(1)]
        public Answer<decimal> Net { get; internal set; }

        [PropID(2)]
        public Answer<decimal> Gross { get; internal set; }

        [PropID(3)]
        public AnswerLight<string> Name { get; internal set; }

        [PropID(10)]
        public EngineItems Items { get; internal set; }

        [PropID(12)]
        public AnswerLight<decimal> Total { get; internal set; }

        /// <summary>
        /// Setting LastSaved leaves HasChanges false, unlike every other answer here.
        /// </summary>
        [PropID(13)]
        [DoNotTriggerChange]
        public AnswerLight<DateTime> LastSaved { get; internal set; }

        [PropID(14)]
        public AnswerLight<decimal> Margin { get; internal set; }

        /// <summary>
        /// Counts runs of CalculateMargin. Setting Net alone must give 1, which shows that Margin
        /// waits for Gross.
        /// </summary>
        public int MarginRuns;

        public QueueNode QueueNode_CalculateGross { get; set; }

        /// <summary>
        /// Either attribute queues the method; Net 100 gives Gross 120 and Margin 20.
        /// </summary>
        [DependsOn(1)]
        [DependsOn(2)]
        public void CalculateMargin()
        {
            MarginRuns++;
            Margin.SetValue(Gross.GetValue() - Net.GetValue());
        }

        /// <summary>
        /// [Affects(2)] declares the write to Gross, so CalculateMargin, which reads Gross, runs
        /// once after this and not also before it.
        /// </summary>
        [DependsOn(1)]
        [Affects(2)]
        public void CalculateGross()
        {
            // Net 10 gives Gross 12, and Net 50 gives 60.
            Gross.SetValue(Net.GetValue() * 1.2m);
        }

        /// <summary>
        /// The first attribute fires when items are added to Items (10); the second fires when an
        /// item's Amount (11) changes.
        /// </summary>
        [DependsOn(10)]
        [DependsOn(10, 11)]
        public void CalculateTotal()
        {
            // An empty collection sums to 0.
            Total.SetValue(Items.Sum(i => i.Amount.GetValue()));
        }
    }

    public class EngineUndoRedo : UndoRedo
    {
        public EngineUndoRedo() : base(null, null, 0) { }

        /// <summary>
        /// Wraps Do with a fixed user name and the current time. The caller sets the answer itself
        /// before recording old and new values.
        /// </summary>
        public int Record(AnswerLightBase target, object oldValue, object newValue)
        {
            return Do(target, oldValue, newValue, "tester", DateTime.Now);
        }
    }

    // The attribute forms that the business rules of 010 write with their ID constants:
    // [DependsOn(id, id, id, ...)] (cUnitType.AnswersAndOnCosts.cs) and [Affects(collection, property)] (cAppraisalSharedProperies.RatesRlvAndAreas.cs).
    public class IdFormsCalc : CalculatorBase
    {
        public IdFormsCalc(CalculationWorker worker) : base(null, null, 1, worker) { }

        [PropID(1)]
        public Answer<decimal> Rate { get; internal set; }

        [PropID(2)]
        public Answer<decimal> Units { get; internal set; }

        [PropID(3)]
        public Answer<decimal> Discount { get; internal set; }

        [PropID(4)]
        public AnswerLight<decimal> Cost { get; internal set; }

        [PropID(10)]
        public EngineItems Items { get; internal set; }

        [PropID(12)]
        public AnswerLight<decimal> Total { get; internal set; }

        public int TotalRuns;

        public QueueNode QueueNode_CalculateTotal { get; set; }
        public QueueNode QueueNode_SpreadRate { get; set; }

        /// <summary>
        /// One attribute with three IDs fires on any of them: Rate 10 and Units 3 give 30; Discount
        /// 5 then gives 25.
        /// </summary>
        [DependsOn(1, 2, 3)]
        public void CalculateCost()
        {
            Cost.SetValue(Rate.GetValue() * Units.GetValue() - Discount.GetValue());
        }

        /// <summary>
        /// Fires both on Rate and on each item's Amount. Because SpreadRate writes those amounts on
        /// the same change of Rate, the test expects a single run.
        /// </summary>
        [DependsOn(1)]
        [DependsOn(10, 11)]
        public void CalculateTotal()
        {
            TotalRuns++;
            Total.SetValue(Items.Sum(i => i.Amount.GetValue()));
        }

        [DependsOn(1)]
        [Affects(nameof(Items), nameof(EngineItem.Amount))]
        public void SpreadRate()
        {
            foreach (EngineItem item in Items)
                item.Amount.SetValue(Rate.GetValue());
        }
    }

    public class CalculationEngineTests
    {
        [Fact]
        public void QueuedNodeRunsOnceTheCalculationThatWritesItsInputHasRun()
        {
            // No pool is given, so queued calculations wait for ComputeSynchronously.
            var worker = new CalculationWorker(null);
            var calc = new EngineCalc(worker);

            calc.Net.SetValue(100m);
            // Still 0 here because CalculateGross is only queued until the worker computes.
            Assert.Equal(0m, calc.Gross.GetValue()); // queued, not yet run
            worker.ComputeSynchronously();

            Assert.Equal(120m, calc.Gross.GetValue());
            Assert.Equal(20m, calc.Margin.GetValue());
            Assert.Equal(1, calc.MarginRuns);
        }

        [Fact]
        public void ItemOfACollectionReachesTheParentThroughTheCollectionID()
        {
            var worker = new CalculationWorker(null);
            var calc = new EngineCalc(worker);
            // The item gets calc.Items as parent and 10, the PropID of Items, not a PropID of its
            // own.
            var item = new EngineItem(calc.Items, null, 10);
            item.Amount.SetValue(5m);
            calc.Items.Add(item);
            calc.Items.Add(new EngineItem(calc.Items, null, 10));
            // 5 from the first item plus 0 from the second.
            worker.ComputeSynchronously();
            Assert.Equal(5m, calc.Total.GetValue());

            // The second item changes, giving 5 + 7 = 12.
            calc.Items[1].Amount.SetValue(7m);
            worker.ComputeSynchronously();
            Assert.Equal(12m, calc.Total.GetValue());
        }

        [Fact]
        public void DependencyOnAPropertyOfTheRootRunsOnTheItem()
        {
            var worker = new CalculationWorker(null);
            var calc = new EngineCalc(worker);
            var item = new EngineItem(calc.Items, null, 10);
            calc.Items.Add(item);

            // Margin is still at its default of 0, because only Name changed.
            calc.Name.SetValue("a");
            worker.ComputeSynchronously();
            Assert.Equal("a0", item.Label.GetValue());

            // Setting Margin directly fires the item's [DependsOn(14)].
            calc.Margin.SetValue(5m);
            worker.ComputeSynchronously();
            Assert.Equal("a5", item.Label.GetValue());
        }

        [Fact]
        public void ACollectionsOwnRulesRunWhenItemsAreAddedAndWhenAnItemChangesUnderItsOwnPropID()
        {
            var worker = new CalculationWorker(null);
            var calc = new EngineCalc(worker);
            calc.Items.Add(new EngineItem(calc.Items, null, 10));
            EngineRuledItems dated = calc.Items[0].Dated;
            // PropID 30 is the ID that EngineRuledItems.CalculateTotal pairs with 11.
            var item = new EngineItem(dated, null, 30);
            dated.Add(item);
            worker.ComputeSynchronously();
            Assert.Equal(1, dated.Counted.GetValue());

            item.Amount.SetValue(7m);
            worker.ComputeSynchronously();
            Assert.Equal(7m, dated.Total.GetValue());
        }

        [Fact]
        public void ChangeMarksTheCalculatorAndItsParentsChangedUnlessDoNotTriggerChange()
        {
            // Change tracking works without a worker.
            var calc = new EngineCalc(null);
            var item = new EngineItem(calc.Items, null, 10);
            calc.Items.Add(item);
            // Clears the flags set while building, so only the following changes are measured.
            calc.HasChanges = false;
            calc.Items.HasChanges = false;

            calc.LastSaved.SetValue(DateTime.Now);
            Assert.False(calc.HasChanges);

            // A change in an item marks both the collection and the root.
            item.Amount.SetValue(4m);
            Assert.True(calc.Items.HasChanges);
            Assert.True(calc.HasChanges);
        }

        [Fact]
        public void UndoAndRedoOfAnAnswer()
        {
            var undo = new EngineUndoRedo();
            var worker = new CalculationWorker(null);
            var calc = new EngineCalc(worker);
            calc.Net.SetValue(10m);
            // Each change is set first and then recorded as (old, new).
            undo.Record(calc.Net, 0m, 10m);
            calc.Net.SetValue(25m);
            undo.Record(calc.Net, 10m, 25m);
            Assert.Equal(2, undo.UndoCount.GetValue());

            // Undo writes back the old value, 10. That write queues CalculateGross like any set,
            // giving 12 after computing.
            Assert.True(undo.Undo());
            Assert.Equal(10m, calc.Net.GetValue());
            worker.ComputeSynchronously();
            Assert.Equal(12m, calc.Gross.GetValue());
            Assert.True(undo.Undo());
            Assert.Equal(0m, calc.Net.GetValue());
            // False once both recorded actions are undone.
            Assert.False(undo.Undo());

            // Redo writes the new value 10 again, leaving one action, 10 → 25, still redoable.
            Assert.True(undo.Redo());
            Assert.Equal(10m, calc.Net.GetValue());
            Assert.Equal(1, undo.RedoCount.GetValue());
        }

        [Fact]
        public void RepeatPerformsTheLastActionAgain()
        {
            var undo = new EngineUndoRedo();
            var calc = new EngineCalc(null);
            calc.Net.SetValue(10m);
            undo.Record(calc.Net, 0m, 10m);
            calc.Net.SetValue(4m);

            // Repeat applies the last recorded new value, 10, although Net was set to 4
            // afterwards.
            undo.Repeat();
            Assert.Equal(10m, calc.Net.GetValue());
        }

        [Fact]
        public void AForcedReadOnlyAnswerStaysNotCompulsoryWhenItsCompulsoryFormulaIsRecalculated()
        {
            var calc = new EngineCalc(null);
            // Forcing read-only first keeps the recalculated compulsory flag false.
            calc.Net.ForceReadOnly = true;
            calc.Net.OnCalcIsCompulsory();
            Assert.False(calc.Net.IsCompulsory.Value);
        }

        [Fact]
        public void DependsOnWithThreeIdsFiresOnEachOfThem()
        {
            var worker = new CalculationWorker(null);
            var calc = new IdFormsCalc(worker);
            calc.Rate.SetValue(10m);
            calc.Units.SetValue(3m);
            worker.ComputeSynchronously();
            Assert.Equal(30m, calc.Cost.GetValue());

            calc.Discount.SetValue(5m);
            worker.ComputeSynchronously();
            Assert.Equal(25m, calc.Cost.GetValue());
        }

        [Fact]
        public void AffectsByCollectionAndPropertyNameMakesTheReaderWait()
        {
            var worker = new CalculationWorker(null);
            var calc = new IdFormsCalc(worker);
            calc.Items.Add(new EngineItem(calc.Items, null, 10));
            calc.Items.Add(new EngineItem(calc.Items, null, 10));
            worker.ComputeSynchronously();
            // Resets the count so that only runs caused by Rate are counted.
            calc.TotalRuns = 0;

            calc.Rate.SetValue(4m);
            worker.ComputeSynchronously();

            // Two items at Rate 4 each sum to 8, reached in one run of CalculateTotal.
            Assert.Equal(8m, calc.Total.GetValue());
            Assert.Equal(1, calc.TotalRuns);
        }

        [Fact]
        public void TheSummaryFactoryMakesASummary()
        {
            var calc = new EngineCalc(null);
            // The factory receives a parent, a null property and PropID 1.
            Assert.IsType<AnswerSummary<decimal>>(AnswerSummary<decimal>.Create(calc, null, 1));
        }

        [Fact]
        public void ABooleanIsReadFromOne()
        {
            var flag = new Bindable<bool>(null);
            // "1" parses as true and is also stored in Value.
            Assert.True(flag.Parse("1"));
            Assert.True(flag.Value);
        }
    }

    // JobPool.Disable is the program's one switch for every pool, and the workers the pools start are shared by the
    // calculators made after them (CalculatorBase.workerQueue): this runs alone, after the other tests.
    [CollectionDefinition("The job pools", DisableParallelization = true)]
    public class JobPoolCollection { }

    [Collection("The job pools")]
    public class JobPoolTests
    {
        [Fact]
        public void JobPoolRunsTheWorkerInTheBackgroundUntilDisabled()
        {
            // Disable is static and shared by every pool; it is cleared here so the pool's threads
            // process the worker's queue.
            JobPool.Disable = false;
            var pool = new JobPool("test calculators", 2);
            try
            {
                var worker = new CalculationWorker(pool);
                var calc = new EngineCalc(worker);
                calc.Net.SetValue(50m);

                var watch = Stopwatch.StartNew();
                // Polls for up to 10 seconds until Gross reaches 50 × 1.2 = 60.
                while (calc.Gross.GetValue() != 60m && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(20);
                Assert.Equal(60m, calc.Gross.GetValue());

                // After disabling, the change to 80 must leave Gross at 60 rather than 96.
                JobPool.Disable = true;
                Thread.Sleep(300);
                calc.Net.SetValue(80m);
                Thread.Sleep(1500);
                Assert.Equal(60m, calc.Gross.GetValue());
            }
            finally
            {
                // Leaves pools disabled for whatever runs afterwards, then releases the pool.
                JobPool.Disable = true;
                pool.Dispose();
            }
        }

        [Fact]
        public void AChangeReachesASubscriberOnceWithTheBindableAsSender()
        {
            var bindable = new Bindable<int>(null);
            var senders = new System.Collections.Generic.List<object>();
            bindable.PropertyChanged += (sender, e) => senders.Add(sender);
            // The event queue is static; it is created only when no earlier code has made one.
            if (BindableHelper.eventsQueue == null)
                BindableHelper.eventsQueue = new EventsQueue();
            // Enabled only around the set, so the change is queued as an event and not dropped.
            JobPool.Disable = false;
            try
            {
                bindable.Value = 3;
            }
            finally
            {
                JobPool.Disable = true;
            }
            // Delivers the queued events; the list must hold exactly one entry, the bindable
            // itself.
            BindableBase.ProcessEventsNow();
            Assert.Equal(new object[] { bindable }, senders);
        }
    }
}
