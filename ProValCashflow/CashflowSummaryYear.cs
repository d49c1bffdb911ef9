/*
 * Stores an annuity payment and returns it unchanged; indexing and interest calculation throw
 * InvalidOperationException, so callers must not treat this item as one that has sub-items or
 * accrues interest.
 */
using System;

namespace ProValCashflow
{
    public class CashflowSummaryYear : CashflowItem
    {
        /// <summary>
        /// Stays zero until SetAnnuityPayment is called.
        /// </summary>
        decimal _annuityPayment;

        public override CashflowItem this[int index]
        {
            get { throw new InvalidOperationException(); }
        }

        public override void CalculateInterest()
        {
            throw new InvalidOperationException("Summary years do not calculate interest");
        }

        public override decimal GetAnnuityPayment()
        {
            return _annuityPayment;
        }

        public override void SetAnnuityPayment(decimal value)
        {
            _annuityPayment = value;
        }
    }
}
