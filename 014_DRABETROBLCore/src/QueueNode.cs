using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A calculation waiting to run: a method of a calculator (or answer) that depends on
    /// something that has changed. A node is queued once however often it is pushed.
    /// </summary>
    public class QueueNode
    {
        private static readonly object[] noParams = new object[0];
        private int _queued;

        public QueueNode(ICalculatorBase instance, MethodInfo method)
        {
            Instance = instance;
            Method = method;
            PriorityQueueAttribute attr = instance == null ? null
                : instance.GetType().GetCustomAttributes(typeof(PriorityQueueAttribute), true).FirstOrDefault() as PriorityQueueAttribute;
            PriorityQueue = attr == null ? PriorityQueues.Priority2 : attr.Queue;
        }

        public ICalculatorBase Instance { get; private set; }
        public MethodInfo Method { get; private set; }
        public PriorityQueues PriorityQueue { get; private set; }

        public bool IsInstantiating { get { return Instance != null && Instance.IsInstantiating; } }
        public bool IsDisposed { get { return Instance == null || Instance.IsDisposed; } }

        public string LongDescription
        {
            get { return string.Format("{0}.{1}", Instance == null ? "-" : Instance.GetType().Name, Method == null ? "-" : Method.Name); }
        }

        /// <summary>Marks the node as queued; false when it already was.</summary>
        internal bool TryMarkQueued()
        {
            return Interlocked.Exchange(ref _queued, 1) == 0;
        }

        internal void MarkDequeued()
        {
            Interlocked.Exchange(ref _queued, 0);
        }

        /// <summary>
        /// Runs the method.
        /// </summary>
        public void Calculate(object[] parameters)
        {
            if (IsDisposed || Method == null)
                return;
            Method.Invoke(Instance, Method.GetParameters().Length == 0 ? noParams : parameters);
        }

        public override string ToString()
        {
            return LongDescription;
        }
    }

    /// <summary>
    /// The nodes of one priority, first in first out, each at most once.
    /// </summary>
    public class CalculationQueue : IDisposable
    {
        private readonly ThreadSafeLinkedList<QueueNode> _nodes = new ThreadSafeLinkedList<QueueNode>();

        public bool IsEmpty { get { return _nodes.IsEmpty; } }
        public int Count { get { return _nodes.Count; } }

        public void Push(QueueNode node)
        {
            if (node != null && node.TryMarkQueued())
                _nodes.AddLast(node);
        }

        public QueueNode Pop()
        {
            QueueNode node = _nodes.Pop();
            if (node != null)
                node.MarkDequeued();
            return node;
        }

        /// <summary>
        /// Takes out the nodes of <paramref name="reference"/> and of everything under it.
        /// </summary>
        public void DeleteAllCalcsByRef(ICalculatorBase reference)
        {
            foreach (QueueNode node in _nodes.ToArray())
            {
                for (ICalculatorBase owner = node.Instance; owner != null; owner = owner.ParentElement)
                {
                    if (ReferenceEquals(owner, reference))
                    {
                        if (_nodes.Remove(node))
                            node.MarkDequeued();
                        break;
                    }
                }
            }
        }

        public void Clear()
        {
            QueueNode node;
            while ((node = Pop()) != null)
            {
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
