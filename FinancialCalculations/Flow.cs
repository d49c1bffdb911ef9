/*
 * A settable date and decimal amount; the empty constructor leaves the default date and a zero
 * amount.
 */
using System;
namespace FinancialCalculations
{
	public class Flow
	{
		#region constructor

		public DateTime Date { get; set; }

		public decimal Amount { get; set; }

        public Flow(DateTime date, decimal amount)
        {
            Date = date;
            Amount = amount;
        }
        public Flow(){ }
		#endregion
	}
}
