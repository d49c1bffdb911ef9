/*
 * Holds one year of a long-term cashflow as a set of AnswerLight values, each tagged with a
 * PropID, and exposes them through Get/Set method pairs for ILTCFItemClassic and ILTCFItem
 * callers. PrepareInitialisation finds the owning cLTCFBase, either the parent itself or the
 * parent's ParentElement, and keeps it in LTCF so that Previous and Next can index neighbouring
 * years by Year. The Calculate methods read values already stored on this row and write one
 * derived value back, so their inputs must be set first. Reset zeroes most stored values so the
 * row can be filled again, and Dispose drops the owner reference.
 */
using System;
using System.Linq;
using DRABETRO.BL.Core;
using Interfaces;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// The public members implement both ILTCFItemClassic and ILTCFItem implicitly. Apart from the
    /// answer properties' backing fields, the only field this class declares is the LTCF owner
    /// reference.
    /// </summary>
    public class cLTCFItemBase : cProValBase, ILTCFItemClassic, ILTCFItem
    {
        /// <summary>
        /// Owning long-term cashflow, resolved in PrepareInitialisation and set to null in Dispose.
        /// Previous and Next index it on every access, so while it is null they throw
        /// NullReferenceException.
        /// </summary>
        private cLTCFBase LTCF;

        /// <summary>
        /// Constructor for rows with no parent property; it chains to the three-argument form with
        /// parentProperty set to null.
        /// </summary>
        public cLTCFItemBase(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }


        /// <summary>
        /// All set-up is left to cProValBase; the owner lookup happens in PrepareInitialisation,
        /// not here.
        /// </summary>
        public cLTCFItemBase(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        /// <summary>
        /// Resolves LTCF from the parent chain. It accepts the owner either as the direct parent or
        /// one level up through ParentElement, and rejects anything nested more deeply.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            // The 'as' cast gives null instead of throwing when the parent is some other
            // calculator, which lets the fallback below run.
            LTCF = parent as cLTCFBase;
            if (LTCF == null)
            {
                // Second attempt, one level up. A null parent passes the cast above as null and
                // then throws NullReferenceException here, before the ArgumentException check is
                // reached.
                LTCF = parent.ParentElement as cLTCFBase;
            }
            if (LTCF == null)
            {
                // Failing here at initialisation keeps Previous and Next from running later
                // against a null owner.
                throw new ArgumentException("I expected \"parent.ParentElement\" to be a cLTCFBase.");
            }
        }


        #region Answers

        /// <summary>
        /// Year is a byte, so valid years run from 0 to 255, and Previous and Next derive
        /// neighbouring indexes from it. The PropID numbers on these answers do not follow
        /// declaration order; for example, SalesReceipts carries 5652 between 5605 and 5606.
        /// </summary>
        [PropID(5598)]
        public DRABETRO.BL.Core.AnswerLight<byte> Year
        {
            get;
            internal set;
        }

        /// <summary>
        /// Nullable, so a row may have no calendar date. Reset leaves this value and Year
        /// unchanged, which keeps the row's position in the cashflow.
        /// </summary>
        [PropID(5599)]
        public AnswerLight<DateTime?> CashflowYear
        {
            get;
            internal set;
        }

        /// <summary>
        /// Opening balance for the year. It feeds CalculateMaximumLoan and is multiplied by
        /// MonthlyInterestRate in CalculateMonthlyInterest.
        /// </summary>
        [PropID(5600)]
        public AnswerLight<decimal> OpeningLoan
        {
            get;
            internal set;
        }


        /// <summary>
        /// CalculateMaximumLoan adds this to OpeningLoan, less TotalInitialSale, to form its first
        /// candidate.
        /// </summary>
        [PropID(5601)]
        public AnswerLight<decimal> HandoverFromDevCashflow
        {
            get;
            internal set;
        }

        [PropID(5602)]
        public AnswerLight<decimal> Deficit
        {
            get;
            internal set;
        }

        [PropID(5603)]
        public AnswerLight<decimal> Surplus
        {
            get;
            internal set;
        }

        /// <summary>
        /// Read by CalculateInterestCover as the divisor and by CalculateTotalExpenditure as an
        /// addend. The accessors expose it under the name LongTermInterest.
        /// </summary>
        [PropID(5604)]
        public AnswerLight<decimal> Interest
        {
            get;
            internal set;
        }

        [PropID(5605)]
        public AnswerLight<decimal> OtherCapitalReceipts
        {
            get;
            internal set;
        }

        /// <summary>
        /// This single answer is also read and written by GetSalesPercent and SetSalesPercent, so a
        /// value set through either name replaces the value set through the other.
        /// </summary>
        [PropID(5652)]
        public AnswerLight<decimal> SalesReceipts
        {
            get;
            internal set;
        }

        /// <summary>
        /// Shared in the same way with GetStaircasingPercent and SetStaircasingPercent.
        /// </summary>
        [PropID(5606)]
        public AnswerLight<decimal> StaircasingReceipts
        {
            get;
            internal set;
        }

        [PropID(5653)]
        public AnswerLight<decimal> GroundRentSalesReceipts
        {
            get;
            internal set;
        }

        /// <summary>
        /// Multiplied directly by OpeningLoan with no scaling. A rate of 0.005 on an opening loan
        /// of 120,000 gives a MonthlyInterest of 600.
        /// </summary>
        [PropID(5607)]
        public AnswerLight<decimal> MonthlyInterestRate
        {
            get;
            internal set;
        }

        [PropID(5654)]
        public AnswerLight<decimal> AnnuityPayment
        {
            get;
            internal set;
        }

        [PropID(5608)]
        public AnswerLight<decimal> SetAsideReceipts
        {
            get;
            internal set;
        }

        [PropID(5609)]
        public AnswerLight<decimal> SetAsideDeficit
        {
            get;
            internal set;
        }

        [PropID(5610)]
        public AnswerLight<decimal> CapitalLoanRepayment
        {
            get;
            internal set;
        }

        [PropID(5611)]
        public AnswerLight<decimal> LoanRepaymentTotal
        {
            get;
            internal set;
        }

        [PropID(5612)]
        public AnswerLight<decimal> CrossSubsidy
        {
            get;
            internal set;
        }

        [PropID(5613)]
        public AnswerLight<decimal> InterestOnBalance
        {
            get;
            internal set;
        }

        [PropID(5614)]
        public AnswerLight<decimal> CapitalValue
        {
            get;
            internal set;
        }

        /// <summary>
        /// Second candidate in CalculateMaximumLoan; the result is the larger of this value and the
        /// adjusted opening figure.
        /// </summary>
        [PropID(5615)]
        public AnswerLight<decimal> ClosingLoan
        {
            get;
            internal set;
        }

        /// <summary>
        /// Added to NetRent, less TotalInitialSale, to form the balance that CalculateInterestCover
        /// divides by Interest.
        /// </summary>
        [PropID(5616)]
        public AnswerLight<decimal> Receipts
        {
            get;
            internal set;
        }

        [PropID(5617)]
        public AnswerLight<decimal> GrossResidentialRent
        {
            get;
            internal set;
        }

        [PropID(5618)]
        public AnswerLight<decimal> GrossCommercialRent
        {
            get;
            internal set;
        }

        [PropID(5619)]
        public AnswerLight<decimal> TotalServiceCharges
        {
            get;
            internal set;
        }

        [PropID(5620)]
        public AnswerLight<decimal> GroundRents
        {
            get;
            internal set;
        }

        [PropID(5621)]
        public AnswerLight<decimal> OtherIncome
        {
            get;
            internal set;
        }

        [PropID(5622)]
        public AnswerLight<decimal> Voids
        {
            get;
            internal set;
        }

        [PropID(5623)]
        public AnswerLight<decimal> GrossIncome
        {
            get;
            internal set;
        }

        [PropID(5624)]
        public AnswerLight<decimal> ManagingAgent
        {
            get;
            internal set;
        }

        [PropID(5625)]
        public AnswerLight<decimal> RSLManagement
        {
            get;
            internal set;
        }

        [PropID(5626)]
        public AnswerLight<decimal> Maintenence
        {
            get;
            internal set;
        }

        [PropID(5627)]
        public AnswerLight<decimal> ServicesCost
        {
            get;
            internal set;
        }

        [PropID(5628)]
        public AnswerLight<decimal> ReinstatementCost
        {
            get;
            internal set;
        }

        [PropID(5629)]
        public AnswerLight<decimal> AnotherAllowance
        {
            get;
            internal set;
        }

        [PropID(5630)]
        public AnswerLight<decimal> MajorRepairs
        {
            get;
            internal set;
        }

        /// <summary>
        /// First term of the balance used by CalculateInterestCover.
        /// </summary>
        [PropID(5631)]
        public AnswerLight<decimal> NetRent
        {
            get;
            internal set;
        }

        /// <summary>
        /// Result of CalculateMonthlyInterest. Reset does not clear it, so it keeps the last
        /// computed product until that method runs again or SetMonthlyInterest overwrites it.
        /// </summary>
        [PropID(5632)]
        public AnswerLight<decimal> MonthlyInterest
        {
            get;
            internal set;
        }

        /// <summary>
        /// Added to Interest by CalculateTotalExpenditure.
        /// </summary>
        [PropID(5633)]
        public AnswerLight<decimal> TotalAllowances
        {
            get;
            internal set;
        }

        [PropID(5655)]
        public AnswerLight<decimal> NetRentReceiptsAndInterest
        {
            get;
            internal set;
        }

        [PropID(5656)]
        public AnswerLight<decimal> Cashflow
        {
            get;
            internal set;
        }

        [PropID(5634)]
        public AnswerLight<decimal> TotalIncome
        {
            get;
            internal set;
        }

        /// <summary>
        /// Derived by CalculateTotalExpenditure and, like the other derived answers, left untouched
        /// by Reset.
        /// </summary>
        [PropID(5635)]
        public AnswerLight<decimal> TotalExpenditure
        {
            get;
            internal set;
        }

        /// <summary>
        /// Nullable because CalculateInterestCover has no ratio to give when interest is zero or
        /// negative and the balance is not positive. In that case it stores null rather than 0.
        /// </summary>
        [PropID(5636)]
        public AnswerLight<decimal?> InterestCover
        {
            get;
            internal set;
        }

        /// <summary>
        /// Subtracted in both CalculateMaximumLoan and CalculateInterestCover. Reset keeps this
        /// value, so a reset row still carries its initial sale into both calculations.
        /// </summary>
        [PropID(5637)]
        public AnswerLight<decimal> TotalInitialSale
        {
            get;
            internal set;
        }

        [PropID(5638)]
        public AnswerLight<decimal> StartingBalance
        {
            get;
            internal set;
        }

        /// <summary>
        /// Source for CalculateHasBrokeEven and for GetCumulativePostDevBalance, which returns this
        /// same value.
        /// </summary>
        [PropID(5657)]
        public AnswerLight<decimal> CumulativeBalance
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set either by CalculateHasBrokeEven from CumulativeBalance or directly through
        /// SetHasBrokeEven.
        /// </summary>
        [PropID(5639)]
        public AnswerLight<bool> HasBrokeEven
        {
            get;
            internal set;
        }

        [PropID(5640)]
        public AnswerLight<decimal> CumulativeDeficit
        {
            get;
            internal set;
        }

        [PropID(5641)]
        public AnswerLight<decimal> CumulativeSurplus
        {
            get;
            internal set;
        }

        [PropID(5642)]
        public AnswerLight<decimal> CumulativeInterest
        {
            get;
            internal set;
        }

        [PropID(5643)]
        public AnswerLight<decimal> GrossYieldOverMarketValue
        {
            get;
            internal set;
        }

        [PropID(5644)]
        public AnswerLight<decimal> GrossYieldOverTSC
        {
            get;
            internal set;
        }

        [PropID(5645)]
        public AnswerLight<decimal> GrossYieldOverAcquisition
        {
            get;
            internal set;
        }

        [PropID(5646)]
        public AnswerLight<decimal> NetYieldOverMarketValue
        {
            get;
            internal set;
        }

        [PropID(5647)]
        public AnswerLight<decimal> NetYieldOverTSC
        {
            get;
            internal set;
        }

        [PropID(5648)]
        public AnswerLight<decimal> NetYieldOverAcquisition
        {
            get;
            internal set;
        }
        
        [PropID(5651)]
        public AnswerLight<decimal> InterestBeforeCrossSubsidy
        {
            get;
            internal set;
        }

        [PropID(5658)]
        public AnswerLight<decimal> RollingNPV
        {
            get;
            internal set;
        }

        /// <summary>
        /// Nullable, and the only answer that Reset sets to null instead of 0. After a reset the
        /// row therefore reports no IRR rather than an IRR of zero.
        /// </summary>
        [PropID(5659)]
        public AnswerLight<decimal?> IRRSoFar
        {
            get;
            internal set;
        }

        /// <summary>
        /// Holds the result of CalculateMaximumLoan; Reset does not clear it.
        /// </summary>
        [PropID(5650)]
        public AnswerLight<decimal> MaximumLoan
        {
            get;
            internal set;
        }

        /// <summary>
        /// PRA, PRAExInterestAndRent, MinimumLoanRepayment and Month1Sales are only stored and
        /// returned by this class and computed nowhere in it. Reset does not clear any of them.
        /// </summary>
        [PropID(5661)]
        public AnswerLight<decimal> PRA
        {
            get;
            internal set;
        }

        [PropID(5662)]
        public AnswerLight<decimal> PRAExInterestAndRent
        {
            get;
            internal set;
        }

        [PropID(5649)]
        public AnswerLight<decimal> MinimumLoanRepayment
        {
            get;
            internal set;
        }

        [PropID(5660)]
        public AnswerLight<decimal> Month1Sales
        {
            get;
            internal set;
        }

        #endregion

        /// <summary>
        /// Takes the larger of two loan positions: the opening loan plus the handover less the
        /// initial sale, and the closing loan. For example, opening 1,000, handover 500 and initial
        /// sale 200 give 1,300. With a closing loan of 1,100 the result is 1,300; with a closing
        /// loan of 1,400 it is 1,400. All four inputs must already be set.
        /// </summary>
        public void CalculateMaximumLoan()
        {
            decimal maxLoan = Math.Max(OpeningLoan.GetValue() + (HandoverFromDevCashflow.GetValue() - TotalInitialSale.GetValue()), ClosingLoan.GetValue());
            MaximumLoan.SetValue(maxLoan);
        }
        /// <summary>
        /// Treats the row as broken even once the cumulative balance is above -0.5, so shortfalls
        /// smaller than half a unit pass. A balance of -0.4 or 0 gives true; a balance of -0.5 or
        /// lower gives false.
        /// </summary>
        public void CalculateHasBrokeEven()
        {
            HasBrokeEven.SetValue(CumulativeBalance.GetValue() > -0.5m);
        }

        /// <summary>
        /// Divides the year's net rent plus receipts, less the initial sale, by the year's
        /// interest. For example, net rent 800, receipts 300 and initial sale 100 give a balance of
        /// 1,000. With interest 250 the cover is 4. With interest 0 it is decimal.MaxValue, and
        /// with interest 0 and a balance of -50 it is null.
        /// </summary>
        public void CalculateInterestCover()
        {
            decimal interest = Interest.GetValue();
            decimal postDecemberBalance = NetRent.GetValue() + (Receipts.GetValue() - TotalInitialSale.GetValue());

            // Negative interest is handled the same way as zero, so the division below only ever
            // sees a strictly positive divisor.
            if (interest <= 0)
            {
                if (postDecemberBalance > 0)
                {
                    // A positive balance with no interest to cover is stored as the largest
                    // decimal, so it compares above any finite cover.
                    InterestCover.SetValue(decimal.MaxValue);
                }
                else
                {
                    // A zero or negative balance with no interest gives no meaningful ratio and is
                    // stored as null.
                    InterestCover.SetValue(null);
                }
            }
            else
            {
                // With positive interest, a negative balance gives a negative cover; for example,
                // -500 / 250 = -2. A very small interest against a very large balance can exceed
                // the decimal range, and decimal division then throws OverflowException.
                InterestCover.SetValue(postDecemberBalance / interest);
            }
        }
        /// <summary>
        /// Sums allowances and interest as currently stored, so call it only after both values are
        /// final for the year.
        /// </summary>
        public void CalculateTotalExpenditure()
        {
            TotalExpenditure.SetValue(TotalAllowances.GetValue() + Interest.GetValue());
        }
        /// <summary>
        /// Uses only the opening loan, so changes to the loan during the year do not affect the
        /// result.
        /// </summary>
        public void CalculateMonthlyInterest()
        {
            MonthlyInterest.SetValue(MonthlyInterestRate.GetValue() * OpeningLoan.GetValue());
        }


        /// <summary>
        /// Zeroes the cashflow inputs, running totals, yields and loan movements so the row can be
        /// recalculated. It leaves Year, CashflowYear, TotalInitialSale, PRA, PRAExInterestAndRent,
        /// MinimumLoanRepayment and Month1Sales unchanged. It also leaves the Calculate results
        /// unchanged (MonthlyInterest, TotalExpenditure, InterestCover, HasBrokeEven and
        /// MaximumLoan), so those keep stale values until their methods run again.
        /// </summary>
        public void Reset()
        {
            OpeningLoan.SetValue(0);
            HandoverFromDevCashflow.SetValue(0);
            Deficit.SetValue(0);
            Surplus.SetValue(0);
            Interest.SetValue(0);
            InterestBeforeCrossSubsidy.SetValue(0);
            OtherCapitalReceipts.SetValue(0);
            SalesReceipts.SetValue(0);
            StaircasingReceipts.SetValue(0);
            GroundRentSalesReceipts.SetValue(0);
            MonthlyInterestRate.SetValue(0);
            AnnuityPayment.SetValue(0);
            SetAsideReceipts.SetValue(0);
            SetAsideDeficit.SetValue(0);
            CapitalLoanRepayment.SetValue(0);
            CapitalValue.SetValue(0);
            InterestOnBalance.SetValue(0);
            ClosingLoan.SetValue(0);
            Receipts.SetValue(0);
            GrossResidentialRent.SetValue(0);
            GrossCommercialRent.SetValue(0);
            TotalServiceCharges.SetValue(0);
            GroundRents.SetValue(0);
            OtherIncome.SetValue(0);
            Voids.SetValue(0);
            GrossIncome.SetValue(0);
            ManagingAgent.SetValue(0);
            RSLManagement.SetValue(0);
            Maintenence.SetValue(0);
            ServicesCost.SetValue(0);
            ReinstatementCost.SetValue(0);
            AnotherAllowance.SetValue(0);
            MajorRepairs.SetValue(0);
            NetRent.SetValue(0);
            TotalAllowances.SetValue(0);
            NetRentReceiptsAndInterest.SetValue(0);
            Cashflow.SetValue(0);
            TotalIncome.SetValue(0);
            StartingBalance.SetValue(0);
            CumulativeBalance.SetValue(0);
            CumulativeDeficit.SetValue(0);
            CumulativeSurplus.SetValue(0);
            CumulativeInterest.SetValue(0);
            GrossYieldOverMarketValue.SetValue(0);
            GrossYieldOverTSC.SetValue(0);
            GrossYieldOverAcquisition.SetValue(0);
            NetYieldOverMarketValue.SetValue(0);
            NetYieldOverTSC.SetValue(0);
            NetYieldOverAcquisition.SetValue(0);
            CrossSubsidy.SetValue(0);
            RollingNPV.SetValue(0);
            // Cleared to null to match its nullable type; every other answer reset here goes to 0.
            IRRSoFar.SetValue(null);
            LoanRepaymentTotal.SetValue(0);
        }
        

        #region ILTCFItemClassic implementation
        #region properties

        /// <summary>
        /// the preceding year
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ILTCFItemClassic Previous
        {
            // Looks up the prior year in the owning cashflow at Year minus one. The subtraction
            // happens in int and is then cast to byte, so in the default unchecked context Year 0
            // becomes index 255.
            get { return this.LTCF[(byte)(Year.GetValue() - 1)]; }
        }

        /// <summary>
        /// the succeeding year
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ILTCFItemClassic Next
        {
            // Year plus one, cast the same way, so in an unchecked context Year 255 maps to index
            // 0. Both neighbour properties are excluded from XML and JSON serialization, so the
            // links are not written out with the row.
            get { return this.LTCF[(byte)(Year.GetValue() + 1)]; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Releases base resources first, then drops the owner reference; after this, Previous and
        /// Next throw NullReferenceException.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            LTCF = null;
        }

        /// <summary>
        /// No separate post-development value is kept; this returns CumulativeBalance unchanged.
        /// </summary>
        public decimal GetCumulativePostDevBalance()
        {
            return GetCumulativeBalance();
        }

        /// <summary>
        /// The remaining members are accessors that each read or write one answer.
        /// GetLongTermInterest, the sales and staircasing percent pairs, and
        /// GetCumulativePostDevBalance are the ones whose names differ from the answer they use.
        /// </summary>
        public byte GetYear()
        {
            return Year.GetValue();
        }

        /// <summary>
        /// Changing Year changes which rows Previous and Next return, because both are computed
        /// from it on each access.
        /// </summary>
        public void SetYear(byte value)
        {
            Year.SetValue(value);
        }

        public DateTime? GetCashflowYear()
        {
            return CashflowYear.GetValue();
        }

        public void SetCashflowYear(DateTime? value)
        {
            CashflowYear.SetValue(value);
        }

        public decimal GetOpeningLoan()
        {
            return OpeningLoan.GetValue();
        }

        /// <summary>
        /// Does not recompute MonthlyInterest or MaximumLoan; rerun those Calculate methods after
        /// changing the opening loan.
        /// </summary>
        public void SetOpeningLoan(decimal value)
        {
            OpeningLoan.SetValue(value);
        }

        public decimal GetHandoverFromDevCashflow()
        {
            return HandoverFromDevCashflow.GetValue();
        }

        public void SetHandoverFromDevCashflow(decimal value)
        {
            HandoverFromDevCashflow.SetValue(value);
        }

        public decimal GetDeficit()
        {
            return Deficit.GetValue();
        }

        public void SetDeficit(decimal value)
        {
            Deficit.SetValue(value);
        }

        public decimal GetSurplus()
        {
            return Surplus.GetValue();
        }

        public void SetSurplus(decimal value)
        {
            Surplus.SetValue(value);
        }

        /// <summary>
        /// Maps to the Interest answer, so it feeds CalculateInterestCover and
        /// CalculateTotalExpenditure.
        /// </summary>
        public decimal GetLongTermInterest()
        {
            return Interest.GetValue();
        }

        public void SetLongTermInterest(decimal value)
        {
            Interest.SetValue(value);
        }

        public decimal GetOtherCapitalReceipts()
        {
            return OtherCapitalReceipts.GetValue();
        }

        public void SetOtherCapitalReceipts(decimal value)
        {
            OtherCapitalReceipts.SetValue(value);
        }

        public decimal GetSalesReceipts()
        {
            return SalesReceipts.GetValue();
        }

        public void SetSalesReceipts(decimal value)
        {
            SalesReceipts.SetValue(value);
        }

        /// <summary>
        /// Reads SalesReceipts; there is no separate percentage value, so the result is whatever
        /// was last stored through either name.
        /// </summary>
        public decimal GetSalesPercent()
        {
            return SalesReceipts.GetValue();
        }

        /// <summary>
        /// Overwrites SalesReceipts, replacing any receipts amount stored earlier.
        /// </summary>
        public void SetSalesPercent(decimal value)
        {
            SalesReceipts.SetValue(value);
        }

        public decimal GetStaircasingReceipts()
        {
            return StaircasingReceipts.GetValue();
        }

        public void SetStaircasingReceipts(decimal value)
        {
            StaircasingReceipts.SetValue(value);
        }

        /// <summary>
        /// Reads StaircasingReceipts, the same answer the receipts accessors use.
        /// </summary>
        public decimal GetStaircasingPercent()
        {
            return StaircasingReceipts.GetValue();
        }

        /// <summary>
        /// Overwrites StaircasingReceipts.
        /// </summary>
        public void SetStaircasingPercent(decimal value)
        {
            StaircasingReceipts.SetValue(value);
        }

        public decimal GetGroundRentSalesReceipts()
        {
            return GroundRentSalesReceipts.GetValue();
        }

        public void SetGroundRentSalesReceipts(decimal value)
        {
            GroundRentSalesReceipts.SetValue(value);
        }

        public decimal GetMonthlyInterestRate()
        {
            return MonthlyInterestRate.GetValue();
        }

        /// <summary>
        /// MonthlyInterest is not updated here; call CalculateMonthlyInterest after setting both
        /// the rate and the opening loan.
        /// </summary>
        public void SetMonthlyInterestRate(decimal value)
        {
            MonthlyInterestRate.SetValue(value);
        }

        public decimal GetAnnuityPayment()
        {
            return AnnuityPayment.GetValue();
        }

        public void SetAnnuityPayment(decimal value)
        {
            AnnuityPayment.SetValue(value);
        }

        public decimal GetSetAsideReceipts()
        {
            return SetAsideReceipts.GetValue();
        }

        public void SetSetAsideReceipts(decimal value)
        {
            SetAsideReceipts.SetValue(value);
        }

        public decimal GetSetAsideDeficit()
        {
            return SetAsideDeficit.GetValue();
        }

        public void SetSetAsideDeficit(decimal value)
        {
            SetAsideDeficit.SetValue(value);
        }

        public decimal GetCapitalLoanRepayment()
        {
            return CapitalLoanRepayment.GetValue();
        }

        public void SetCapitalLoanRepayment(decimal value)
        {
            CapitalLoanRepayment.SetValue(value);
        }

        public decimal GetLoanRepaymentTotal()
        {
            return LoanRepaymentTotal.GetValue();
        }

        public void SetLoanRepaymentTotal(decimal value)
        {
            LoanRepaymentTotal.SetValue(value);
        }

        public decimal GetCrossSubsidy()
        {
            return CrossSubsidy.GetValue();
        }

        public void SetCrossSubsidy(decimal value)
        {
            CrossSubsidy.SetValue(value);
        }

        public decimal GetInterestOnBalance()
        {
            return InterestOnBalance.GetValue();
        }

        public void SetInterestOnBalance(decimal value)
        {
            InterestOnBalance.SetValue(value);
        }

        public decimal GetCapitalValue()
        {
            return CapitalValue.GetValue();
        }

        public void SetCapitalValue(decimal value)
        {
            CapitalValue.SetValue(value);
        }

        public decimal GetClosingLoan()
        {
            return ClosingLoan.GetValue();
        }

        /// <summary>
        /// Affects MaximumLoan only when CalculateMaximumLoan runs again.
        /// </summary>
        public void SetClosingLoan(decimal value)
        {
            ClosingLoan.SetValue(value);
        }

        public decimal GetReceipts()
        {
            return Receipts.GetValue();
        }

        public void SetReceipts(decimal value)
        {
            Receipts.SetValue(value);
        }

        public decimal GetGrossResidentialRent()
        {
            return GrossResidentialRent.GetValue();
        }

        public void SetGrossResidentialRent(decimal value)
        {
            GrossResidentialRent.SetValue(value);
        }

        public decimal GetGrossCommercialRent()
        {
            return GrossCommercialRent.GetValue();
        }

        public void SetGrossCommercialRent(decimal value)
        {
            GrossCommercialRent.SetValue(value);
        }

        public decimal GetTotalServiceCharges()
        {
            return TotalServiceCharges.GetValue();
        }

        public void SetTotalServiceCharges(decimal value)
        {
            TotalServiceCharges.SetValue(value);
        }

        public decimal GetGroundRents()
        {
            return GroundRents.GetValue();
        }

        public void SetGroundRents(decimal value)
        {
            GroundRents.SetValue(value);
        }

        public decimal GetOtherIncome()
        {
            return OtherIncome.GetValue();
        }

        public void SetOtherIncome(decimal value)
        {
            OtherIncome.SetValue(value);
        }

        public decimal GetVoids()
        {
            return Voids.GetValue();
        }

        public void SetVoids(decimal value)
        {
            Voids.SetValue(value);
        }

        public decimal GetGrossIncome()
        {
            return GrossIncome.GetValue();
        }

        public void SetGrossIncome(decimal value)
        {
            GrossIncome.SetValue(value);
        }

        public decimal GetManagingAgent()
        {
            return ManagingAgent.GetValue();
        }

        public void SetManagingAgent(decimal value)
        {
            ManagingAgent.SetValue(value);
        }

        public decimal GetRSLManagement()
        {
            return RSLManagement.GetValue();
        }

        public void SetRSLManagement(decimal value)
        {
            RSLManagement.SetValue(value);
        }

        public decimal GetMaintenence()
        {
            return Maintenence.GetValue();
        }

        public void SetMaintenence(decimal value)
        {
            Maintenence.SetValue(value);
        }

        public decimal GetServicesCost()
        {
            return ServicesCost.GetValue();
        }

        public void SetServicesCost(decimal value)
        {
            ServicesCost.SetValue(value);
        }

        public decimal GetReinstatementCost()
        {
            return ReinstatementCost.GetValue();
        }

        public void SetReinstatementCost(decimal value)
        {
            ReinstatementCost.SetValue(value);
        }

        public decimal GetAnotherAllowance()
        {
            return AnotherAllowance.GetValue();
        }

        public void SetAnotherAllowance(decimal value)
        {
            AnotherAllowance.SetValue(value);
        }

        public decimal GetMajorRepairs()
        {
            return MajorRepairs.GetValue();
        }

        public void SetMajorRepairs(decimal value)
        {
            MajorRepairs.SetValue(value);
        }

        public decimal GetNetRent()
        {
            return NetRent.GetValue();
        }

        public void SetNetRent(decimal value)
        {
            NetRent.SetValue(value);
        }

        public decimal GetMonthlyInterest()
        {
            return MonthlyInterest.GetValue();
        }

        /// <summary>
        /// Writes the same answer CalculateMonthlyInterest fills, so whichever runs last wins.
        /// </summary>
        public void SetMonthlyInterest(decimal value)
        {
            MonthlyInterest.SetValue(value);
        }

        public decimal GetTotalAllowances()
        {
            return TotalAllowances.GetValue();
        }

        public void SetTotalAllowances(decimal value)
        {
            TotalAllowances.SetValue(value);
        }

        public decimal GetNetRentReceiptsAndInterest()
        {
            return NetRentReceiptsAndInterest.GetValue();
        }

        public void SetNetRentReceiptsAndInterest(decimal value)
        {
            NetRentReceiptsAndInterest.SetValue(value);
        }

        public decimal GetCashflow()
        {
            return Cashflow.GetValue();
        }

        public void SetCashflow(decimal value)
        {
            Cashflow.SetValue(value);
        }

        public decimal GetTotalIncome()
        {
            return TotalIncome.GetValue();
        }

        public void SetTotalIncome(decimal value)
        {
            TotalIncome.SetValue(value);
        }

        public decimal GetTotalExpenditure()
        {
            return TotalExpenditure.GetValue();
        }

        /// <summary>
        /// Writes the same answer CalculateTotalExpenditure fills, so a later calculation replaces
        /// this value.
        /// </summary>
        public void SetTotalExpenditure(decimal value)
        {
            TotalExpenditure.SetValue(value);
        }

        /// <summary>
        /// Returns null when CalculateInterestCover found no positive interest and no positive
        /// balance, or when a caller stored null.
        /// </summary>
        public decimal? GetInterestCover()
        {
            return InterestCover.GetValue();
        }

        /// <summary>
        /// Lets a caller overwrite the derived cover; the next CalculateInterestCover call replaces
        /// it.
        /// </summary>
        public void SetInterestCover(decimal? value)
        {
            InterestCover.SetValue(value);
        }

        public decimal GetTotalInitialSale()
        {
            return TotalInitialSale.GetValue();
        }

        /// <summary>
        /// Changes MaximumLoan and InterestCover only after their Calculate methods run again.
        /// </summary>
        public void SetTotalInitialSale(decimal value)
        {
            TotalInitialSale.SetValue(value);
        }

        public decimal GetStartingBalance()
        {
            return StartingBalance.GetValue();
        }

        public void SetStartingBalance(decimal value)
        {
            StartingBalance.SetValue(value);
        }

        public decimal GetCumulativeBalance()
        {
            return CumulativeBalance.GetValue();
        }

        /// <summary>
        /// Does not update HasBrokeEven; CalculateHasBrokeEven must run again to reflect the new
        /// balance.
        /// </summary>
        public void SetCumulativeBalance(decimal value)
        {
            CumulativeBalance.SetValue(value);
        }

        public bool GetHasBrokeEven()
        {
            return HasBrokeEven.GetValue();
        }

        /// <summary>
        /// The stored flag bypasses the -0.5 threshold rule until CalculateHasBrokeEven runs again.
        /// </summary>
        public void SetHasBrokeEven(bool value)
        {
            HasBrokeEven.SetValue(value);
        }

        public decimal GetCumulativeDeficit()
        {
            return CumulativeDeficit.GetValue();
        }

        public void SetCumulativeDeficit(decimal value)
        {
            CumulativeDeficit.SetValue(value);
        }

        public decimal GetCumulativeSurplus()
        {
            return CumulativeSurplus.GetValue();
        }

        public void SetCumulativeSurplus(decimal value)
        {
            CumulativeSurplus.SetValue(value);
        }

        public decimal GetCumulativeInterest()
        {
            return CumulativeInterest.GetValue();
        }

        public void SetCumulativeInterest(decimal value)
        {
            CumulativeInterest.SetValue(value);
        }

        public decimal GetGrossYieldOverMarketValue()
        {
            return GrossYieldOverMarketValue.GetValue();
        }

        public void SetGrossYieldOverMarketValue(decimal value)
        {
            GrossYieldOverMarketValue.SetValue(value);
        }

        public decimal GetGrossYieldOverTSC()
        {
            return GrossYieldOverTSC.GetValue();
        }

        public void SetGrossYieldOverTSC(decimal value)
        {
            GrossYieldOverTSC.SetValue(value);
        }

        public decimal GetNetYieldOverMarketValue()
        {
            return NetYieldOverMarketValue.GetValue();
        }

        public void SetNetYieldOverMarketValue(decimal value)
        {
            NetYieldOverMarketValue.SetValue(value);
        }

        public decimal GetGrossYieldOverAcquisition()
        {
            return GrossYieldOverAcquisition.GetValue();
        }

        public void SetGrossYieldOverAcquisition(decimal value)
        {
            GrossYieldOverAcquisition.SetValue(value);
        }

        public decimal GetNetYieldOverTSC()
        {
            return NetYieldOverTSC.GetValue();
        }

        public void SetNetYieldOverTSC(decimal value)
        {
            NetYieldOverTSC.SetValue(value);
        }

        public decimal GetNetYieldOverAcquisition()
        {
            return NetYieldOverAcquisition.GetValue();
        }

        public void SetNetYieldOverAcquisition(decimal value)
        {
            NetYieldOverAcquisition.SetValue(value);
        }

        public decimal GetInterestBeforeCrossSubsidy()
        {
            return InterestBeforeCrossSubsidy.GetValue();
        }

        public void SetInterestBeforeCrossSubsidy(decimal value)
        {
            InterestBeforeCrossSubsidy.SetValue(value);
        }

        /// <summary>
        /// Returns the value from the most recent CalculateMaximumLoan or SetMaximumLoan call,
        /// whichever came last.
        /// </summary>
        public decimal GetMaximumLoan()
        {
            return MaximumLoan.GetValue();
        }

        public void SetMaximumLoan(decimal value)
        {
            MaximumLoan.SetValue(value);
        }

        public decimal GetMinimumLoanRepayment()
        {
            return MinimumLoanRepayment.GetValue();
        }

        public void SetMinimumLoanRepayment(decimal value)
        {
            MinimumLoanRepayment.SetValue(value);
        }

        public decimal GetRollingNPV()
        {
            return RollingNPV.GetValue();
        }

        public void SetRollingNPV(decimal value)
        {
            RollingNPV.SetValue(value);
        }
        /// <summary>
        /// Null after Reset or when a caller stored null; otherwise it returns the last stored
        /// rate.
        /// </summary>
        public decimal? GetIRRSoFar()
        {
            return IRRSoFar.GetValue();
        }

        public void SetIRRSoFar(decimal? value)
        {
            IRRSoFar.SetValue(value);
        }


        /// <summary>
        /// Stored and returned as given; no method in this class reads it in a calculation.
        /// </summary>
        public decimal GetMonth1Sales()
        {
            return Month1Sales.GetValue();
        }

        public void SetMonth1Sales(decimal value)
        {
            Month1Sales.SetValue(value);
        }

        /// <summary>
        /// Like Month1Sales, a plain stored value that survives Reset.
        /// </summary>
        public decimal GetPRA()
        {
            return PRA.GetValue();
        }

        public void SetPRA(decimal value)
        {
            PRA.SetValue(value);
        }
        
        public decimal GetPRAExInterestAndRent()
        {
            return PRAExInterestAndRent.GetValue();
        }

        /// <summary>
        /// Stored as given, with no link to Interest or NetRent within this class.
        /// </summary>
        public void SetPRAExInterestAndRent(decimal value)
        {
            PRAExInterestAndRent.SetValue(value);
        }

    }
}
