/*
 * Combines IThreadSafeCollection, IList and the calculator contracts into one interface and adds a
 * parameterless Sort.
 */
using System;
using System.Collections;

namespace DRABETRO.BL.Core
{
    public interface IThreadSafeCollectionSorted : IThreadSafeCollection, IList, ICollection, IEnumerable, ICalculator, ICalculatorBase, ISerializable, IDisposable
    {
        void Sort();
    }
}
