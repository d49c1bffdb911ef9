/*
 * Models one month of a combined cashflow as a leaf item. It works out development and long-term
 * interest from monthly rates, then works out the month's loan repayment bounds from its LoanInfo.
 * CalculateLoanRepayment drives the repayment path: it sets MinimumSalesRepayment from the loan's
 * minimum-repayment model, then MinimumLoanRepayment from its repayment method, and only then sets
 * AvailableLoanRepayment and MaximumPayable. The repayment figures read LoanInterest as
 * CalculateInterest left it, so interest must be worked out first. IsDevelopment decides whether
 * OtherReceipts counts as a development adjustment or as a long-term receipt.
 */
using System;
using System.Linq;
using Interfaces;
using DRABETRO.BL.Core;
using SelleRia;

namespace ProValCashflow
{
    public class CashflowMonth : CashflowItem, ISerialiseXML
    {
        public LoanInfo LoanInfo { get; set; }
        /// <summary>
        /// When false, only half of the month's costs attract development interest, as if they were
        /// spent mid-month.
        /// </summary>
        public bool DevelopmentCostsOccurAtStartOfMonth;

        public override void Dispose()
        {
            LoanInfo = null;

            base.Dispose();
        }

		/// <summary>
		/// A month is a leaf of the cashflow tree, so indexing into it always throws.
		/// </summary>
		public override CashflowItem this[int index] => throw new InvalidOperationException("Cashflow months do not have children");

		/// <summary>
		/// Example: rate 0.01, opening balance 1000, no handovers and costs of 200 not at the start
		/// of the month give costs 100 and interest 0.01 × 1100 = 11. With no rate, interest is
		/// reset to zero only while the balance is within 10 of zero; otherwise the earlier value
		/// stays.
		/// </summary>
		public override void CalculateInterest()
		{
			if(MonthlyDevelopmentInterestRate.HasValue)
			{
				var costs = this.Subsidy + this.Acquisition + this.Works + this.Fees + this.OtherCosts;
				if(!DevelopmentCostsOccurAtStartOfMonth)
				{
					costs /= 2;
				}
				this.DevelopmentInterest = MonthlyDevelopmentInterestRate.Value * (this.OpeningDevelopmentBalance + this.Handovers + costs);
			}
			else
			{
				if(Math.Abs(OpeningDevelopmentBalance) < 10)
				{
					DevelopmentInterest = 0;
				}
			}

			if(MonthlyLongTermInterestRate.HasValue)
			{
				// Handovers leave the long-term base here while they are added to the development
				// base above, and InitialSale is added.
				LongTermInterest = MonthlyLongTermInterestRate.Value * (this.OpeningLongTermBalance - Handovers + InitialSale);
			}
			else
			{
				if(Math.Abs(OpeningLongTermBalance) < 10)
				{
					LongTermInterest = 0;
				}
			}

			Interest = DevelopmentInterest + LongTermInterest;
			// Math.Min keeps only negative long-term interest, so long-term interest of 5 adds
			// nothing to LoanInterest while -5 adds -5.
			LoanInterest = DevelopmentInterest + Math.Min(0, LongTermInterest);
		}

		public override void OnDateChanged()
		{
			base.OnDateChanged();
			this.Title = this.Date.ToString("MMM");
			this.LongTitle = this.Date.ToString("MMM yyyy");
		}

		decimal? developmentInterestRate;
		decimal? longTermInterestRate;
		bool isDevelopment;

		public decimal? MonthlyDevelopmentInterestRate
		{
			get { return developmentInterestRate; }
			// Each of these setters raises OnChange only when the stored value actually changes.
			set 
			{ 
				if(developmentInterestRate != value)
				{
					developmentInterestRate = value;
					OnChange("MonthlyDevelopmentInterestRate");
				}
			}
		}

		public decimal? MonthlyLongTermInterestRate
		{
			get { return longTermInterestRate; }
			set 
			{ 
				if(longTermInterestRate != value)
				{
					longTermInterestRate = value;
					OnChange("MonthlyLongTermInterestRate");
				}
			}
		}

		public bool IsDevelopment
		{
			get { return isDevelopment; }
			set
			{
				if(isDevelopment != value)
				{
					isDevelopment = value;
					OnChange("IsDevelopment");
				}
			}
		}

		/// <summary>
		/// Exactly one of Adjustments and LongTermReceipts carries OtherReceipts, and the other
		/// returns 0.
		/// </summary>
		public decimal Adjustments
		{
			get
			{
				if(IsDevelopment)
				{
					return OtherReceipts;
				}
				return 0;
			}
		}

		public decimal LongTermReceipts
		{
			get
			{
				if(IsDevelopment)
				{
					return 0;
				}
				return OtherReceipts;
			}
		}

		public decimal DevelopmentCostsAndSubsidy
		{
			get
			{
				return Subsidy + Acquisition + Works + Fees + OtherCosts;
			}
		}

		public decimal LongTermCapital => Sales + LongTermReceipts - InitialSale;

		public decimal StartingSurplus
		{
			get;
			set;
		}

		public decimal CumulativeSurplus
		{
			get;
			set;
		}

		public int? LoanMonthsRemaining
		{
			get;
			set;
		}

		public decimal Value
		{
			get; 
			set;
		}
		
		public decimal InflatedValue
		{
			get;
			set;
		}

		public decimal SalesProportion
		{
			get;
			set;
		}

        /// <summary>
        /// The end element is written in finally, so it still runs when SerializeBody throws.
        /// </summary>
        public void Serialize(DRABETRO_XmlWriter writer, int? idx = null)
        {
            try
            {
                writer.WriteStartElement("CashflowMonth");

                SerializeBody(writer);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }
        public override void CalculateTotals()
		{
			// Mid-month totals are worked out before end-of-month totals.
			CalculateMidMonthTotals();
			CalculateEndOfMonthTotals();
		}

		public override LoanRepaymentMethods? GetThisMonthsRepaymentStrategy()
		{
			LoanInfo loan = GetLoanInfo();

			if(loan == null)
			{
				return null;
			}

			switch(loan.GetRepaymentMethod())
			{
				case LoanRepaymentMethods.Annuity20Years20:
					return LoanRepaymentMethods.Annuity20Years20;
				case LoanRepaymentMethods.CompoundedInterestWithAnnualRepayments:
					return LoanRepaymentMethods.CompoundedInterestWithAnnualRepayments;
				default:
					return loan.GetRepaymentMethod();
			}
		}

		/// <summary>
		/// cashflowBeforeLoanRepayment is the opening balances plus interest, plus Capital less
		/// Sales. MaximumPayable is that figure negated and floored at 0, so -500 allows 500 and
		/// any positive figure allows 0.
		/// </summary>
		public override void CalculateLoanRepayment()
		{
			if(GetLoanInfo() == null)
			{
				return;
			}

			decimal cashflowBeforeLoanRepayment = OpeningDevelopmentBalance + DevelopmentInterest + OpeningLongTermBalance + LongTermInterest + (Capital - Sales);

			// A null LoanMonthsRemaining marks a closed loan: the only repayment available is the
			// initial sale.
			if(!LoanMonthsRemaining.HasValue)  // handle closed loans
			{
				MinimumLoanRepayment = 0;
				AvailableLoanRepayment = InitialSale;
				MaximumPayable = Math.Max(0, -cashflowBeforeLoanRepayment);
				return;
			}

			CalculateMinimumSalesRepayment();

			CalculateMinimumLoanRepayment();

			LoanRepaymentMethods? repayment = GetThisMonthsRepaymentStrategy();
			if(repayment != null)
			{
				switch(repayment.Value)
				{
					case LoanRepaymentMethods.AnnuityMethod:
					case LoanRepaymentMethods.CompoundedInterestWithAnnualRepayments:
					case LoanRepaymentMethods.Annuity20Years20:
						AvailableLoanRepayment = MinimumRepayment;
						// For amortising methods the cap is also MinimumRepayment: a cashflow of
						// -500 with MinimumRepayment 200 gives 200.
						MaximumPayable = Math.Max(0, Math.Min(-cashflowBeforeLoanRepayment, MinimumRepayment));
						return;
					case LoanRepaymentMethods.CompoundedInterest:
						AvailableLoanRepayment = GetTotalIncome() + OpeningCumulativeCashflow + CrossSubsidy;
						MaximumPayable = Math.Max(0, -cashflowBeforeLoanRepayment);
						return;
				}
			}

			// handle defaults
			// we can't exceed this because we have to apply the minimum repayment regardless until we repay the
			// loan in full because we don't want to have an interest-free loan
			AvailableLoanRepayment = Math.Max(GetTotalIncome() + OpeningCumulativeCashflow, MinimumRepayment) + CrossSubsidy;

			MaximumPayable = Math.Max(0, -cashflowBeforeLoanRepayment);
		}

		LoanInfo GetLoanInfo()
		{
			return LoanInfo;
		}

		/// <summary>
		/// Uses the annuity formula P·r / (1 − (1+r)^−n) with P = −OpeningLoan. With a zero rate it
		/// falls back to P/n, so −1200 over 12 months gives 100. In the last month it pays the
		/// principal plus one month's interest.
		/// </summary>
		public override decimal GetAnnuityPayment()
		{
			if(MonthlyLongTermInterestRate == null)
			{
				return 0;
			}

			if(LoanMonthsRemaining == null)
			{
				return 0;
			}
			
			if(LoanMonthsRemaining <= 1)
			{
				return (-OpeningLoan) * (1.0m + MonthlyLongTermInterestRate.Value);
			}
			else
			{
				decimal payment = (-OpeningLoan);
				decimal interest = MonthlyLongTermInterestRate.Value;
				int n = LoanMonthsRemaining.Value;
				decimal pmt = payment / n;

				if(interest != 0)
				{
					// Math.Pow works in double, so the divisor is computed in double and then cast
					// back to decimal.
					pmt = (payment * interest) / (decimal)(1 - Math.Pow(1 + (double)interest, -n));
				}
				return pmt;
			}
		}

		public void CalculateMinimumSalesRepayment()
		{
			decimal msr = GetSalesMinimumRepayment();
			// MinimumSalesRepayment is reassigned only when isEquivalentTo reports a difference.
			if(!msr.isEquivalentTo(this.MinimumSalesRepayment))
			{
				MinimumSalesRepayment = msr;
			}
		}

		void CalculateMinimumLoanRepayment()
		{
			MinimumLoanRepayment = GetLoanMinimumRepayment();
		}

		/// <summary>
		/// Reads LoanInterest from CalculateInterest. Comparisons such as LoanMonthsRemaining &gt;
		/// 1 are false when it is null.
		/// </summary>
		decimal GetLoanMinimumRepayment()
		{
			LoanInfo loan = GetLoanInfo();

			if(loan == null)
			{
				return 0;
			}

			switch(loan.GetRepaymentMethod())
			{
				case LoanRepaymentMethods.AnnuityMethod:
					return GetAnnuityPayment();
				case LoanRepaymentMethods.InterestOnly:
                case LoanRepaymentMethods.CompoundedInterestAnnualLTV80:
					return -LoanInterest;
				case LoanRepaymentMethods.CompoundedInterestWithAnnualRepayments:
					// Interest only until the final month, and only while a repayment year
					// applies. In that month the whole balance is cleared: opening loan plus
					// capital, interest and cross-subsidy.
					if(!CombinedCashflow.InterestOnlyLoanHasRepaymentYear || (LoanMonthsRemaining > 1))
					{
                        return -LoanInterest;
                    }
                    else
                    {
                        return -(OpeningLoan + Capital + LoanInterest + CrossSubsidy);
                    }
				case LoanRepaymentMethods.Annuity20Years20:
					if(LoanMonthsRemaining > 1)
					{
						return -LoanInterest;
					}
					// After the last month the minimum falls to 0.
					if(LoanMonthsRemaining > 0)  // are there any ticks left on the clock?
					{
						return -(OpeningLoan + Capital + LoanInterest + CrossSubsidy);
					}
					return 0;
				default:
					// Math.Min caps the result at 0, so a net positive month asks for no
					// repayment.
					return Math.Min(0, NetRent + LoanInterest + Capital + CrossSubsidy);
			}
		}

		decimal GetSalesMinimumRepayment()
		{
			LoanInfo loan = GetLoanInfo();
			if(loan == null)
			{
				return 0;
			}

			if(SalesProportion == 0)
			{
				return 0;
			}

			switch(loan.GetMinimumRepaymentModel())
			{
				case MinRepaymentMethods.NoneAskedFor:
					if(loan.GetInitialLTV() > 0)
					{
						// The ?? applies to the whole difference, so when Previous is not a
						// CashflowMonth the result is 0 rather than this.Value. Because
						// mRepFreeEquity is then both added and subtracted, the return equals
						// staircasing plus sales receipts.
						decimal mRepFreeEquity = this.Value - (Previous as CashflowMonth)?.Value ?? 0;

						return mRepFreeEquity + ((GetStaircasingReceipts() + ((GetSalesReceipts() - mRepFreeEquity))));
					}
					else
					{
						return 0;
					}
				case MinRepaymentMethods.InitialProportion:
					if(InitialSale > 0)
					{
						return InitialSale;
					}
					else
					{
						// Example: InitialLoan 100000, SalesProportion 0.1 and
						// InitialEquityPercent 0.5 give 20000.
						return loan.InitialLoan * SalesProportion / (loan.InitialEquityPercent);
					}
				case MinRepaymentMethods.IncrementalGainInOpenMarketValue:
					if(loan.GetInitialLTV() > 0)
					{
						decimal mRepFreeEquity = this.InflatedValue - (Previous as CashflowMonth)?.InflatedValue ?? 0;

						return mRepFreeEquity + ((GetStaircasingReceipts() + ((GetSalesReceipts() - mRepFreeEquity))));
					}
					else
					{
						return 0;
					}
				default:
					return 0;
			}
		}
	}
}
