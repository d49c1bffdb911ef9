/*
 * Lists of class items that are thread safe and disposable.
 */
using System;
using System.Collections.Generic;

namespace DRABETRO.BL.Core
{
    public interface IThreadSafeLinkedList<T> : IList<T>, IDisposable
        where T : class
    {
    }
}
