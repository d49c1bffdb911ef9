/*
 * Declares a generic value holder: a typed Value, one-way binding from a lambda expression,
 * two-way binding to another holder of the same type, disposal and parsing.
 */
using System;
using System.Linq.Expressions;

namespace DRABETRO.BL.Core
{

    public interface IBindable<T> : IBindable, IDisposable, IParseable
    {
        T BindOneWay(Expression<Func<T>> lambda);
        T BindOneWayAndGetValue(Expression<Func<T>> lambda);
        T BindOneWayAndSetValue(Expression<Func<T>> lambda);
        T BindTwoWay(IBindable<T> bound);
        T BindTwoWayAndGetValue(IBindable<T> bound);
        T BindTwoWayAndSetValue(IBindable<T> bound);
        T Value { get; set; }
    }
}
