using System;
using System.Collections.Generic;

namespace Interfaces
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an implementation should dispose it, for example
    /// with a using block.
    /// </summary>
    public interface ILTCFInfo : IDisposable
    {
        // Will be null until LTCF is created, then filled by patch
        int? CumulativeSurplusYear { set; get; }

        decimal CumulativeSurplus { set; get; }

        /// <summary>
        /// Peak loan year is a byte, so years run 0 to 255.
        /// </summary>
        byte PeakLoanYear { get; }

        decimal PeakLoan { get; }

        /// <summary>
        /// Null is a valid IRR value, and callers must check for it before use.
        /// </summary>
        decimal? IRR { set; get; }

        ILTCFItem LastYear { get; }

        /// <summary>
        /// Year one and later years both take the same months offset, so callers should pass one
        /// value for a whole projection.
        /// </summary>
        ILTCFItem GetYear1(int monthsOffset);

        /// <summary>
        /// The year argument is a byte, matching PeakLoanYear and the out years below.
        /// </summary>
        ILTCFItem GetLongTermYear(byte year, int monthsOffset);

        int InternalItemsCount { get; }

        IEnumerable<ILTCFItem> GetLongTermYears(int monthsOffset);

        /// <summary>
        /// Null when no first-met year is reported.
        /// </summary>
        int? TargetInterestCoverFirstMetYear { get; }

        DateTime? RevenueFirstExceedsCosts { set; get; }

        decimal TotalInterest { set; get; }

        decimal? CapitalGrowthRate { set; get; }

        /// <summary>
        /// Settable and nullable, so no repayment month is a valid state.
        /// </summary>
        int? LoanRepaymentMonth { get; set; }

        DateTime ltYearStart { get; set; }

        LoanRepaymentMethods LoanRepaymentMethod { get; set; }

        decimal OpeningLoan { get; set; }

        void CalculateIRR();

        void CalculatePRA();

        /// <summary>
        /// Find the highest peak loan and earliest peak loan over the cashflow projection
        /// </summary>
        /// <returns>Peak loan</returns>
        decimal CalculatePeakLoan(out int peakLoanYear, int monthsOffset);

        /// <summary>
        /// Caculates the year the loan was paid, if any.
        /// </summary>
        /// <param name="repaidDate">The actual date the loan was repaid</param>
        /// <param name="monthsOffset">The months offset from the LTCF start date</param>
        /// <returns>The year the loan was repaid, null if the loan isn't repaid.</returns>
        byte? CalculateLoanRepaymentYear(out DateTime? repaidDate, int monthsOffset);

        /// <summary>
        /// Either out year may be null when no such breakeven year is reported.
        /// </summary>
        void CalculateCumulativeBreakevenYears(out byte? first, out byte? last, int monthsOffset);
    }
}
