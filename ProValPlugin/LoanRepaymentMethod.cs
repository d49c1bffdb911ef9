using System.ComponentModel;
using Interfaces;

namespace ProValPlugin
{
    /// <summary>
    /// The repayment methods the loans section offers: those of Interfaces.LoanRepaymentMethods (same values and
    /// names), and NotSupported for a method the section does not offer.
    /// </summary>
    public enum LoanRepaymentMethod : byte
    {
        /// <summary>
        /// These descriptions are the texts EnumToFriendlyNameConverter shows, localised.
        /// </summary>
        [Description("Not supported")]
        NotSupported = 0,
        /// <summary>
        /// The byte casts keep each value equal to its LoanRepaymentMethods counterpart, so a plain
        /// cast converts between the two.
        /// </summary>
        [Description("Annuity")]
        Annuity = (byte)LoanRepaymentMethods.Annuity,
        [Description("Overdraft")]
        Overdraft = (byte)LoanRepaymentMethods.Overdraft,
        [Description("Hybrid")]
        Hybrid = (byte)LoanRepaymentMethods.Hybrid,
        [Description("Capped")]
        Capped = (byte)LoanRepaymentMethods.Capped,
        [Description("Interest only")]
        InterestOnly = (byte)LoanRepaymentMethods.InterestOnly,
        [Description("Maturity")]
        Maturity = (byte)LoanRepaymentMethods.Maturity
    }
}
