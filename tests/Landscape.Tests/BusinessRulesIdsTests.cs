using System.Linq;
using DRABETRO.BL.Core;
using Xunit;

namespace Landscape.Tests
{
    // The attribute forms that the business rules of 010 write with their ID constants:
    // [DependsOn(id, id, id, ...)] (cUnitType.8) and [Affects(collection, property)] (cAppraisalSharedProperies.5).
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

        [DependsOn(1, 2, 3)]
        public void CalculateCost()
        {
            Cost.SetValue(Rate.GetValue() * Units.GetValue() - Discount.GetValue());
        }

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

    public class BusinessRulesIdsTests
    {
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
            calc.TotalRuns = 0;

            calc.Rate.SetValue(4m);
            worker.ComputeSynchronously();

            Assert.Equal(8m, calc.Total.GetValue());
            Assert.Equal(1, calc.TotalRuns);
        }
    }
}
