/*
 * The full per-year cashflow item. It extends ILTCFItem with setters for figures that are
 * read-only in the base: income and allowance lines, running cumulative totals, gross and net
 * yields, rolling NPV and IRR so far. It also declares calculate and reset steps, and read-only
 * links to the previous and next years.
 */
using System;

namespace Interfaces
{
    public interface ILTCFItemClassic : ILTCFItem
    {
        void CalculateTotalExpenditure();

        /// <summary>
        /// This works next to the monthly interest rate and monthly interest getters and setters
        /// declared below.
        /// </summary>
        void CalculateMonthlyInterest();

        /// <summary>
        /// Declared separately from ISpreadable.Reset; the two are unrelated members that share a
        /// name.
        /// </summary>
        void Reset();

        /// <summary>
        /// Accepts null, which matches the nullable GetCashflowYear in the base.
        /// </summary>
        void SetCashflowYear(DateTime? value);
        void SetHandoverFromDevCashflow(decimal value);
        decimal GetStaircasingPercent();
        void SetStaircasingPercent(decimal value);
        void SetGroundRentSalesReceipts(decimal value);
        decimal GetMonthlyInterestRate();
        void SetMonthlyInterestRate(decimal value);
        decimal GetSetAsideDeficit();
        void SetSetAsideDeficit(decimal value);
        decimal GetCapitalValue();
        void SetCapitalValue(decimal value);
        decimal GetInterestBeforeCrossSubsidy();
        void SetInterestBeforeCrossSubsidy(decimal value);
        void SetReceipts(decimal value);
        void SetInterestOnBalance(decimal value);

        decimal GetTotalServiceCharges();
        void SetTotalServiceCharges(decimal value);
        decimal GetGroundRents();
        void SetGroundRents(decimal value);
        decimal GetOtherIncome();
        void SetOtherIncome(decimal value);
        /// <summary>
        /// This redeclares the base GetVoids with the same signature, hiding it; one public method
        /// in an implementation satisfies both. The same applies to GetAnotherAllowance below.
        /// </summary>
        decimal GetVoids();
        void SetVoids(decimal value);
        void SetGrossIncome(decimal value);
        decimal GetManagingAgent();
        void SetManagingAgent(decimal value);
        decimal GetRSLManagement();
        void SetRSLManagement(decimal value);
        decimal GetMaintenence();
        void SetMaintenence(decimal value);
        decimal GetServicesCost();
        void SetServicesCost(decimal value);
        decimal GetReinstatementCost();
        void SetReinstatementCost(decimal value);
        decimal GetAnotherAllowance();
        void SetAnotherAllowance(decimal value);
        decimal GetMajorRepairs();
        void SetMajorRepairs(decimal value);
        void SetNetRent(decimal value);
        decimal GetMonthlyInterest();
        void SetMonthlyInterest(decimal value);
        decimal GetTotalAllowances();
        void SetTotalAllowances(decimal value);
        void SetNetRentReceiptsAndInterest(decimal value);
        void SetTotalIncome(decimal value);
        decimal GetTotalExpenditure();
        void SetTotalExpenditure(decimal value);
        decimal GetStartingBalance();
        void SetStartingBalance(decimal value);
        /// <summary>
        /// With this setter and CalculateHasBrokeEven, the break-even flag that is read-only in
        /// ILTCFItem can be written.
        /// </summary>
        void SetHasBrokeEven(bool value);
        decimal GetCumulativeDeficit();
        void SetCumulativeDeficit(decimal value);
        decimal GetCumulativeSurplus();
        void SetCumulativeSurplus(decimal value);
        decimal GetCumulativeInterest();
        void SetCumulativeInterest(decimal value);
        /// <summary>
        /// Six yield figures follow: gross and net, each measured over market value, TSC and
        /// acquisition.
        /// </summary>
        decimal GetGrossYieldOverMarketValue();
        void SetGrossYieldOverMarketValue(decimal value);
        decimal GetGrossYieldOverTSC();
        void SetGrossYieldOverTSC(decimal value);
        decimal GetGrossYieldOverAcquisition();
        void SetGrossYieldOverAcquisition(decimal value);
        decimal GetNetYieldOverMarketValue();
        void SetNetYieldOverMarketValue(decimal value);
        decimal GetNetYieldOverTSC();
        void SetNetYieldOverTSC(decimal value);
        decimal GetNetYieldOverAcquisition();
        void SetNetYieldOverAcquisition(decimal value);

        // ========================================

        void CalculateHasBrokeEven();

        /// <summary>
        /// The neighbouring-year links are read-only, so callers cannot rewire the chain through
        /// this interface.
        /// </summary>
        ILTCFItemClassic Previous { get; }

        ILTCFItemClassic Next { get; }

        decimal GetRollingNPV();
        void SetRollingNPV(decimal value);

        /// <summary>
        /// IRR so far is nullable, unlike the rolling NPV above it.
        /// </summary>
        decimal? GetIRRSoFar();
        void SetIRRSoFar(decimal? value);

        decimal GetMonth1Sales();
        void SetMonth1Sales(decimal value);

        /// <summary>
        /// This is a settable per-year amount that sits beside the base loan repayment total and
        /// capital repayment.
        /// </summary>
        decimal GetMinimumLoanRepayment();
        void SetMinimumLoanRepayment(decimal value);
    }
}
