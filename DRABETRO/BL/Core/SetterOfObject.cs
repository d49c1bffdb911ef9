/*
 * Reads and writes one field or property of a target object through reflection, for one end of a
 * binding. The member and target are fixed at construction; both Get and Set work out at each call
 * whether the member is a field or a property, and both do nothing useful after Dispose.
 */
using System;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// One end of a binding: reads and writes a field or property of a target object.
    /// </summary>
    public class SetterOfObject<T> : IDisposable
    {
        private MemberInfo _member;
        private object _target;

        public SetterOfObject(MemberInfo member, object target)
        {
            _member = member;
            _target = target;
        }

        public T Get()
        {
            object value = null;
            if (_member is FieldInfo)
                value = ((FieldInfo)_member).GetValue(_target);
            else if (_member is PropertyInfo)
                value = ((PropertyInfo)_member).GetValue(_target, null);
            // A null value, or a member that is neither field nor property, gives default(T); a
            // value of another type throws on the cast.
            return value == null ? default(T) : (T)value;
        }

        public void Set(T value)
        {
            // A member that is neither field nor property is silently not written.
            if (_member is FieldInfo)
                ((FieldInfo)_member).SetValue(_target, value);
            else if (_member is PropertyInfo)
                ((PropertyInfo)_member).SetValue(_target, value, null);
        }

        public void Dispose()
        {
            _member = null;
            _target = null;
        }
    }
}
