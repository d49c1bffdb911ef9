using System;
using System.ComponentModel;
using System.Reflection;
using Interfaces;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
    // The appraisal editor (012) is WPF: its sections, converters and pages do not load under Mono. What does: the
    // choice of the question sequences a section shows for the kind of appraisal open, and the lists the loans
    // section offers.
    public class ProValEditorTests
    {
        [Fact]
        public void ASequenceOfUnitTemplatesOnlyCountsForAllKindsButNotForAppraisals()
        {
            var sequence = new AppraisalQuestionSequence(false) { IncludeInUnitTemplate = true };

            Assert.False(sequence.IsValidFor(AQSType.Appraisal));
            Assert.True(sequence.IsValidFor(AQSType.UnitTemplate));
            Assert.True(sequence.IsValidFor(AQSType.All));
        }

        // The loans section lists the names of ProValPlugin.LoanRepaymentMethod; the name chosen is written back into
        // the loan (an Interfaces.LoanRepaymentMethods answer) by finding the method of that name there.
        [Fact]
        public void EveryRepaymentMethodTheLoansSectionOffersIsTheLoansMethodOfThatName()
        {
            foreach (ProValPlugin.LoanRepaymentMethod offered in Enum.GetValues(typeof(ProValPlugin.LoanRepaymentMethod)))
            {
                if (offered == ProValPlugin.LoanRepaymentMethod.NotSupported)
                    continue;
                var written = (LoanRepaymentMethods)(byte)offered;
                Assert.True(Enum.IsDefined(typeof(LoanRepaymentMethods), written), offered.ToString());
                Assert.Equal(Description(offered), Description(written));
            }
        }

        private static string Description(Enum value)
        {
            return value.GetType().GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
        }
    }
}
