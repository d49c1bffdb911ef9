/*
 * Holds one year's row of a long-term cashflow as a set of figures, most of them exposed both as a
 * property with an internal setter and through a Get/Set method pair. Items find their neighbours
 * by asking the owning cLTCFBase, stored in LTCF, for the entry keyed by Year minus or plus one,
 * so Year and LTCF must be set before Previous or Next is read. A handful of Calculate methods
 * derive one figure from others already stored on the same item, so their inputs must be filled in
 * first; CalculateTotalExpenditure, for instance, needs TotalAllowances and Interest.
 * cLTCFItemUnit builds on the lightweight base and only wires up LTCF, while cLTCFItemScheme
 * passes its arguments on to cLTCFItemBase.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Interfaces;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// used by cLTCFBase.cLTCFScheme
    /// as the original cLTCFScheme
    /// ported from original ProVal code 1-9-2020
    /// </summary>
    public class cLTCFItemScheme : cLTCFItemBase
    {
        /// <summary>
        /// Chains to the three-argument constructor with a null parentProperty, so both overloads
        /// end in the same cLTCFItemBase constructor call.
        /// </summary>
        public cLTCFItemScheme(DRABETRO.BL.Core.ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }

        /// <summary>
        /// Has no body of its own; parent, parentProperty and propID go straight to the
        /// cLTCFItemBase constructor.
        /// </summary>
        public cLTCFItemScheme(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {

        }
    }

    /// <summary>
    /// Unit-level row built on the lightweight base; its constructors do nothing beyond attaching
    /// the item to its parent cashflow.
    /// </summary>
    public class cLTCFItemUnit : cLTCFItemBaseLite
    {
        /// <summary>
        /// Passes a null parentProperty to the fuller constructor, which keeps only the parent.
        /// </summary>
        public cLTCFItemUnit(DRABETRO.BL.Core.ICalculator parent, int propID):this(parent,null,propID)
        {
        }

        public cLTCFItemUnit(DRABETRO.BL.Core.ICalculator parent, PropertyInfo parentProperty, int propID)
        {
            // The as-cast leaves LTCF null when parent is not a cLTCFBase, so Previous and Next
            // can only resolve neighbours for items created with a cLTCFBase parent.
            LTCF = parent as cLTCFBase;
        }


    }

    /// <summary>
    /// extorted from code cleanup to use as patch on reporting portal cashflow fix ( remove extraneous dependancies that relied on deprecated db code)
    /// it is similar to cLTCFItemBase and probably cleaner and easier to manage so maybe use this in place of cLTCFItemBase
    /// </summary>
    public abstract class cLTCFItemBaseLite : ILTCFItemClassic,ILTCFItem
    {
        /// <summary>
        /// Owning cashflow whose indexer, keyed by the year byte, supplies neighbouring items; it
        /// is a public writable field, so replacing it changes what Previous and Next return.
        /// </summary>
        public cLTCFBase LTCF;

        /// <summary>
        /// Previous and Next are looked up afresh on every read and are kept out of XML and JSON
        /// output, so a serialised item carries only its own figures.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ILTCFItemClassic Previous => LTCF[(byte)(GetYear() - 1)];

        /// <summary>
        /// The year arithmetic is done in int and cast back to byte, so under the default unchecked
        /// context year 255 asks for key 0 here, just as year 0 asks for key 255 in Previous.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ILTCFItemClassic Next => LTCF[(byte)(GetYear() + 1)];

        /// <summary>
        /// Being a byte, the year can range only from 0 to 255; it is the key used to find
        /// neighbours through LTCF.
        /// </summary>
        public byte Year { get; internal set; }
        public DateTime? CashflowYear { get; internal set; }
        public decimal OpeningLoan { get; internal set; }
        public decimal HandoverFromDevCashflow { get; internal set; }
        public decimal Deficit { get; internal set; }
        public decimal Surplus { get; internal set; }
        public decimal Interest { get; internal set; }
        public decimal OtherCapitalReceipts { get; internal set; }
        public decimal SalesReceipts { get; internal set; }
        public decimal StaircasingReceipts { get; internal set; }
        public decimal GroundRentSalesReceipts { get; internal set; }
        public decimal MonthlyInterestRate { get; internal set; }
        public decimal AnnuityPayment { get; internal set; }
        public decimal SetAsideReceipts { get; internal set; }
        public decimal SetAsideDeficit { get; internal set; }
        public decimal CapitalLoanRepayment { get; internal set; }
        public decimal LoanRepaymentTotal { get; internal set; }
        public decimal CrossSubsidy { get; internal set; }
        public decimal InterestOnBalance { get; internal set; }
        public decimal CapitalValue { get; internal set; }
        public decimal ClosingLoan { get; internal set; }
        public decimal Receipts { get; internal set; }
        public decimal GrossResidentialRent { get; internal set; }
        public decimal GrossCommercialRent { get; internal set; }
        public decimal TotalServiceCharges { get; internal set; }
        public decimal GroundRents { get; internal set; }
        public decimal OtherIncome { get; internal set; }
        public decimal Voids { get; internal set; }
        public decimal GrossIncome { get; internal set; }
        public decimal ManagingAgent { get; internal set; }
        public decimal RSLManagement { get; internal set; }
        public decimal Maintenence { get; internal set; }
        public decimal ServicesCost { get; internal set; }
        public decimal ReinstatementCost { get; internal set; }
        public decimal AnotherAllowance { get; internal set; }
        public decimal MajorRepairs { get; internal set; }
        public decimal NetRent { get; internal set; }
        public decimal MonthlyInterest { get; internal set; }
        public decimal TotalAllowances { get; internal set; }
        public decimal NetRentReceiptsAndInterest { get; internal set; }
        public decimal Cashflow { get; internal set; }
        public decimal TotalIncome { get; internal set; }
        public decimal TotalExpenditure { get; internal set; }
        /// <summary>
        /// Nullable because CalculateInterestCover sets it to null when neither interest nor income
        /// yields a usable ratio.
        /// </summary>
        public decimal? InterestCover { get; internal set; }
        public decimal TotalInitialSale { get; internal set; }
        public decimal StartingBalance { get; internal set; }
        public decimal CumulativeBalance { get; internal set; }
        /// <summary>
        /// Stays false until CalculateHasBrokeEven runs.
        /// </summary>
        public bool HasBrokeEven { get; internal set; } = false;
        public decimal CumulativeDeficit { get; internal set; }
        public decimal CumulativeSurplus { get; internal set; }
        public decimal CumulativeInterest { get; internal set; }
        public decimal GrossYieldOverMarketValue { get; internal set; }
        public decimal GrossYieldOverTSC { get; internal set; }
        public decimal GrossYieldOverAcquisition { get; internal set; }
        public decimal NetYieldOverMarketValue { get; internal set; }
        public decimal NetYieldOverTSC { get; internal set; }
        public decimal NetYieldOverAcquisition { get; internal set; }
        public decimal InterestBeforeCrossSubsidy { get; internal set; }
        public decimal MaximumLoan { get; internal set; }
        public decimal Month1Sales { get; internal set; }
        public decimal PRA { get; internal set; }
        public decimal PRAExInterestAndRent { get; internal set; }
        public decimal MinimumLoanRepayment { get; internal set; }
        public decimal RollingNPV { get; internal set; }
        public decimal? IRRSoFar { get; internal set; } // blank initialized

        /// <summary>
        /// Changing Year through these accessors also changes which neighbours Previous and Next
        /// return.
        /// </summary>
        public byte GetYear() { return Year; }
        public void SetYear(byte value) { Year = value; }

        public DateTime? GetCashflowYear() { return CashflowYear; }
        public void SetCashflowYear(DateTime? value) { CashflowYear = value; }

        public decimal GetOpeningLoan() { return OpeningLoan; }
        public void SetOpeningLoan(decimal value) { OpeningLoan = value; }

        public decimal GetHandoverFromDevCashflow() { return HandoverFromDevCashflow; }
        public void SetHandoverFromDevCashflow(decimal value) { HandoverFromDevCashflow = value; }

        public decimal GetDeficit() { return Deficit; }
        public void SetDeficit(decimal value) { Deficit = value; }

        public decimal GetSurplus() { return Surplus; }
        public void SetSurplus(decimal value) { Surplus = value; }

        /// <summary>
        /// The accessor pair calls this figure long-term interest while the property is Interest;
        /// CalculateInterestCover and CalculateTotalExpenditure read the same value.
        /// </summary>
        public decimal GetLongTermInterest() { return Interest; }
        public void SetLongTermInterest(decimal value) { Interest = value; }

        public decimal GetOtherCapitalReceipts() { return OtherCapitalReceipts; }
        public void SetOtherCapitalReceipts(decimal value) { OtherCapitalReceipts = value; }

        public decimal GetSalesReceipts() { return SalesReceipts; }
        public void SetSalesReceipts(decimal value) { SalesReceipts = value; }

        public decimal GetStaircasingReceipts() { return StaircasingReceipts; }
        public void SetStaircasingReceipts(decimal value) { StaircasingReceipts = value; }

        /// <summary>
        /// Unlike the other figures this one has no public property, only the method pair, so
        /// XmlSerializer and Newtonsoft.Json with default settings leave it out when an item is
        /// serialised.
        /// </summary>
        private decimal staircasingPercent;
        public decimal GetStaircasingPercent() { return staircasingPercent; }
        public void SetStaircasingPercent(decimal value) { staircasingPercent = value; }

        public decimal GetGroundRentSalesReceipts() { return GroundRentSalesReceipts; }
        public void SetGroundRentSalesReceipts(decimal value) { GroundRentSalesReceipts = value; }

        public decimal GetMonthlyInterestRate() { return MonthlyInterestRate; }
        public void SetMonthlyInterestRate(decimal value) { MonthlyInterestRate = value; }

        public decimal GetAnnuityPayment() { return AnnuityPayment; }
        public void SetAnnuityPayment(decimal value) { AnnuityPayment = value; }

        public decimal GetSetAsideReceipts() { return SetAsideReceipts; }
        public void SetSetAsideReceipts(decimal value) { SetAsideReceipts = value; }

        public decimal GetSetAsideDeficit() { return SetAsideDeficit; }
        public void SetSetAsideDeficit(decimal value) { SetAsideDeficit = value; }

        public decimal GetCapitalLoanRepayment() { return CapitalLoanRepayment; }
        public void SetCapitalLoanRepayment(decimal value) { CapitalLoanRepayment = value; }

        public decimal GetLoanRepaymentTotal() { return LoanRepaymentTotal; }
        public void SetLoanRepaymentTotal(decimal value) { LoanRepaymentTotal = value; }

        public decimal GetCrossSubsidy() { return CrossSubsidy; }
        public void SetCrossSubsidy(decimal value) { CrossSubsidy = value; }

        public decimal GetInterestOnBalance() { return InterestOnBalance; }
        public void SetInterestOnBalance(decimal value) { InterestOnBalance = value; }

        public decimal GetCapitalValue() { return CapitalValue; }
        public void SetCapitalValue(decimal value) { CapitalValue = value; }

        public decimal GetClosingLoan() { return ClosingLoan; }
        public void SetClosingLoan(decimal value) { ClosingLoan = value; }

        public decimal GetReceipts() { return Receipts; }
        public void SetReceipts(decimal value) { Receipts = value; }

        public decimal GetGrossResidentialRent() { return GrossResidentialRent; }
        public void SetGrossResidentialRent(decimal value) { GrossResidentialRent = value; }

        public decimal GetGrossCommercialRent() { return GrossCommercialRent; }
        public void SetGrossCommercialRent(decimal value) { GrossCommercialRent = value; }

        public decimal GetTotalServiceCharges() { return TotalServiceCharges; }
        public void SetTotalServiceCharges(decimal value) { TotalServiceCharges = value; }

        public decimal GetGroundRents() { return GroundRents; }
        public void SetGroundRents(decimal value) { GroundRents = value; }

        public decimal GetOtherIncome() { return OtherIncome; }
        public void SetOtherIncome(decimal value) { OtherIncome = value; }

        public decimal GetVoids() { return Voids; }
        public void SetVoids(decimal value) { Voids = value; }

        public decimal GetGrossIncome() { return GrossIncome; }
        public void SetGrossIncome(decimal value) { GrossIncome = value; }

        public decimal GetManagingAgent() { return ManagingAgent; }
        public void SetManagingAgent(decimal value) { ManagingAgent = value; }

        public decimal GetRSLManagement() { return RSLManagement; }
        public void SetRSLManagement(decimal value) { RSLManagement = value; }

        public decimal GetMaintenence() { return Maintenence; }
        public void SetMaintenence(decimal value) { Maintenence = value; }

        public decimal GetServicesCost() { return ServicesCost; }
        public void SetServicesCost(decimal value) { ServicesCost = value; }

        public decimal GetReinstatementCost() { return ReinstatementCost; }
        public void SetReinstatementCost(decimal value) { ReinstatementCost = value; }

        public decimal GetAnotherAllowance() { return AnotherAllowance; }
        public void SetAnotherAllowance(decimal value) { AnotherAllowance = value; }

        public decimal GetMajorRepairs() { return MajorRepairs; }
        public void SetMajorRepairs(decimal value) { MajorRepairs = value; }

        public decimal GetNetRent() { return NetRent; }
        public void SetNetRent(decimal value) { NetRent = value; }

        public decimal GetMonthlyInterest() { return MonthlyInterest; }
        public void SetMonthlyInterest(decimal value) { MonthlyInterest = value; }

        public decimal GetTotalAllowances() { return TotalAllowances; }
        public void SetTotalAllowances(decimal value) { TotalAllowances = value; }

        public decimal GetNetRentReceiptsAndInterest() { return NetRentReceiptsAndInterest; }
        public void SetNetRentReceiptsAndInterest(decimal value) { NetRentReceiptsAndInterest = value; }

        public decimal GetCashflow() { return Cashflow; }
        public void SetCashflow(decimal value) { Cashflow = value; }

        public decimal GetTotalIncome() { return TotalIncome; }
        public void SetTotalIncome(decimal value) { TotalIncome = value; }

        public decimal GetTotalExpenditure() { return TotalExpenditure; }
        public void SetTotalExpenditure(decimal value) { TotalExpenditure = value; }

        public decimal? GetInterestCover() { return InterestCover; }
        public void SetInterestCover(decimal? value) { InterestCover = value; }

        public decimal GetTotalInitialSale() { return TotalInitialSale; }
        public void SetTotalInitialSale(decimal value) { TotalInitialSale = value; }

        public decimal GetStartingBalance() { return StartingBalance; }
        public void SetStartingBalance(decimal value) { StartingBalance = value; }

        /// <summary>
        /// Returns the stored cumulative balance; this item keeps no separate post-development
        /// total.
        /// </summary>
        public decimal GetCumulativePostDevBalance() { return GetCumulativeBalance(); }

        public decimal GetCumulativeBalance() { return CumulativeBalance; }
        public void SetCumulativeBalance(decimal value) { CumulativeBalance = value; }

        public bool GetHasBrokeEven() { return HasBrokeEven; }
        public void SetHasBrokeEven(bool value) { HasBrokeEven = value; }

        public decimal GetCumulativeDeficit() { return CumulativeDeficit; }
        public void SetCumulativeDeficit(decimal value) { CumulativeDeficit = value; }

        public decimal GetCumulativeSurplus() { return CumulativeSurplus; }
        public void SetCumulativeSurplus(decimal value) { CumulativeSurplus = value; }

        public decimal GetCumulativeInterest() { return CumulativeInterest; }
        public void SetCumulativeInterest(decimal value) { CumulativeInterest = value; }

        public decimal GetGrossYieldOverMarketValue() { return GrossYieldOverMarketValue; }
        public void SetGrossYieldOverMarketValue(decimal value) { GrossYieldOverMarketValue = value; }

        public decimal GetGrossYieldOverTSC() { return GrossYieldOverTSC; }
        public void SetGrossYieldOverTSC(decimal value) { GrossYieldOverTSC = value; }

        public decimal GetNetYieldOverMarketValue() { return NetYieldOverMarketValue; }
        public void SetNetYieldOverMarketValue(decimal value) { NetYieldOverMarketValue = value; }

        public decimal GetGrossYieldOverAcquisition() { return GrossYieldOverAcquisition; }
        public void SetGrossYieldOverAcquisition(decimal value) { GrossYieldOverAcquisition = value; }

        public decimal GetNetYieldOverTSC() { return NetYieldOverTSC; }
        public void SetNetYieldOverTSC(decimal value) { NetYieldOverTSC = value; }

        public decimal GetNetYieldOverAcquisition() { return NetYieldOverAcquisition; }
        public void SetNetYieldOverAcquisition(decimal value) { NetYieldOverAcquisition = value; }

        public decimal GetInterestBeforeCrossSubsidy() { return InterestBeforeCrossSubsidy; }
        public void SetInterestBeforeCrossSubsidy(decimal value) { InterestBeforeCrossSubsidy = value; }

        public decimal GetMaximumLoan() { return MaximumLoan; }
        public void SetMaximumLoan(decimal value) { MaximumLoan = value; }

        public decimal GetMinimumLoanRepayment() { return MinimumLoanRepayment; }
        public void SetMinimumLoanRepayment(decimal value) { MinimumLoanRepayment = value; }

        public decimal GetRollingNPV() { return RollingNPV; }
        public void SetRollingNPV(decimal value) { RollingNPV = value; }

        public decimal? GetIRRSoFar() { return IRRSoFar; }
        public void SetIRRSoFar(decimal? value) { IRRSoFar = value; }

        public decimal GetMonth1Sales() { return Month1Sales; }
        public void SetMonth1Sales(decimal value) { Month1Sales = value; }

        public decimal GetPRA() { return PRA; }
        public void SetPRA(decimal value) { PRA = value; }

        public decimal GetPRAExInterestAndRent() { return PRAExInterestAndRent; }
        public void SetPRAExInterestAndRent(decimal value) { PRAExInterestAndRent = value; }

        /// <summary>
        /// Multiplies the stored rate, taken as a fraction, by the opening loan, so a
        /// MonthlyInterestRate of 0.005 on an OpeningLoan of 100,000 gives MonthlyInterest 500;
        /// both inputs must be set first, and each call overwrites the previous result.
        /// </summary>
        public void CalculateMonthlyInterest()
        {
            MonthlyInterest = MonthlyInterestRate * OpeningLoan;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Takes the larger of two values: the opening loan plus the development handover less
        /// initial sales, and the closing loan. For example OpeningLoan 100,000,
        /// HandoverFromDevCashflow 50,000 and TotalInitialSale 30,000 give 120,000, which beats a
        /// ClosingLoan of 110,000; ClosingLoan must already hold this year's value.
        /// </summary>
        public void CalculateMaximumLoan()
        {
            MaximumLoan = Math.Max(OpeningLoan + (HandoverFromDevCashflow - TotalInitialSale), ClosingLoan);
        }

         /// <summary>
         /// A cumulative balance of exactly zero counts as broken even, and a negative balance sets
         /// the flag back to false, so the flag reflects only the current CumulativeBalance.
         /// </summary>
         public void CalculateHasBrokeEven()
        {
            HasBrokeEven = CumulativeBalance >= 0;
        }

          /// <summary>
          /// Cover is income over interest, where income is NetRent plus Receipts net of
          /// TotalInitialSale; NetRent 40,000, Receipts 15,000 and TotalInitialSale 5,000 give
          /// 50,000, and with Interest 20,000 the cover is 2.5.
          /// </summary>
          public void CalculateInterestCover()
        {
            decimal denominator = Interest;
            decimal numerator = NetRent + (Receipts - TotalInitialSale);

            // The condition reduces to "interest is positive, or income is positive"; the
            // non-short-circuit & gives the same result as && here because both operands are plain
            // comparisons.
            if (denominator > 0 || (denominator <= 0 & numerator > 0))
            {
                // With no positive interest but positive income the cover is unbounded, so it is
                // reported as decimal.MaxValue and no division by zero or by a negative interest
                // figure takes place.
                if (denominator <= 0)
                {
                      InterestCover = decimal.MaxValue;
                }

                else
                {
                    // Reached only when interest is positive, so the divisor is never zero; zero
                    // or negative income gives a cover of zero or below rather than null.
                    InterestCover = numerator / denominator;
                }
            }
            else
            {
                // Null when interest is zero or negative and income is not positive, for example
                // Interest 0 with income of -1,000.
                InterestCover = null;
            }
        }

        /// <summary>
        /// Adds interest to the allowances total, so TotalAllowances 30,000 and Interest 20,000
        /// give 50,000; TotalAllowances is not summed here and must be set before this runs.
        /// </summary>
        public void CalculateTotalExpenditure()
        {
            TotalExpenditure = TotalAllowances + Interest;
        }

    }
}
