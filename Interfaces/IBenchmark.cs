/*
 * A benchmark ties a question to an input basis with error and warning thresholds, and declares a
 * format calculation.
 */
using System;

namespace Interfaces
{
    public interface IBenchmark
    {
        // props
        Guid koID { get; }

        int? koBenchmarkingSequence { get; }

        IQuestion Question { get; }

        // methods
        void CalculateFormat();

        InputBasis Input { get; }

        short koInputBasis { get; }

        double koErrorLevel { get; }

        double koWarnLevel { get; }
    }
}
