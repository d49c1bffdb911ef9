namespace Landscape
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// One thread as the thread monitor (WMonitor) lists it: its ID, name, state and processor time.
    /// </summary>
    public abstract class ThreadResult : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Seen starts true, so a result added during a round survives that round's end.
        /// </summary>
        protected ThreadResult(ThreadResults parent, int id, string name, string state, TimeSpan processorTime)
        {
            Parent = parent;
            ID = id;
            Name = name;
            State = state;
            ProcessorTime = processorTime;
            Seen = true;
        }

        public ThreadResults Parent { get; set; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public string State { get; private set; }
        public TimeSpan ProcessorTime { get; private set; }

        /// <summary>
        /// The share of the process's processor time that the thread used since the last update.
        /// </summary>
        public double Usage { get; private set; }

        /// <summary>
        /// Whether the thread was found again in the last round; ThreadResults.Update() drops those that were not.
        /// </summary>
        internal bool Seen { get; set; }

        public void Update(ThreadResult result)
        {
            TimeSpan used = result.ProcessorTime - ProcessorTime;
            // The thread's share of the process's time since the last round: 50 ms of 200 ms gives
            // 0.25. It is 0 without a parent or when the process used no time.
            Usage = Parent == null || Parent.ProcessorTimeUsed <= TimeSpan.Zero ? 0 : used.TotalMilliseconds / Parent.ProcessorTimeUsed.TotalMilliseconds;
            Name = result.Name;
            State = result.State;
            ProcessorTime = result.ProcessorTime;
            Seen = true;
            // A null property name tells bindings that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    public class ThreadResultManaged : ThreadResult
    {
        public ThreadResultManaged(ThreadResults parent, Thread thread)
            : base(parent, thread.ManagedThreadId, thread.Name, thread.ThreadState.ToString(), TimeSpan.Zero)
        {
        }
    }

    public class ThreadResultUnmanaged : ThreadResult
    {
        public ThreadResultUnmanaged(ThreadResults parent, ProcessThread thread)
            : base(parent, thread.Id, string.Format("Thread {0}", thread.Id), thread.ThreadState.ToString(), TotalTime(thread))
        {
        }

        private static TimeSpan TotalTime(ProcessThread thread)
        {
            try { return thread.TotalProcessorTime; }
            catch (InvalidOperationException) { return TimeSpan.Zero; } // the thread ended meanwhile
        }
    }

    /// <summary>
    /// The threads of a process, updated each round by the thread monitor.
    /// </summary>
    public class ThreadResults : ObservableCollection<ThreadResult>
    {
        private TimeSpan _processorTime;

        public ThreadResults(Process process)
        {
            // This is the baseline, so the first ProcessorTimeUsed covers the time since
            // construction.
            _processorTime = process.TotalProcessorTime;
        }

        /// <summary>
        /// The processor time the process used between the last two updates.
        /// </summary>
        public TimeSpan ProcessorTimeUsed { get; private set; }

        /// <summary>
        /// Looks up by thread ID, not by position, and hides the position indexer when called
        /// through ThreadResults. Returns null when no thread has the ID.
        /// </summary>
        public ThreadResult this[int id]
        {
            get { return this.FirstOrDefault(r => r.ID == id); }
        }

        /// <summary>
        /// Starts a round: takes the process's processor time; the threads found in this round are marked seen again.
        /// </summary>
        public void Update(Process process)
        {
            TimeSpan time = process.TotalProcessorTime;
            ProcessorTimeUsed = time - _processorTime;
            _processorTime = time;
            foreach (ThreadResult result in this)
                result.Seen = false;
        }

        /// <summary>
        /// Ends a round: drops the threads that were not found in it.
        /// </summary>
        public void Update()
        {
            // ToList copies the unseen results first, because removing items while enumerating the
            // collection itself would throw.
            foreach (ThreadResult result in this.Where(r => !r.Seen).ToList())
                Remove(result);
        }
    }
}
