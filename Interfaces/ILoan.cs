/*
 * Enums for loan repayment and minimum-repayment methods give each member a DescriptionAttribute
 * label for display. ILoan reports a loan's two methods and its optional maximum facility and
 * loan-to-value limits.
 */
using System.ComponentModel;

namespace Interfaces
{
    /// <summary>
    /// The enum is byte-backed and its values are explicit and not contiguous: 1–11, then 20–30.
    /// Zero and 12–19 name no member, so default(LoanRepaymentMethods) is 0, an unnamed value.
    /// Casting a stored byte such as 15 gives an undefined value without throwing.
    /// </summary>
    public enum LoanRepaymentMethods : byte
    {
        [Description("Annuity")]
        Annuity = 1,
        [Description("Overdraft")]
        Overdraft = 2,
        [Description("Hybrid")]
        Hybrid = 3,
        [Description("Capped")]
        Capped = 4,
        [Description("Interest only")]
        InterestOnly = 5,
        [Description("Maturity")]
        Maturity = 6,
        /// <summary>
        /// The label is not derived from the member name. Here Annuity20Years20 displays as
        /// "Annuity 20 years (20% balloon)", so reading labels needs the DescriptionAttribute and
        /// not ToString.
        /// </summary>
        [Description("Annuity 20 years (20% balloon)")]
        Annuity20Years20 = 7,
        [Description("Compounded interest with annual repayments")]
        CompoundedInterestWithAnnualRepayments = 8,
        [Description("Annuity method")]
        AnnuityMethod = 9,
        [Description("Compounded interest")]
        CompoundedInterest = 10,
        [Description("Compounded interest (annual, LTV 80%)")]
        CompoundedInterestAnnualLTV80 = 11,
        [Description("Capital")]
        Capital = 20,
        [Description("Repay at completion")]
        RepayAtCompletion = 21,
        [Description("Retain block")]
        RetainBlock = 22,
        [Description("DMS term")]
        DMSTerm = 23,
        [Description("Full repayment on sales")]
        FullRepaymentOnSales = 24,
        [Description("Interest only (negative)")]
        InterestOnly_Negative = 25,
        [Description("Negative interest fixed balance")]
        NegativeInterestFixedBalance = 26,
        [Description("Interest only (whole life)")]
        InterestOnly_WholeLife = 27,
        [Description("Flexible amortised")]
        FlexibleAmortised = 28,
        [Description("Interest and repayment holiday including")]
        InterestAndRepaymentHolidayIncluding = 29,
        [Description("Repayment holiday and interest including")]
        RepaymentHolidayAndInterestIncluding = 30
    }

    /// <summary>
    /// Unlike the repayment enum, this one starts at 0, so default(MinRepaymentMethods) is LTV
    /// ("Maintain LTV"). Values 7–9 are unused, and values jump from 6 to 10.
    /// </summary>
    public enum MinRepaymentMethods : byte
    {
        [Description("Maintain LTV")]
        LTV = 0,
        [Description("Sales % = Loan %")]
        Sales = 1,
        [Description("None")]
        None = 2,
        [Description("Inflated LTV")]
        Inflated_LTV = 3,
        [Description("None asked for")]
        NoneAskedFor = 4,
        [Description("Initial proportion")]
        InitialProportion = 5,
        [Description("Incremental gain in open market value")]
        IncrementalGainInOpenMarketValue = 6,
        [Description("Credit month 1 sales")]
        CreditMonth1Sales = 10,
        [Description("Default to credit month 1 sales")]
        DefaultToCreditMonth1Sales = 11,
        [Description("Credit inflated equity")]
        CreditInflatedEquity = 12,
        [Description("Fixed loan on first sale only")]
        FixedLoanOnFirstSaleOnly = 13,
        [Description("Fixed loan added on sales")]
        FixedLoanAddedOnSales = 14,
        [Description("Loan same as inflated equity")]
        LoanSameAsInflatedEquity = 15,
        [Description("Other sales recalculated")]
        OtherSalesRecalculated = 16
    }

    /// <summary>
    /// The facility and LTV getters are nullable, so a loan can report neither limit; the two
    /// method getters always return an enum value.
    /// </summary>
    public interface ILoan
    {
        LoanRepaymentMethods GetRepaymentMethod();
        decimal? GetMaximumfacility();
        decimal? GetMaximumLTV();
        MinRepaymentMethods GetMinimumRepaymentModel();
    }
}
