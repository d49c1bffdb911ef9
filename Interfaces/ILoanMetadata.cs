/*
 * Four settable sequences of decimals keyed by byte, for values, costs and their loan-to ratios; a
 * byte key allows at most 256 entries each.
 */
using System.Collections.Generic;

namespace Interfaces
{
    public interface ILoanMetadata
    {
        Dictionary<byte, decimal> ValueSequence { get; set; }
        Dictionary<byte, decimal> LoanToValueSequence { get; set; }

        Dictionary<byte, decimal> CostSequence { get; set; }
        Dictionary<byte, decimal> LoanToCostSequence { get; set; }
    }
}
