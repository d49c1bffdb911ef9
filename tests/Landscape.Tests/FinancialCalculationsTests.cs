/*
 * Checks the Cashflow and ExtraMath calculations against numbers worked by hand. The tests cover
 * net present value and IRR of dated flows, the NPV breakeven date, merging per-unit rents into a
 * scheme, annuity values, monthly rate conversion and discounting cut at an end date. Every date
 * counts from the shared Start.
 */
using System;
using System.Collections.Generic;
using FinancialCalculations;
using Xunit;

namespace Landscape.Tests
{
    public class FinancialCalculationsTests
    {
        static readonly DateTime Start = new DateTime(2020, 1, 1);

        [Fact]
        public void NpvAndIrrOfAnInvestment()
        {
            var flows = new Cashflow();
            flows.AddFlow(Start, -1000m);
            flows.AddFlow(Start.AddYears(1), 1100m);

            // one year (366 days of 2020) at 10%: 1100 / 1.1^(366/365.2425) less the 1000 paid
            decimal npv = Cashflow.FastNPV(0.10m, Start, null, flows.Flows);
            Assert.InRange(npv, -0.3m, -0.1m);
            // At a rate of 0 nothing is discounted, so the NPV is the plain sum -1000 + 1100 =
            // 100, exactly.
            Assert.Equal(100m, Cashflow.FastNPV(0m, Start, null, flows.Flows));

            // The range sits just under 10%. At 10% the NPV is slightly negative, because the year
            // runs 366 days, so the rate that brings it to zero must be a little lower.
            decimal? irr = flows.IRR(Start, null);
            Assert.NotNull(irr);
            Assert.InRange(irr.Value, 0.0995m, 0.1000m);
        }

        [Fact]
        public void IrrNeedsMoneyInAndOut()
        {
            var flows = new Cashflow();
            flows.AddFlow(Start, 500m);
            flows.AddFlow(Start.AddYears(1), 600m);
            // Both flows are positive, so no rate can bring the NPV to zero, and IRR gives null
            // rather than a number.
            Assert.Null(flows.IRR(Start, null));
        }

        [Fact]
        public void NpvBreakevenFoundBeyondTheEndDate()
        {
            // a unit's net rents against its opening loan, as cUnitType.CalculateNPV asks for them
            var rents = new SortedDictionary<DateTime, decimal>();
            for (int year = 1; year <= 4; year++)
                rents.Add(Start.AddYears(year), 400m);

            // Only the rents of years 1 and 2 fall before the end date, giving 800. The breakeven
            // keeps counting past the end date: 400, 800, then 1200 at year 3 first covers the
            // 1000.
            decimal npv = Cashflow.FastNpvWithBreakeven(0m, Start, Start.AddYears(2).AddDays(1), rents, 1000m, out DateTime? breakeven);

            Assert.Equal(800m, npv);
            Assert.Equal(Start.AddYears(3), breakeven);
        }

        [Fact]
        public void ASchemeTakesItsUnitsRentsTimesTheUnitsUpToTheEndDate()
        {
            // cSchemeLTCF: a block's net rents, times its units, paid at the end of the month where the tenant pays so
            var scheme = new Cashflow();
            scheme.AddFlow(Start.AddDays(30), 50m);
            var rents = new SortedDictionary<DateTime, decimal> { [Start] = 100m, [Start.AddMonths(1)] = 100m, [Start.AddMonths(2)] = 100m };

            // The rents shift by 30 days: 1 Jan to 31 Jan, adding 300 to the 50 there, and 1 Feb
            // to 2 Mar. The shifted 1 Mar rent lands on 31 Mar, after the end date, and is
            // dropped. A flow landing on the end date is kept.
            scheme.Merge(rents, new DateTime(2020, 3, 2), 3, new TimeSpan(30, 0, 0, 0));

            Assert.Equal(new Dictionary<DateTime, decimal> { [new DateTime(2020, 1, 31)] = 350m, [new DateTime(2020, 3, 2)] = 300m }, scheme.Flows);
        }

        [Fact]
        public void EachOfThreeYearlyPaymentsCountsInTheFutureAndPresentValue()
        {
            // ExtraMath (014): 100 a year for three years at 10%, paid at the end of each year, then at the start
            Assert.Equal(331m, Math.Round(ExtraMath.Fv(0.10m, 3m, 100m), 6));                 // 121 + 110 + 100
            Assert.Equal(273.553719m, Math.Round(ExtraMath.Pv(0.10m, 3m, 100m, true), 6));   // 100 + 90.91 + 82.64
        }

        [Fact]
        public void AMonthlyRateCompoundsToTheYearlyRate()
        {
            decimal monthly = Cashflow.GetMonthlyRate(0.12m);
            // (1 + 0.12)^(1/12) - 1 is about 0.009489. Compounding it twelve times must give 0.12
            // back to 9 places. The check uses double because decimal has no power function.
            Assert.Equal(0.12, Math.Pow(1 + (double)monthly, 12) - 1, 9);
        }

        [Fact]
        public void ADiscountedCashflowStopsAtTheEndDate()
        {
            var flows = new SortedDictionary<DateTime, decimal> { [Start.AddYears(1)] = 100m, [Start.AddYears(2)] = 200m, [Start.AddYears(3)] = 300m };

            var discounted = Cashflow.DiscountCashflow(0m, Start, Start.AddYears(2), flows);

            // Here the end date is exclusive: the flow that falls exactly on year 2 is dropped
            // along with year 3's.
            Assert.Equal(new Dictionary<DateTime, decimal> { [Start.AddYears(1)] = 100m }, discounted.Flows);
        }
    }
}
