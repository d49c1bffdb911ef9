using System.ComponentModel;

namespace Interfaces
{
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
        [Description("Annuity 20 years (20% balloon)")]
        Annuity20Years20 = 7,
        [Description("Compounded interest with annual repayments")]
        CompoundedInterestWithAnnualRepayments = 8,
        [Description("Annuity method")]
        AnnuityMethod = 9,
        [Description("Compounded interest")]
        CompoundedInterest = 10,
        [Description("Compounded interest (annual, LTV 80%)")]
        CompoundedInterestAnnualLTV80 = 11
    }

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
        IncrementalGainInOpenMarketValue = 6
    }

    public interface ILoan
    {
        LoanRepaymentMethods GetRepaymentMethod();
        decimal? GetMaximumfacility();
        decimal? GetMaximumLTV();
        MinRepaymentMethods GetMinimumRepaymentModel();
    }
}
