/*
 * Runs the combined cashflow through its month arithmetic, with the expected figures traced by
 * hand. UnitCashflow builds a 24-month cashflow started in June 2024 with the land paid in its
 * first month, the initial sale in the handover month, rent every month from then on, an overdraft
 * loan taking the caller's loanMonths, and monthly rates of 1% for development and 0.5% for the
 * long term. Each test sets what it needs, such as the handover amount, and then calls Recalculate
 * or Combine before reading month, quarter, year, loan and rate-of-return figures, or the written
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using ProValCashflow;
using Xunit;

namespace Landscape.Tests
{
    // The combined cashflow of 011 (ProValCashflow). cLightCashflowInfo (Brush, Thickness answers) and the views of
    // 018 (CashflowControl, cLightCashflow) carry WPF types and do not load under Mono: they are not run here.
    public class CashflowTests
    {
        /// <summary>
        /// One ID is shared by every cashflow here, so the units' land and the loan's land line up
        /// as a single acquisition line when combined.
        /// </summary>
        static readonly Guid Land = Guid.NewGuid();
        const int Months = 24;

        // A unit type's cashflow filled the way 010's cUnitType fills it: two financial years from April, started in June
        // 2024, land bought in June, the first handover in September with an initial sale and rent from then on.
        static CombinedCashflow UnitCashflow(decimal landCost, decimal initialSale, decimal monthlyRent, int loanMonths = 0)
        {
            var cashflow = new CombinedCashflow(4, false) { FirstHandover = new DateTime(2024, 9, 1), DevelopmentCostsOccurAtStartOfMonth = true };
            cashflow.Add(CashflowYear.New(cashflow, new DateTime(2024, 6, 15)));
            cashflow.Add(CashflowYear.New(cashflow, new DateTime(2025, 6, 15)));
            cashflow.UpdateStartDate(new DateTime(2024, 6, 15));
            cashflow.AcqItems.UpdateOrAdd(cashflow, null, Land, "Land", false);

            // Stream index 0 is the start month, June, so the land cost lands in June, the third
            // month after the April start; the XML test's months[2] confirms this.
            var land = Enumerable.Range(0, Months).Select(i => new CombinedCashflowItemSettings<decimal>(cashflow, null) { ID = Land }).ToArray();
            land[0].Value = -landCost;
            var costs = new CostSubsidyStreams
            {
                acquisitionStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> { [Land] = land },
                worksStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>(),
                feeStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>(),
                otherCostStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>(),
                subsidyStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>(),
            };
            cashflow.SetCostsAndSubsidy(costs);

            var sales = new SalesStreams
            {
                initialSalesStream = new decimal[Months], staircasingStream = new decimal[Months], setAsideStream = new decimal[Months],
                groundRentSalesStream = new decimal[Months], capitalReceiptsStream = new decimal[Months], salesProportionStream = new decimal[Months],
                valueStream = new decimal[Months], inflatedValueStream = new decimal[Months],
            };
            sales.initialSalesStream[0] = initialSale;
            // With the offset of 3, index 0 of the sales streams falls three months after June, in
            // September, where the initial sale is asserted.
            cashflow.SetReceipts(sales, 3);       // the handover month is the fourth of the cashflow

            var rent = new decimal[Months];
            // Rent starts at index 3 from June, which is September; September to March gives 7
            // months, the 700 asserted for year 1.
            for (int i = 3; i < Months; i++)
                rent[i] = monthlyRent;
            cashflow.SetRent(rent, false);

            cashflow.SetLoanInfo(new LoanInfo { RepaymentMethod = LoanRepaymentMethods.Overdraft }, 5, loanMonths);
            foreach (var month in cashflow.Months)
            {
                // These rates drive every interest figure asserted below: 1% a month on the
                // development balance and 0.5% on the long-term balance.
                month.MonthlyDevelopmentInterestRate = 0.01m;
                month.MonthlyLongTermInterestRate = 0.005m;
            }
            return cashflow;
        }

        static CashflowMonth Month(CombinedCashflow cashflow, int year, int month) =>
            cashflow.Months.Single(m => m.Date == new DateTime(year, month, 1));

        [Fact]
        public void UnitCashflowTotalsBalancesAndInterest()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m);
            // the unit's handover in September moves the development balance (built up by then) to the long term
            Month(cashflow, 2024, 9).Handovers = 1030.301m;
            cashflow.Recalculate();

            // April to June gives two months of offset, and the second year reports GetYear() as
            // 2.
            Assert.Equal(2, cashflow.OffsetMonths);
            Assert.Equal(new DateTime(2024, 4, 1), cashflow[0].Date);
            Assert.Equal(2, cashflow[1].GetYear());
            Assert.Equal(-1000m, Month(cashflow, 2024, 6).Acquisition);

            // development interest compounds on the development balance, costs paid at the start of the month
            Assert.Equal(-10m, Month(cashflow, 2024, 6).DevelopmentInterest);
            // July's interest is 1% of -1010, June's cost plus June's interest; August's is
            // -10.201, closing the balance at -1030.301.
            Assert.Equal(-10.10m, Month(cashflow, 2024, 7).DevelopmentInterest);
            Assert.Equal(-1030.301m, Month(cashflow, 2024, 8).ClosingDevelopmentBalance);

            var september = Month(cashflow, 2024, 9);
            Assert.Equal(0m, september.ClosingDevelopmentBalance);
            // The long-term balance after the handover is -1030.301 + 400 = -630.301, and 0.5% of
            // it is -3.151505; the closing balance adds that interest.
            Assert.Equal(-3.151505m, september.LongTermInterest);          // charged on the loan net of the initial sale
            Assert.Equal(400m, september.LoanRepayment);                   // the closed loan takes the initial sale
            Assert.Equal(-633.452505m, september.ClosingLongTermBalance);
            Assert.Equal(100m, september.CashflowBeforeInterest);          // the rent is left over

            var october = Month(cashflow, 2024, 10);
            Assert.Equal(september.ClosingLongTermBalance, october.OpeningLongTermBalance);
            // This is 0.5% of September's closing -633.452505; the cumulative cashflow is the rent
            // of September and October, 100 + 100.
            Assert.Equal(-3.167262525m, october.LongTermInterest);
            Assert.Equal(200m, october.CumulativeCashflow);

            // quarters and years total their months, and open and close with their first and last
            var year1 = cashflow[0];
            var q2 = (CashflowQuarter)year1.Children[1];
            Assert.Equal("Q2", q2.Title);
            Assert.Equal(100m, q2.Rent);                                   // July to September
            // Q2 runs July to September, so it opens on July's balance: -1000 plus June's -10
            // interest.
            Assert.Equal(-1010m, q2.OpeningDevelopmentBalance);
            Assert.Equal(september.OpeningLongTermBalance, q2.OpeningLongTermBalance);
            Assert.Equal(Month(cashflow, 2024, 9).ClosingLongTermBalance, q2.ClosingLongTermBalance);
            Assert.Equal(-1000m, year1.Acquisition);
            Assert.Equal(-1000m, year1.AcquisitionValues.Single().Value);
            Assert.Equal(700m, year1.Rent);
            Assert.Equal(400m, year1.InitialSale);
            // The sum of the June to August interest: -10 - 10.10 - 10.201.
            Assert.Equal(-30.301m, year1.DevelopmentInterest);
            Assert.Equal(cashflow.Months.Take(12).Sum(m => m.LongTermInterest), year1.LongTermInterest);
            Assert.Equal(Month(cashflow, 2025, 3).ClosingLongTermBalance, year1.ClosingLongTermBalance);
            Assert.Equal(year1.ClosingLongTermBalance, cashflow[1].OpeningLongTermBalance);
            Assert.Equal(700m, cashflow.Months.Take(12).Last().CumulativeCashflow);
        }

        [Fact]
        public void OpenLoanTakesTheIncomeUntilRepaid()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m, loanMonths: 240);
            Month(cashflow, 2024, 9).Handovers = 1030.301m;
            cashflow.Recalculate();

            var september = Month(cashflow, 2024, 9);
            Assert.Equal(500m, september.LoanRepayment);                   // the sale and the rent
            // The interest is still -3.151505, charged on the balance net of the sale only, so the
            // rent repays 100 more: -530.301 - 3.151505.
            Assert.Equal(-533.452505m, september.ClosingLongTermBalance);
            Assert.Equal(0m, september.CashflowBeforeInterest);
            var october = Month(cashflow, 2024, 10);
            Assert.Equal(100m, october.LoanRepayment);
            Assert.Equal(0m, october.CumulativeCashflow);
        }

        [Fact]
        public void LoanCashflowCombinesItsUnitsLineByLine()
        {
            var unitA = UnitCashflow(1000m, 0m, 0m);
            var unitB = UnitCashflow(250m, 0m, 0m);
            // Each of unitB's 250 counts twice, so the combined June land is -1000 - 500 = -1500.
            unitB.TotalUnits = 2;                                            // two units of 250 each
            unitA.Recalculate();
            unitB.Recalculate();

            var loan = new CombinedCashflow(4, false) { FirstHandover = unitA.FirstHandover, DevelopmentCostsOccurAtStartOfMonth = true };
            loan.Add(CashflowYear.New(loan, new DateTime(2024, 6, 15)));
            loan.Add(CashflowYear.New(loan, new DateTime(2025, 6, 15)));
            loan.UpdateStartDate(new DateTime(2024, 6, 15));
            loan.AcqItems.UpdateOrAdd(loan, null, Land, "Land", false);
            foreach (var month in loan.Months)
                month.MonthlyDevelopmentInterestRate = 0.01m;

            // Both units are recalculated before Combine; the loan's own 1% rate then gives June
            // interest of -15 and a July opening balance of -1515.
            loan.Combine(new[] { unitA, unitB });

            var june = Month(loan, 2024, 6);
            Assert.Equal(-1500m, june.AcquisitionValues.Single().Value);
            Assert.Equal(-1500m, june.Acquisition);
            Assert.Equal(-15m, june.DevelopmentInterest);                   // recalculated on the combined balance
            Assert.Equal(-1515m, Month(loan, 2024, 7).OpeningDevelopmentBalance);
            Assert.Equal(-1500m, loan[0].Acquisition);
        }

        [Fact]
        public void LongTermYearsRunTwelveMonthsFromTheirOffset()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m);
            Month(cashflow, 2024, 9).Handovers = 1030.301m;
            cashflow.Recalculate();

            // year 1 of the long term cashflow starts at the handover month (the fifth month of the first financial year)
            var year1 = cashflow.GetYear1(5);
            // Argument 5 is the zero-based month counted from April, which is September, the same
            // month Skip(5) below starts at; 12 months of rent from there give 1200.
            Assert.Equal(new DateTime(2024, 9, 1), year1.GetCashflowYear());
            Assert.Equal(1200m, year1.GetNetRent());
            Assert.Equal(400m, year1.GetSalesReceipts());
            Assert.Equal(cashflow.Months.Skip(5).Take(12).Sum(m => m.LongTermInterest), year1.GetLongTermInterest());
            // The 19 months from September to the end of the 24 are counted as 2 long-term years.
            Assert.Equal(2, cashflow.GetLongTermYears(5).Count());
            // the closed loan is never repaid from the rent
            Assert.Null(cashflow.GetLoanRepaymentYear(5));

            // the land bought in June is paid back by the sale and the rent: a rate of return at which they are worth it
            cashflow.CalculateIRR();
            // The flows run from June on, sorted by date, so the first is the land payment; NPV at
            // the IRR must come out within 1 of zero.
            var flows = new SortedDictionary<DateTime, decimal>(cashflow.Months.Skip(2).ToDictionary(m => m.Date, m => m.Capital + m.Revenue));
            Assert.Equal(-1000m, flows.First().Value);
            Assert.InRange(FinancialCalculations.Cashflow.FastNPV(cashflow.IRR.Value, flows.First().Key, null, flows), -1m, 1m);
        }

        [Fact]
        public void LoanClearedByTheFirstSaleIsRepaidInYear1()
        {
            // the sale covers the balance handed over: no long term year closes with a loan
            var cashflow = UnitCashflow(1000m, 1100m, 100m);
            Month(cashflow, 2024, 9).Handovers = 1030.301m;
            cashflow.Recalculate();

            // The sale of 1100 exceeds the 1030.301 handed over, so the loan is cleared in the
            // handover month, September, inside year 1.
            Assert.Equal((byte?)1, cashflow.CalculateLoanRepaymentYear(out DateTime? repaid, 5));
            Assert.Equal(new DateTime(2024, 9, 1), repaid);
		}

		[Fact]
        public void InterestIsEarnedOnAPositiveLongTermBalance()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m);
            cashflow.Recalculate();
            var month = Month(cashflow, 2025, 1);
            // The balance is set by hand after Recalculate, and then only this month's interest is
            // recomputed.
            month.OpeningLongTermBalance = 1000m;
            month.Handovers = 0m;

            month.CalculateInterest();

            Assert.Equal(5m, month.LongTermInterest);                      // 0.5% of the balance in hand
            Assert.Equal(month.DevelopmentInterest + 5m, month.Interest);
        }

        [Fact]
        public void LongTermYearTakesTheLargestLoanOfItsMonths()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m);
            cashflow.Recalculate();
            var months = cashflow.Months.Skip(5).Take(12).ToList();
            for (int i = 0; i < months.Count; i++)
                months[i].MaximumLoan = 100m + i;

            Assert.Equal(111m, cashflow.GetYear1(5).GetMaximumLoan());
        }

        /// <summary>
        /// A cost with nothing to spread; it serves only as the item whose identity the appraisal
        /// must receive back.
        /// </summary>
        class SpreadCost : IManualSpreadingItem
        {
            public void GenerateManualSpreadingData() { }
        }

        class Appraisal : ICashflowCellChanged
        {
            /// <summary>
            /// Records each item reported as changed, in order, for the assertions.
            /// </summary>
            public readonly List<IManualSpreadingItem> Changed = new List<IManualSpreadingItem>();
            public void CellChanged(IManualSpreadingItem item) => Changed.Add(item);
        }

        [Fact]
        public void ValueTypedIntoAManualLineGoesBackToItsCost()
        {
            var appraisal = new Appraisal();
            var cost = new SpreadCost();
            // The appraisal is passed in so that edits to the cashflow's cells can be reported to
            // it; the cost is attached to the land line and to each of its 12 editable month
            // settings.
            var cashflow = new CombinedCashflow(4, true, appraisal, null);
            cashflow.AcqItems.UpdateOrAdd(cashflow, cost, Land, "Land", true);
            cashflow.Add(CashflowYear.New(cashflow, new DateTime(2024, 4, 1)));
            cashflow.UpdateStartDate(new DateTime(2024, 4, 1));
            var year = cashflow[0];
            var manual = Enumerable.Range(0, 12).Select(i => new CombinedCashflowItemSettings<decimal>(cashflow, cost) { ID = Land, IsEditable = true }).ToArray();
            var empty = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
            cashflow.SetCostsAndSubsidy(new CostSubsidyStreams { acquisitionStreams = new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> { [Land] = manual },
                worksStreams = empty, feeStreams = empty, otherCostStreams = empty, subsidyStreams = empty });
            Assert.Empty(appraisal.Changed);                                   // spreading is not typing

            // Month 1 counts from the April start, so this is May.
            var may = cashflow.GetMonth(1);
            may.AcquisitionValues[0].Value = -250m;
            // Totals are recomputed by hand, and the year's -250 comes from May alone.
            year.CalculateTotals();

            Assert.Same(cost, appraisal.Changed.Single());                   // the year's total is not reported back
            Assert.Equal(-250m, year.AcquisitionValues[0].Value);
        }

        [Fact]
        public void CashflowIsWrittenYearByYearDownToTheMonths()
        {
            var cashflow = UnitCashflow(1000m, 400m, 100m);
            cashflow.Title = "Flats & houses";
            cashflow.Recalculate();

            var text = new System.IO.StringWriter();
            using (var writer = new DRABETRO.BL.Core.DRABETRO_XmlWriter(text))
                cashflow.Serialize(writer);
            var xml = System.Xml.Linq.XElement.Parse(text.ToString());

            // The ampersand in the title must survive XML escaping and come back as written.
            Assert.Equal("Flats & houses", xml.Attribute("Title").Value);
            var months = xml.Descendants("CashflowMonth").ToList();
            Assert.Equal(24, months.Count);
            // Months run from April, so index 2 is June, the month of the land payment.
            Assert.Equal("-1000", months[2].Attribute("Acquisition").Value);
            // Each year is written with its four quarters nested under Quarters and
            // CollectionItems.
            Assert.Equal(4, xml.Element("Years").Element("CashflowYear").Element("Quarters").Element("CollectionItems").Elements("CashflowQuarter").Count());
        }
    }
}
