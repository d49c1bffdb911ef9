/*
 * Stores a new value in a backing field and raises PropertyChanged if it changed. The property
 * name comes from the lambda's member, and the sender is the object that lambda reads the member
 * from.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DRABETRO.ChromeBrowser.Mvvm
{
    public static class PropertyChangedExtensionMethods
    {
        public static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value, Expression<Func<T>> memberExpression)
        {
            if (memberExpression == null)
            {
                throw new ArgumentNullException("memberExpression");
            }
            MemberExpression memberExpression2 = memberExpression.Body as MemberExpression;
            if (memberExpression2 == null)
            {
                throw new ArgumentException("Lambda must return a property.");
            }

            // Equal values leave the field untouched and return false without raising an event.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // Only a member read off a constant, as in () => this.Name, raises the event;
            // otherwise the field still changes and true is returned silently.
            ConstantExpression constantExpression = memberExpression2.Expression as ConstantExpression;
            if (constantExpression != null)
            {
                object sender = Expression.Lambda(constantExpression).Compile().DynamicInvoke();

                if (handler != null)
                    handler(sender, new PropertyChangedEventArgs(memberExpression2.Member.Name));
            }
            return true;
        }
    }
}
