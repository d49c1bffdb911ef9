using System.Threading;
using System;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Simple IDLinkList Node that has references to both sides.
    /// </summary>
    public class Node<TT>: IDisposable
        where TT : class
    {
        /// <summary>
        /// A reference to the next Node
        /// </summary>
        private Node<TT> _next;
        /// <summary>
        /// A reference to the previous Node
        /// </summary>
        private Node<TT> _previous;
        /// <summary>
        /// A internal counter that increases when the Node is read.
        /// A write can only start when readcount is 0
        /// </summary>
        private int _readCount = 0;
        /// <summary>
        /// A internal counter that is set when the node is written.
        /// A read can only start when writecount is 0
        /// </summary>
        private int _writeCount = 0;

        /// <summary>
        /// Constructor of the Node class.... its impossible to create a node without object or links.
        /// </summary>
        /// <param name="value">Value of the Node</param>
        /// <param name="previous">Previous Node</param>
        /// <param name="next">Next Node</param>
        public Node(TT value, Node<TT> previous, Node<TT> next)
        { 
            Value = value;
            _previous = previous;
            _next = next; 
        }
        
        /// <summary>
        /// Auto prop for the Value that's in the Node.
        /// </summary>
        public TT Value { get; set; }
        /// <summary>
        /// Method that starts a read access on the node links.
        /// </summary>
        internal void BeginRead()
        {
            // Thread.Sleep(0) gives up the rest of the time slice. There is no timeout, so reads
            // wait for as long as a writer holds the node.
            while (_writeCount != 0)
                Thread.Sleep(0); // CPU is now free, sleep philosophy.
            Interlocked.Increment(ref _readCount);
        }

        /// <summary>
        /// Method that ends a read access.
        /// </summary>
        internal void EndRead()
        {
            // Must pair with exactly one BeginRead. An extra call leaves the count below zero, and
            // BeginWrite then waits for it to return to 0.
            Interlocked.Decrement(ref _readCount);
        }

        /// <summary>
        /// Lock the Write of the node.
        /// </summary>
        internal void BeginWrite()
        {
            // The compare-exchange claims the single writer slot by moving it from 0 to 1 before
            // readers are drained. A second writer spins here until EndWrite returns the slot to
            // 0.
            while (Interlocked.CompareExchange(ref _writeCount, 1, 0) != 0)
                Thread.Sleep(0);
            // While the writer slot is held, new readers spin in BeginRead, so this only waits for
            // readers already inside to call EndRead.
            while (!object.Equals(_readCount, 0))
                Thread.Sleep(0);
        }

        /// <summary>
        /// Unlock the writecount.
        /// </summary>
        internal void EndWrite()
        {
            // Moves the writer slot from 1 back to 0. Call this only after BeginWrite on the same
            // node.
            Interlocked.Decrement(ref _writeCount);
        }
        
        /// <summary>
        /// Property for the Next Node.
        /// Get is protected by Read Lock, Set by Write Lock
        /// </summary>
        public Node<TT> Next 
        { 
            get
            {
                BeginRead();
                // The link is copied while the read count is held, so the returned node can change
                // as soon as EndRead runs.
                Node<TT> n = _next;
                EndRead();
                return n;
            }
            set
            {
                BeginWrite();
                _next = value;
                EndWrite();
            }
        }

        /// <summary>
        /// Property for the Previous Node
        /// Get is protected by Read Lock, Set by Write Lock
        /// </summary>
        public Node<TT> Previous 
        { 
            get
            {
                BeginRead();
                Node<TT> n = _previous;
                EndRead();
                return n;
            }
            set
            {
                BeginWrite();
                _previous = value;
                EndWrite();
            }
        }
        
        /// <summary>
        /// ToString override method to print the debug.
        /// </summary>
        /// <returns>[previous.value] &lt; [value] &lt; [next.value]</returns>
        public override string ToString()
        {
            // Each neighbour is read through its own read lock. A neighbour whose Value is null,
            // as after Dispose, throws here.
            return String.Format("{0} < {1} < {2}", Previous == null ? "-" : Previous.Value.ToString(), Value, Next == null ? "-" : Next.Value.ToString());
        }

        #region IDisposable Members
        /// <summary>
        /// Dispose method to clear the Node.
        /// </summary>
        public virtual void Dispose()
        {
            // Fields are cleared directly rather than through the locked properties, so no other
            // thread should be using the node during Dispose.
            Value = default(TT);
            _next = null;
            _previous = null;
        }

        #endregion
    }
}
