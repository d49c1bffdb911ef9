/*
 * One year of a long-term cashflow, the item type that ILTCFInfo hands out per year. It pairs
 * getters and setters for loan balances, receipts, repayments, rents, surpluses and deficits, and
 * has read-only figures such as net rent, gross income, voids and receipts. ILTCFItemClassic adds
 * setters for several of those read-only figures. Maximum loan and interest cover each have a void
 * calculate method alongside their own getter and setter.
 */
using System;

namespace Interfaces
{
    public interface ILTCFItem
    {
        decimal GetNetRent();
        decimal GetNetRentReceiptsAndInterest();
        decimal GetGrossIncome();
        void CalculateMaximumLoan();
        void CalculateInterestCover();
        /// <summary>
        /// Nullable, so an item may carry no calendar date for its year.
        /// </summary>
        DateTime? GetCashflowYear();
        decimal GetOpeningLoan();
        void SetOpeningLoan(decimal value);
        decimal GetHandoverFromDevCashflow();
        /// <summary>
        /// The year number is a byte, so item years can range only from 0 to 255.
        /// </summary>
        byte GetYear();
        void SetYear(byte value);
        decimal GetDeficit();
        void SetDeficit(decimal value);
        decimal GetSurplus();
        void SetSurplus(decimal value);
        decimal GetLongTermInterest();
        void SetLongTermInterest(decimal value);
        decimal GetOtherCapitalReceipts();
        void SetOtherCapitalReceipts(decimal value);
        decimal GetSalesReceipts();
        void SetSalesReceipts(decimal value);
        decimal GetStaircasingReceipts();
        void SetStaircasingReceipts(decimal value);
        decimal GetGroundRentSalesReceipts();
        decimal GetAnnuityPayment();
        void SetAnnuityPayment(decimal value);
        decimal GetSetAsideReceipts();
        void SetSetAsideReceipts(decimal value);
        decimal GetCapitalLoanRepayment();
        void SetCapitalLoanRepayment(decimal value);
        decimal GetLoanRepaymentTotal();
        void SetLoanRepaymentTotal(decimal value);
        decimal GetCrossSubsidy();
        void SetCrossSubsidy(decimal value);
        decimal GetInterestOnBalance();
        decimal GetClosingLoan();
        void SetClosingLoan(decimal value);
        decimal GetReceipts();
        decimal GetGrossResidentialRent();
        void SetGrossResidentialRent(decimal value);
        decimal GetGrossCommercialRent();
        void SetGrossCommercialRent(decimal value);
        decimal GetVoids();
        decimal GetAnotherAllowance();
        decimal GetCashflow();
        void SetCashflow(decimal value);
        decimal GetTotalIncome();
        /// <summary>
        /// Interest cover is the only nullable figure here; every other amount is a plain decimal.
        /// </summary>
        decimal? GetInterestCover();
        void SetInterestCover(decimal? value);
        decimal GetTotalInitialSale();
        void SetTotalInitialSale(decimal value);
        decimal GetCumulativeBalance();
        /// <summary>
        /// This has no setter here, unlike the cumulative balance just above it.
        /// </summary>
        decimal GetCumulativePostDevBalance();
        void SetCumulativeBalance(decimal value);
        /// <summary>
        /// Read-only here; ILTCFItemClassic adds SetHasBrokeEven and CalculateHasBrokeEven.
        /// </summary>
        bool GetHasBrokeEven();
        decimal GetMaximumLoan();
        void SetMaximumLoan(decimal value);

        /// <summary>
        /// PRA can be read and written per year; ILTCFInfo declares CalculatePRA for the whole
        /// projection.
        /// </summary>
        decimal GetPRA();

        void SetPRA(decimal value);
    }
}
