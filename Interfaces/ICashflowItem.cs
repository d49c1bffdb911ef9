/*
 * A named cashflow item with a budget, whose monthly values can be read as a sequence or by index.
 */
using System.Collections.Generic;

namespace Interfaces
{
    public interface ICashflowItem
    {
        IEnumerable<ICashflowMonth> GetCashflowMonths();

        ICashflowMonth GetCashflowMonth(int index);

        decimal GetBudget();

        string GetName();
    }
}
