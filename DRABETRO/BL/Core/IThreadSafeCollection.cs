using System.Collections;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A collection of calculators that is itself a calculator.
    /// </summary>
    public interface IThreadSafeCollection : IList, ICalculator
    {
    }
}
