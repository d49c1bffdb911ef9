using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Passed to methods that take no parameters, whatever the caller supplies.
        /// </summary>
        private static readonly object[] noParams = new object[0];
        /// <summary>
        /// 1 while the node sits in a queue and 0 otherwise. It is changed only through
        /// Interlocked.
        /// </summary>
        private int _queued;

        public QueueNode(ICalculatorBase instance, MethodInfo method)
        {
            Instance = instance;
            Method = method;
            // [PriorityQueue] is looked up on the calculator's class and its base classes. With no
            // attribute, or no instance, the node goes to Priority2.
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

        private HashSet<DependencyHelper> _dependsOn;
        private HashSet<DependencyHelper> _affects;

        /// <summary>
        /// Whether this node should wait for <paramref name="other"/>: a calculation of the same
        /// calculator that writes ([Affects]) something this one depends on.
        /// </summary>
        internal bool WaitsFor(QueueNode other)
        {
            // Only nodes of one CalculatorBase instance can order each other, and a node never
            // waits for itself.
            if (other == this || other.Method == null || Method == null || !ReferenceEquals(other.Instance, Instance) || !(Instance is CalculatorBase))
                return false;
            // Both key sets are computed on first use and kept on the node: false gives the keys
            // this method depends on, true the keys the other method affects.
            if (_dependsOn == null)
                _dependsOn = CalculatorBase.methodKeys(Instance.GetType(), Method, false);
            if (other._affects == null)
                other._affects = CalculatorBase.methodKeys(other.Instance.GetType(), other.Method, true);
            return _dependsOn.Overlaps(other._affects);
        }

        /// <summary>Marks the node as queued; false when it already was.</summary>
        internal bool TryMarkQueued()
        {
            // Exchange writes 1 and returns the old value, so of several concurrent pushes only
            // the one that sees 0 queues the node.
            return Interlocked.Exchange(ref _queued, 1) == 0;
        }

        internal void MarkDequeued()
        {
            // Cleared so that the node can be pushed again.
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
    /// The nodes of one priority, each at most once, first in first out except that a node
    /// waits for the queued calculations of its calculator that write what it depends on.
    /// </summary>
    public class CalculationQueue : IDisposable
    {
        private readonly ThreadSafeLinkedList<QueueNode> _nodes = new ThreadSafeLinkedList<QueueNode>();

        public bool IsEmpty { get { return _nodes.IsEmpty; } }
        public int Count { get { return _nodes.Count; } }

        public void Push(QueueNode node)
        {
            // Pushing a node that is already queued does nothing, so each node is in the queue at
            // most once.
            if (node != null && node.TryMarkQueued())
                _nodes.AddLast(node);
        }

        /// <summary>
        /// Takes out the first node that waits for no other queued node (the first node when all wait).
        /// </summary>
        public QueueNode Pop()
        {
            while (!_nodes.IsEmpty)
            {
                // Only the first lookAhead (50) non-null nodes are examined. A node further back
                // is not a candidate even when all 50 wait.
                QueueNode[] waiting = _nodes.Where(n => n != null).Take(lookAhead).ToArray();
                if (waiting.Length == 0)
                    break;
                // Example: A depends on X, and B, queued after A, affects X. A waits, so B is
                // taken first. When every examined node waits for another, the head is taken so
                // the queue still moves.
                QueueNode node = waiting.FirstOrDefault(n => !waiting.Any(n.WaitsFor)) ?? waiting[0];
                // Remove fails when another thread took the node in the meantime, and the loop
                // then looks again.
                if (_nodes.Remove(node))
                {
                    // Cleared before the node runs, so a push made during its run queues it again.
                    node.MarkDequeued();
                    return node;
                }
            }
            return null;
        }

        private const int lookAhead = 50;

        /// <summary>
        /// Takes out the nodes of <paramref name="reference"/> and of everything under it.
        /// </summary>
        public void DeleteAllCalcsByRef(ICalculatorBase reference)
        {
            // Walks a copy so that nodes can be removed during the walk.
            foreach (QueueNode node in _nodes.ToArray())
            {
                // A node matches when the reference is its own calculator or any ancestor reached
                // through ParentElement.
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
            // Popped one at a time so that each node's queued mark is cleared. A mark left at 1
            // would make later pushes of that node do nothing.
            while ((node = _nodes.Pop()) != null)
                node.MarkDequeued();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
