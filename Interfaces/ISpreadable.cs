/*
 * Spreading setup made of a spread method, the available curves with a current one, and from and
 * to date options. All of these are read and written through get and set pairs, and Reset is also
 * declared.
 */
using System.Collections.Generic;

namespace Interfaces
{
    /// <summary>
    /// The sentinels Different (-2) and None (-1) are negative and the methods run 1–14, so zero,
    /// the default value, names no member.
    /// </summary>
    public enum SpreadMethods
    {
        Different = -2,
        None = -1,
        Manual = 1,
        Curve = 2,
        ByPercent = 3,
        ByValue = 4,
        Auto = 5,
        Average = 6,
        Hybrid = 7,
        InputEvenly = 8,
        EvenlyFromX = 9,
        EvenlyToX = 10,
        ExclusiveSinglePeriod = 11,
        OnCompletion = 12,
        NoSpread = 13,
        Monthly = 14
    }

    /// <summary>
    /// None is -1 and the options run 1–4, so the default value of zero is again not a member.
    /// </summary>
    public enum SpreadingDateOptions
    {
        None = -1,
        Date = 1,
        Event = 2,
        Month = 3,
        Offset = 4
    }

    public interface ISpreadable
    {
        SpreadMethods GetSpreadMethod();
        void SetSpreadMethod(SpreadMethods method);
        IEnumerable<ICurve> GetCurves();
        ICurve GetCurrentCurve();
        void SetCurrentCurve(ICurve curve);
        SpreadingDateOptions GetSpreadingFromOption();
        void SetSpreadingFromOption(SpreadingDateOptions option);
        SpreadingDateOptions GetSpreadingToOption();
        void SetSpreadingToOption(SpreadingDateOptions option);
        void Reset();
    }
}
