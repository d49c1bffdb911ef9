/*
 * A scenario input or output keyed to a question, with an optional variation, a percentage flag
 * and optional bounds.
 */
using System;

namespace Interfaces
{
    public interface IInputOutput
    {
        Guid ssioID { get; }
        Guid ssioAppraisalQuestionID { get; }
        double? ssioVariation { get; }
        bool ssioIsPercentage { get; }
        double? ssioLowerBound { get; }
        double? ssioUpperBound { get; }
    }
}
