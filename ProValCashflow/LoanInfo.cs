/*
 * Holds a loan's amounts, limits and repayment choices as settable properties and returns them
 * through ILoan getters; the only computed value is initial loan divided by initial value.
 */
using Interfaces;

namespace ProValCashflow
{
	public class LoanInfo : ILoan
	{
		public decimal InitialLoan { get; set; }
		public decimal InitialValue { get; set; }

		// Additional information which may be required - due to lack of info in cashflow files.
		public decimal MarketValue { get; set; }
		public decimal InitialEquityPercent { get; set; }
		public decimal? MaximumFacility { get; set; }
		public decimal? MaximumLTV { get; set; }
		public Interfaces.LoanRepaymentMethods RepaymentMethod { get; set; }
		public Interfaces.MinRepaymentMethods MinRepaymentModel { get; set; }

		/// <summary>
		/// Returns a fraction, not a percent: a 150000 loan on a 200000 value gives 0.75. A zero
		/// value returns 0 rather than throwing DivideByZeroException.
		/// </summary>
		public decimal GetInitialLTV()
		{
			if (InitialValue != 0)
				return InitialLoan / InitialValue;
			return 0;
		}
		public decimal GetInitialLoan() { return InitialLoan; }
		/// <summary>
		/// Returns null when no facility was set.
		/// </summary>
		public decimal? GetMaximumfacility() { return MaximumFacility; }
		public decimal? GetMaximumLTV() { return MaximumLTV; }
		public MinRepaymentMethods GetMinimumRepaymentModel() { return MinRepaymentModel; }
		public Interfaces.LoanRepaymentMethods GetRepaymentMethod() { return RepaymentMethod; }
	}
}
