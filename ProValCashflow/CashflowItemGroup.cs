using System;

namespace ProValCashflow
{
    /// <summary>
    /// A period made of shorter periods (a year of quarters, a quarter of months): its values are the totals over its children.
    /// </summary>
    public abstract class CashflowItemGroup : CashflowItem
    {
        protected CombinedCashflow _Cashflow;

        protected CashflowItemGroup(CombinedCashflow cashflow, DateTime startDate)
        {
            _Cashflow = cashflow;
            Date = startDate;
        }

        public MTObservableCollection<CashflowItem> Children { get; } = new MTObservableCollection<CashflowItem>();

        public override CashflowItem this[int index] => Children[index];

        public override void CalculateTotals()
        {
            SumFrom(Children);
        }

        /// <summary>
        /// The annuity payment is the total of the children's payments, down to the months. A
        /// quarter of three monthly payments of 100 gives 300.
        /// </summary>
        public override decimal GetAnnuityPayment()
        {
            decimal total = 0;
            foreach (var child in Children)
            {
                total += child.GetAnnuityPayment();
            }
            return total;
        }

        /// <summary>
        /// The children are disposed with the group, so a child must not be held by another group.
        /// </summary>
        public override void Dispose()
        {
            Children.Dispose();
            _Cashflow = null;
            base.Dispose();
        }
    }
}
