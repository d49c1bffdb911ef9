/*
 * Declares priority levels and the base contract for elements linked in a parent tree: parent
 * links, lifecycle flags, a unique identifier, queue node lookup by method, and sax-prefixed hooks
 * taking attribute names and values, element names and text content.
 */
using System;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Aliases share the four numeric levels, e.g. Critical and PriorityQueueLevel1Item are both 1,
    /// so both can't be case labels in one switch.
    /// </summary>
    public enum PriorityQueues
    {
        Priority1Highest = 1,
        Priority2 = 2,
        Priority3 = 3,
        Priority4Lowest = 4,
        Critical = Priority1Highest,
        PriorityQueueLevel1Item = Priority1Highest,
        HIGH = Priority2,
        Fast = Priority2,
        OnLoanUpdated = Priority2,
        Valuation = Priority3,
        Questions = Priority3,
        UI = Priority4Lowest,
        NotNeedingCalculate = Priority4Lowest
    }

    public interface ICalculatorBase : ISerializable, IDisposable
    {
        PropertyInfo ParentProperty { get; set; }
        ICalculator ParentElement { get; set; }
        ICalculator TopParentElement { get; }
        bool IsInstantiating { get; }
        bool IsDisposing { get; set; }
        bool IsDisposed { get; set; }

        int GetUniqueIdentifier();
        QueueNode GetQueueNode(MethodInfo method);
        bool saxDeserialiseAttribute(string name, string value);
        ICalculatorBase saxDeserialiseElement(string name);
        void saxDeserialiseContent(string content);
        ICalculatorBase saxGetNewInstance();

        bool saxIgnoreMe();

        bool saxCustomDeserialize();

        void saxFinishCustomDeserialization();
    }
}
