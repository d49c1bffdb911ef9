using System;
using System.Collections.Generic;
using FinancialCalculations;
using Xunit;

namespace Landscape.Tests
{
    public class BusinessRulesCallFormsTests
    {
        static readonly DateTime Start = new DateTime(2020, 1, 1);

        [Fact]
        public void NpvBreakevenFoundBeyondTheEndDate()
        {
            // a unit's net rents against its opening loan, as cUnitType.CalculateNPV asks for them
            var rents = new SortedDictionary<DateTime, decimal>();
            for (int year = 1; year <= 4; year++)
                rents.Add(Start.AddYears(year), 400m);

            decimal npv = Cashflow.FastNpvWithBreakeven(0m, Start, Start.AddYears(2).AddDays(1), rents, 1000m, out DateTime? breakeven);

            Assert.Equal(800m, npv);
            Assert.Equal(Start.AddYears(3), breakeven);
        }
    }
}
