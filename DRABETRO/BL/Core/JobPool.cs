using System;
using System.Collections.Generic;
using System.Threading;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// A pool of threads that runs named background jobs again and again: each job says,
    /// through its <see cref="JobArguments"/>, when it wants to run next or that it is done.
    /// </summary>
    public class JobPool : IDisposable
    {
        public delegate void Job(JobArguments e);

        public class JobArguments
        {
            /// <summary>Milliseconds until the job runs again.</summary>
            public double NextInterval { get; set; }
            /// <summary>Set by the job to be taken out of the pool.</summary>
            public bool Stop { get; set; }
        }

        private class JobEntry
        {
            public Job Job;
            public JobArguments Arguments;
            public int SleepTime;
            public DateTime Due;
            public bool Running;
        }

        /// <summary>
        /// No pool runs jobs while this is set (the default, until the program starts the UI).
        /// </summary>
        public static bool Disable
        {
            // Locks are taken in the order _pools then each pool's _jobs, and code taking both
            // must keep that order. Enabling starts threads for pools that already have jobs.
            // Disabling wakes waiting threads so they see the flag and exit.
            get { return _disable; }
            set
            {
                _disable = value;
                lock (_pools)
                    foreach (JobPool pool in _pools.ToArray())
                        lock (pool._jobs)
                        {
                            if (value)
                                Monitor.PulseAll(pool._jobs);
                            else
                                pool.startThreads();
                        }
            }
        }
        /// <summary>
        /// This is volatile so running threads see a change without taking a lock. It starts true,
        /// so no job runs until something sets it false.
        /// </summary>
        private static volatile bool _disable = true;

        /// <summary>Every pool runs its jobs on one thread.</summary>
        public static bool SingleCore { get; set; }

        /// <summary>The most threads that one pool starts.</summary>
        public static int MaxThreads { get; set; } = int.MaxValue;

        /// <summary>
        /// It is changed only through Interlocked and read without a lock, so _IsCalculating is
        /// only a snapshot.
        /// </summary>
        private static int _calculationCounter;
        private static readonly List<JobPool> _pools = new List<JobPool>();

        /// <summary>Whether a calculation is running in a pool's job.</summary>
        public static bool _IsCalculating { get { return _calculationCounter > 0; } }

        public static void IncrementCalculationCounter()
        {
            Interlocked.Increment(ref _calculationCounter);
        }

        public static void DecrementCalculationCounter()
        {
            Interlocked.Decrement(ref _calculationCounter);
        }

        private readonly string _name;
        private readonly List<JobEntry> _jobs = new List<JobEntry>();
        private readonly List<Thread> _threads = new List<Thread>();
        private readonly int _maxThreads;
        private readonly bool _isBackground;
        private volatile bool _disposed;

        public JobPool(string name, int threads) : this(name, threads, true)
        {
        }

        public JobPool(string name, int threads, bool isBackground)
        {
            _name = name;
            // At least one thread, even when threads is 0 or negative.
            _maxThreads = Math.Max(1, threads);
            _isBackground = isBackground;
            lock (_pools)
                _pools.Add(this);
        }

        private int ThreadCount
        {
            // SingleCore overrides both limits. Otherwise, for example, threads 4 with MaxThreads
            // 2 gives 2.
            get { return SingleCore ? 1 : Math.Max(1, Math.Min(_maxThreads, MaxThreads)); }
        }

        public void StartBackgroundJob(string name, Job job)
        {
            // Due now, and repeats every 100 ms unless the job changes NextInterval.
            StartBackgroundJob(name, 0, 100, 100, job);
        }

        public void StartBackgroundJob(string name, int interval, Job job)
        {
            // The rest time is capped at 100 ms. For example, interval 500 rests at least 100 ms,
            // and the next run comes max(100, 500) = 500 ms after the end.
            StartBackgroundJob(name, 0, Math.Min(interval, 100), interval, job);
        }

        /// <summary>
        /// Runs <paramref name="job"/> after <paramref name="startWaitTime"/> ms, then every
        /// <see cref="JobArguments.NextInterval"/> ms (first <paramref name="interval"/>), resting
        /// at least <paramref name="sleepTime"/> ms between two runs unless the jobs are elevated.
        /// </summary>
        public void StartBackgroundJob(string name, int startWaitTime, int sleepTime, int interval, Job job)
        {
            // Null jobs and jobs added after Dispose are dropped without notice.
            if (job == null || _disposed)
                return;

            lock (_jobs)
            {
                // SleepTime is at least 1 ms, and a negative start wait means due now.
                _jobs.Add(new JobEntry
                {
                    Job = job,
                    Arguments = new JobArguments { NextInterval = interval },
                    SleepTime = Math.Max(1, sleepTime),
                    Due = DateTime.UtcNow.AddMilliseconds(Math.Max(0, startWaitTime))
                });

                // Called inside the lock, as startThreads requires.
                startThreads();
            }
        }

        /// <summary>
        /// Starts threads up to one for each job, as many as the pool may have. Call with the lock held.
        /// </summary>
        private void startThreads()
        {
            if (Disable || _disposed)
                return;
            // Never more threads than jobs. For example, 3 jobs with a ThreadCount of 8 start 3
            // threads.
            while (_threads.Count < Math.Min(ThreadCount, _jobs.Count))
            {
                Thread thread = new Thread(Run)
                {
                    IsBackground = _isBackground,
                    Name = string.Format("{0} #{1}", _name, _threads.Count + 1)
                };
                _threads.Add(thread);
                thread.Start();
            }
            // Wakes the waiting threads so they rescan, because a new job may already be due.
            Monitor.PulseAll(_jobs);
        }

        /// <summary>
        /// Makes every waiting job due now.
        /// </summary>
        public void ElevateJobs()
        {
            // Running entries are reset too, but their Due is overwritten when their run ends.
            lock (_jobs)
            {
                DateTime now = DateTime.UtcNow;
                foreach (JobEntry entry in _jobs)
                    if (entry.Due > now)
                        entry.Due = now;
                Monitor.PulseAll(_jobs);
            }
        }

        private void Run()
        {
            while (true)
            {
                JobEntry entry = null;
                lock (_jobs)
                {
                    while (entry == null)
                    {
                        // The thread removes itself under the lock, so startThreads can start a
                        // replacement later.
                        if (_disposed || Disable || _jobs.Count == 0)
                        {
                            _threads.Remove(Thread.CurrentThread);
                            return;
                        }

                        DateTime now = DateTime.UtcNow;
                        int wait = int.MaxValue;
                        foreach (JobEntry candidate in _jobs)
                        {
                            // Running entries are skipped, so one job never runs on two threads at
                            // once.
                            if (candidate.Running)
                                continue;
                            if (candidate.Due <= now)
                            {
                                entry = candidate;
                                break;
                            }
                            // Rounds up so the thread never wakes before the job is due. For
                            // example, 2.3 ms left waits 3 ms.
                            wait = Math.Min(wait, (int)Math.Ceiling((candidate.Due - now).TotalMilliseconds));
                        }

                        if (entry == null)
                            Monitor.Wait(_jobs, wait == int.MaxValue ? 100 : Math.Max(1, wait));
                    }
                    // Marked while the lock is still held, so no other thread can take the same
                    // entry.
                    entry.Running = true;
                }

                // The job runs outside the lock, so it blocks neither the other threads nor new
                // jobs.
                try
                {
                    entry.Job(entry.Arguments);
                }
                catch (ThreadAbortException)
                {
                    // A thread abort passes through. Any other exception is swallowed, and the job
                    // is rescheduled as usual.
                    throw;
                }
                catch (Exception ex)
                {
                    HelperFuncs.Writeline(ex);
                }

                lock (_jobs)
                {
                    entry.Running = false;
                    // Stop takes effect only after the run ends. If Dispose already cleared the
                    // list, Remove finds nothing.
                    if (entry.Arguments.Stop)
                        _jobs.Remove(entry);
                    else
                        entry.Due = DateTime.UtcNow.AddMilliseconds(Math.Max(entry.SleepTime, entry.Arguments.NextInterval));
                }
            }
        }

        /// <summary>
        /// Stops the pool: its threads end after the job they are running.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before the lock so that startThreads and StartBackgroundJob already
            // refuse. The pulse lets waiting threads exit, while a running job first finishes.
            _disposed = true;
            lock (_jobs)
            {
                _jobs.Clear();
                Monitor.PulseAll(_jobs);
            }
            lock (_pools)
                _pools.Remove(this);
        }
    }
}
