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
            scenario.Name.SetValue("Rent +1%");
            var output = new cSensitivityScenarioInputOutput(scenario);
            scenario.Outputs.Add(output);
            output.Variation.SetValue(0.01);
            var row = new cSensitivityScenarioInputOutputItem(output);
            output.Add(row);
            row.Header.SetValue("NPV");
            row.ValuePlusOne.SetValue(1250.5);

            var copy = new cSensitivityScenario(null);
            copy.Deserialise(scenario.Serialize());

            Assert.Equal("Rent +1%", copy.Name.GetValue());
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
    }
}
