/*
 * One dated month of a cashflow, whose decimal value can be read and replaced.
 */
using System;

namespace Interfaces
{
    public interface ICashflowMonth
    {
        DateTime GetDate();
        Decimal GetValue();

        void SetValue(Decimal value);
    }
}
