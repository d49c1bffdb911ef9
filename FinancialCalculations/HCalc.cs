/*
 * Adds a decimal Value to Flow's dated amount; ToString prints date, amount and value joined by "
 * : ".
 */
using System;

namespace FinancialCalculations
{
	public class HCalc: Flow
	{
		#region constructor
		public decimal Value {get;set;}

        public HCalc(DateTime date, decimal amount, decimal value)
            : base(date,amount)
		{	
			Value = value;
		}
        public HCalc() : base(){ }
        #endregion

        public override string ToString() { return string.Format("{0} : {1} : {2}", Date, Amount, Value); }
	}
}
