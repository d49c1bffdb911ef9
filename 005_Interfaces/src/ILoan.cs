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
        Maturity = 6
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
        Inflated_LTV = 3
    }

    public interface ILoan
    {
        LoanRepaymentMethods GetRepaymentMethod();
        decimal? GetMaximumfacility();
        decimal? GetMaximumLTV();
        MinRepaymentMethods GetMinimumRepaymentModel();
    }
}
