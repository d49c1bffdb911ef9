using Interfaces;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
    // The appraisal editor (012) is WPF: its sections, converters and pages do not load under Mono. What does: the
    // choice of the question sequences a section shows for the kind of appraisal open.
    public class ProValEditorTests
    {
        [Fact]
        public void ASequenceOfUnitTemplatesOnlyCountsForAllKindsButNotForAppraisals()
        {
            var sequence = new AppraisalQuestionSequence(false) { IncludeInUnitTemplate = true };

            // IncludeInUnitTemplate alone makes the sequence valid for UnitTemplate and All, but
            // not for Appraisal.
            Assert.False(sequence.IsValidFor(AQSType.Appraisal));
            Assert.True(sequence.IsValidFor(AQSType.UnitTemplate));
            Assert.True(sequence.IsValidFor(AQSType.All));
        }
    }
}
