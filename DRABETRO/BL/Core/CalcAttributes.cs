using System;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Marks a calculation method: <see cref="CalculatorBase.RecalcAll(bool)"/> runs it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class CalcAttribute : Attribute
    {
    }

    /// <summary>
    /// Placed on a <see cref="CalculatorBase"/> method that is triggered when the named property changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class DependsAttribute : Attribute
    {
        readonly string _propertyName;

        public DependsAttribute(string propertyName)
        {
            _propertyName = propertyName;
        }

        public string PropertyName { get { return _propertyName; } }
    }

    /// <summary>
    /// The calculation queue that the calculations of a calculator go to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class PriorityQueueAttribute : Attribute
    {
        readonly PriorityQueues _queue;

        public PriorityQueueAttribute(PriorityQueues queue)
        {
            _queue = queue;
        }

        public PriorityQueues Queue { get { return _queue; } }
    }

    /// <summary>
    /// The item type that the DTD shows for a collection whose item type is not generic.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DtdReplaceTypeAttribute : Attribute
    {
        readonly Type _type;

        public DtdReplaceTypeAttribute(Type type)
        {
            _type = type;
        }

        public Type Type { get { return _type; } }
    }
}
