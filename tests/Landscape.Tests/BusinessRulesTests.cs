using System.Linq;
using DRABETRO.BL.Core;
using ProValLS.BusinessRules;
using Xunit;

namespace Landscape.Tests
{
    // The jobs of the business rules (010) that load under Mono: cBusinessAppraisal, cUnitType, cLoan and
    // cDevCashflow carry WPF types and do not.
    public class BusinessRulesTests
    {
        [Fact]
        public void SensitivityResultsComeBackWhenTheAppraisalIsReadAgain()
        {
            // Clone and Load read the appraisal's XML back: the scenarios, their outputs and result rows are
            // made from their parent alone (new cSensitivityScenario(this), ...).
            var scenario = new cSensitivityScenario(null);
            scenario.Name.SetValue("Rent +1% <A> & \"B\"");
            var output = new cSensitivityScenarioInputOutput(scenario);
            scenario.Outputs.Add(output);
            output.Variation.SetValue(0.01);
            var row = new cSensitivityScenarioInputOutputItem(output);
            output.Add(row);
            row.Header.SetValue("NPV");
            row.ValuePlusOne.SetValue(1250.5);

            var copy = new cSensitivityScenario(null);
            copy.Deserialise(scenario.Serialize());

            Assert.Equal("Rent +1% <A> & \"B\"", copy.Name.GetValue());
            var copiedOutput = Assert.Single(copy.Outputs);
            Assert.Equal(0.01, copiedOutput.Variation.GetValue());
            var copiedRow = Assert.Single(copiedOutput);
            Assert.Same(copiedOutput, copiedRow._Parent_);
            Assert.Equal("NPV", copiedRow.Header.GetValue());
            Assert.Equal(1250.5, copiedRow.ValuePlusOne.GetValue());
        }

        [Fact]
        public void DtdOfTheRulesNamesEachAnswerOnce()
        {
            // /exportdtd=Appraisal writes DTD.GenerateDTD(typeof(cBusinessAppraisal), "Appraisal"); the same walk over
            // the costs of an appraisal
            string dtd = DTD.GenerateDTD(typeof(cAcquisitionCosts), "AcquisitionCosts");

            Assert.Contains("name=\"AcquisitionCosts\"", dtd);
            Assert.Contains("name=\"InputValue\"", dtd);
            Assert.Contains("name=\"" + typeof(cAcquisitionCost).FullName + "\"", dtd);
            Assert.DoesNotContain("name=\"Appraisal\"", dtd); // [XmlIgnore]d
        }

        [Fact]
        public void RatesByYearHoldEachValueUpToItsYearAndAreReadBack()
        {
            // the inflation margins, loan rates and rents of an appraisal: a value applies up to its year
            var rates = new ToYears(null, 6364);
            rates.SetValueForYear(5, 0.03m);
            rates.SetValueForYear(20, 0.025m);
            Assert.Equal(0.03m, rates.GetValueForYear(1));
            rates.SetValueForYear(5, 0.04m);
            Assert.Equal(0.04m, rates.GetValueForYear(5));
            Assert.Equal(0.025m, rates.GetValueForYear(6));

            var copy = new ToYears(null, 6364);
            copy.Deserialise(rates.Serialize());

            Assert.Equal(3, copy.Count);
            Assert.Equal(0.04m, copy.GetValueForYear(1));
            Assert.Equal(0.025m, copy.GetValueForYear(20));
            Assert.Equal(0m, copy.GetValueForYear(21));
        }

        [Fact]
        public void AYearAddedAfterALookUpIsUsedByTheNextOne()
        {
            var rates = new ToYears(null, 6364);
            rates.SetValueForYear(20, 0.02m);
            var year5 = new ToYear(rates, 6364);
            year5.Year.SetValue(5);
            year5.Value.SetValue(0.03m);
            Assert.Equal(0.02m, rates.GetValueForYear(3));

            rates.Add(year5);
            Assert.Equal(0.03m, rates.GetValueForYear(3));

            rates.AddNew(); // a year not yet taken, placed by its year
            Assert.Equal(4, rates.Count);
        }

        [Fact]
        public void RatesAdjustedByAPercentageGrowByThatShare()
        {
            var rates = new ToYears(null, 6364);
            rates.SetValueForYear(5, 200m);
            rates.AdjustBy(10m, true);
            Assert.Equal(220m, rates.GetValueForYear(5));
        }

        [Fact]
        public void FundingYearEndOfADateOrASpreadsheetSerial()
        {
            Assert.Equal(2023, ProValLS.BusinessRules.Helper.GetFundingYearEnd("2022-12-31 00:00:00.00000"));
            Assert.Equal(2017, ProValLS.BusinessRules.Helper.GetFundingYearEnd("42736")); // 1 January 2017
        }

        [Fact]
        public void ManualSpreadingComesBackMonthByMonth()
        {
            // a cost spread by hand: only the months with an amount are written, with the count of months
            var spreading = new ManualSpreadingData(null, null, 5391);
            for (int month = 0; month < 6; month++)
            {
                var item = new ManualSpreadingItem(spreading, 5391);
                item.Month.SetValue(month);
                item.Value.SetValue(month == 1 ? 100m : month == 4 ? 250m : (decimal?)null);
                spreading.Add(item);
            }

            var copy = new ManualSpreadingData(null, null, 5391);
            copy.Deserialise(spreading.Serialize());

            Assert.Equal(new decimal?[] { null, 100m, null, null, 250m, null }, copy.ToArray());
        }

        [Fact]
        public void InflationMarginsFollowTheBaseRate()
        {
            // an appraisal's inflation margins (ResRentInflationMargin, ...): the effective rate of each range is
            // the base rate plus its margin, and follows a change of either
            var margins = new ToYearMargins(null, 6380);
            margins.BaseRate.SetValue(0.02m);
            margins.SetValueForYear(5, 0.01m);
            margins.CalculationWorker?.ComputeSynchronously(); // a root calculator may share the workers of the pools
            ToYearMargin toYear5 = margins.GetToYearForYear(5);
            Assert.Equal(0.03m, toYear5.EffectiveRate.GetValue());

            margins.BaseRate.SetValue(0.025m);
            margins.CalculationWorker?.ComputeSynchronously();
            Assert.Equal(0.035m, toYear5.EffectiveRate.GetValue());

            toYear5.Value.SetValue(0.015m);
            margins.CalculationWorker?.ComputeSynchronously();
            Assert.Equal(0.04m, toYear5.EffectiveRate.GetValue());
            Assert.Equal(0.015m, margins.GetValueForYear(3));
        }
    }
}
