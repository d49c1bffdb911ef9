/*
 * Holds pending calculation nodes in four priority queues plus a separate low-priority queue, and
 * runs them either on a background job registered with the given JobPool or on the caller's thread
 * through ComputeSynchronously. Push routes a node through chooseQueue, and DependencyCalculator
 * drains the queues highest first, up to maxCalcsPerCall nodes per run, handing each one to
 * Calculate, which re-queues some failures. The static interval and the static suspend counter are
 * shared by every instance; Push, Pop and SuspendCalculations write interval, and each job run
 * reads it as its next delay. Dispose nulls the queues, which makes the next job run stop itself.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace DRABETRO.BL.Core
{
    public class CalculationWorker : IDisposable
    {
        /// <summary>
        /// Static, so all workers share it; set to 1000 while suspended, 10 on resume, 50 on Push
        /// and 100 when Pop finds nothing to take, then handed to the job as NextInterval.
        /// </summary>
        private static int interval = 1000;
        /// <summary>
        /// The worker calculates up to the parameter number (default 100) calculations per execution.
        /// </summary>
        private static int maxCalcsPerCall = 100;
        private static int maxQueueSize = 500;
        /// <summary>
        /// One shared empty argument array passed to every node's Calculate call.
        /// </summary>
        private static object[] noParams = new object[0];

        // A number of calculations at multiple priorities.
        public CalculationWorker(JobPool pool = null)
        {
            jobPool = pool;
            // These values are passed to the JobPool when the background job is registered:
            // minimum priority 10, maximum priority 1 and a 1000 ms interval.
            int minPriorityNormal = 10;
            int maxPriorityNormal = 1;
            int intervalNormal = 1000;
            
            // Without a pool no background job exists, so queued nodes run only through Pop or
            // ComputeSynchronously.
            if (jobPool != null)
                jobPool.StartBackgroundJob("Dependency Calculator", minPriorityNormal, maxPriorityNormal, intervalNormal, 
                    (JobPool.JobArguments e) => { DependencyCalculator(e); });
        }

        private int _calculating;
        private JobPool jobPool;
        /// <summary>
        /// Kept apart from the four priority queues; HasPendingCalculations and _IsBusy do not look
        /// at it.
        /// </summary>
        CalculationQueue lowPriorityQueue = new CalculationQueue();
        CalculationQueue queue1 = new CalculationQueue();
        CalculationQueue queue2 = new CalculationQueue();
        CalculationQueue queue3 = new CalculationQueue();
        CalculationQueue queue4 = new CalculationQueue();

        /// <summary>
        /// The low-priority flag wins over the node's own PriorityQueue; any PriorityQueues value
        /// outside the four cases yields null.
        /// </summary>
        private CalculationQueue chooseQueue(QueueNode node, bool isLowPriority = false)
        {
            if (isLowPriority)
                return lowPriorityQueue;
            else
                switch (node.PriorityQueue)
                {
                    case PriorityQueues.Priority1Highest:
                        return queue1;
                    case PriorityQueues.Priority2:
                        return queue2;
                    case PriorityQueues.Priority3:
                        return queue3;
                    case PriorityQueues.Priority4Lowest:
                        return queue4;
                    default:
                        return null;
                }
        }

        /// <summary>
        /// True while the counter is positive or any of the four priority queues holds a node,
        /// regardless of suspension or of the low-priority queue.
        /// </summary>
        public bool HasPendingCalculations { get { return _calculating > 0 || !queue1.IsEmpty || !queue2.IsEmpty || !queue3.IsEmpty || !queue4.IsEmpty; } }
        public bool _IsBusy { get { return !queue1.IsEmpty || !queue2.IsEmpty || !queue3.IsEmpty || !queue4.IsEmpty; } }
        public bool _IsCalculating
        {
            get
            {
                // Reports false while suspended even if nodes are queued.
                if (SuspendCalculations)
                    return false;
                if (queue1 != null && !queue1.IsEmpty)
                    return true;
                if (queue2 != null && !queue2.IsEmpty)
                    return true;
                if (queue3 != null && !queue3.IsEmpty)
                    return true;
                if (queue4 != null && !queue4.IsEmpty)
                    return true;
                return false;
            }
        }
        public bool? _IsCalculating2
        {
            get
            {
                if (SuspendCalculations)
                    return false;
                if (queue1 != null && !queue1.IsEmpty)
                    return true;
                if (queue2 != null && !queue2.IsEmpty)
                    return true;
                if (queue3 != null && !queue3.IsEmpty)
                    return true;
                if (queue4 != null && !queue4.IsEmpty)
                    return true;
                // Unlike _IsCalculating, empty queues give null here; false comes only from
                // suspension.
                return default(bool?);
            }
        }
        public bool _IsCalculating3 { get { return _calculating > 0; } }
        #region int SuspendCalculations

        /// <summary>
        /// Static nesting counter: each set to true increments it, each set to false decrements it,
        /// and calculations count as suspended while it is nonzero. Example: true, true, false
        /// leaves 1, still suspended; setting false more times than true leaves it negative, which
        /// also reads as suspended.
        /// </summary>
        static int _suspendCalculations = 0;

        /// <summary>
        /// Gets or sets a value indicating whether to suspend calculations.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public bool SuspendCalculations
        {
            get { return _suspendCalculations != 0; }
            set
            {
                if (value)
                    Interlocked.Increment(ref _suspendCalculations);
                else
                    Interlocked.Decrement(ref _suspendCalculations);

                // Re-reads the counter after the change: while still suspended the job polls every
                // 1000 ms; once it reaches zero the interval drops to 10 ms and the pool is told
                // to elevate its jobs.
                if (SuspendCalculations)
                {
                    interval = 1000;
                }
                else
                {
                    interval = 10;
                    if (jobPool != null)
                        jobPool.ElevateJobs();
                }

            }
        }
        #endregion

        /// <summary>
        /// Get the next calculation from the queue, as well as remove it from the queue.
        /// </summary>
        /// <returns></returns>
        public QueueNode Pop()
        {
            return Pop(false);
        }

        /// <summary>
        /// Discards disposed nodes, then returns the first live one; a node still instantiating is
        /// pushed back and null is returned, so the caller treats this queue as having nothing
        /// ready. The loop at the push-back runs at most once because it returns.
        /// </summary>
        private QueueNode pop(CalculationQueue queue)
        {
            if (queue.IsEmpty)
                return null;

            QueueNode ret = queue.Pop();

            while (ret != null && ret.IsDisposed)
                ret = queue.Pop();

            // Push item back onto the stack and return "null".
            // We can come back for it later when it's completely instantiated.
            while (ret != null && ret.IsInstantiating)
            {
                queue.Push(ret);
                return null;
            }

            return ret;
        }

        /// <summary>
        /// With isLowPriority only the low-priority queue is used; otherwise queues 1 to 4 are
        /// tried in order and the first non-null node wins, without falling back to the
        /// low-priority queue. While suspended or during a global update nothing is taken and the
        /// interval becomes 100 ms. Any exception is logged and null returned.
        /// </summary>
        public QueueNode Pop(bool isLowPriority)
        {
            try
            {
                CalculationQueue queue = null;
                if (isLowPriority)
                    queue = lowPriorityQueue;
                QueueNode ret = null;
                if (!SuspendCalculations && !CalculatorBase.InGlobalUpdate)
                {
                    if (queue == null) {
                        ret = pop(queue1);
                        if (ret != null) return ret;
                        ret = pop(queue2);
                        if (ret != null)   return ret;
                        ret = pop(queue3);
                        if (ret != null)return ret;
                        ret = pop(queue4);
                        return ret;
                    }
                    
                    if (queue.Count > 0)
                        ret = pop(queue);
                    else
                        interval = 100;
                }
                else
                    interval = 100;

                return ret;
            }
            catch (Exception ex)
            {
                HelperFuncs.Writeline(ex);
                return null;
            }
        }
        /// <summary>
        /// This method is used to add new calculations to the queue
        /// </summary>
        /// <param name="calc"></param>
        public void Push(QueueNode calc)
        {
            Push(calc, false);
        }

        /// <summary>
        /// Sets the shared interval to 50 ms and elevates the pool's jobs only when the chosen
        /// queue goes from empty to non-empty, so pushes into a busy queue do not signal again.
        /// </summary>
        public void Push(QueueNode calc, bool isLowPriority)
        {
            CalculationQueue queue = chooseQueue(calc, isLowPriority);
            interval = 50;
            bool wasEmpty = queue.Count == 0;
            queue.Push(calc);
            if (wasEmpty && jobPool != null)
                jobPool.ElevateJobs();
        }

        // An internal function to preform the actual calculation.
        private void DependencyCalculator(JobPool.JobArguments e)
        {
            // Dispose nulls the queues, so a run after disposal tells the pool to stop this job.
            if (queue1 == null || queue2 == null || queue3 == null || queue4 == null)
            {
                e.Stop = true;
                return;
            }

            // During a global update the queues are left untouched and the run is simply
            // rescheduled.
            if (CalculatorBase.InGlobalUpdate)
            {
                e.NextInterval = interval;
                return;
            }

            bool keepGoing = true;
            int remainingCalcs = maxCalcsPerCall;
            // A run ends when Calculate returns false, nothing is left to take, calculations are
            // suspended, a global update starts, or maxCalcsPerCall nodes have run. Example: with
            // 250 nodes queued, this run calculates 100 and the rest wait for the next runs after
            // NextInterval.
            while (keepGoing && !SuspendCalculations && !CalculatorBase.InGlobalUpdate && remainingCalcs > 0)
            {
                QueueNode qn = null;
                PriorityQueues? sourceQueue = null;
                try
                {
                    Thread.Sleep(1);
                    if (!queue1.IsEmpty)
                    {
                        qn = pop(queue1);
                        sourceQueue = PriorityQueues.Priority1Highest;
                    }
                    // If queue 1 gave nothing while a queue 1 node is still in progress, the
                    // iteration restarts instead of moving to lower queues, so lower-priority work
                    // does not run ahead of it; remainingCalcs is not reduced, so this repeats
                    // every millisecond until that count drops.
                    if (qn == null && _inProgressQueue1 > 0)
                        continue;
                    if (qn == null)
                    {
                        if (!queue2.IsEmpty)
                        {
                            qn = pop(queue2);
                            sourceQueue = PriorityQueues.Priority2;
                        }
                        if (qn == null && _inProgressQueue2 > 0)
                            continue;
                    }
                    if (qn == null)
                    {
                        if (!queue3.IsEmpty)
                        {
                            qn = pop(queue3);
                            sourceQueue = PriorityQueues.Priority3;
                        }
                        if (qn == null && _inProgressQueue3 > 0)
                            continue;
                    }
                    if (qn == null)
                    {
                        if (!queue4.IsEmpty)
                        {
                            qn = pop(queue4);
                            sourceQueue = PriorityQueues.Priority4Lowest;
                        }
                        if (qn == null && _inProgressQueue4 > 0)
                            continue;
                    }
                    // The low-priority queue is only reached when every priority queue gave
                    // nothing and none has work in progress.
                    if (qn == null && !lowPriorityQueue.IsEmpty)
                    {
                        qn = pop(lowPriorityQueue);
                        sourceQueue = null;
                    }

                    // A null sourceQueue selects the low-priority counter, including when nothing
                    // was popped; the finally block decrements whichever counter the same
                    // sourceQueue selects.
                    if (!sourceQueue.HasValue)
                        Interlocked.Increment(ref _inProgressLowPriorityQueue);
                    else
                        switch (sourceQueue.Value)
                        {
                            case PriorityQueues.Priority1Highest:
                                Interlocked.Increment(ref _inProgressQueue1);
                                break;
                            case PriorityQueues.Priority2:
                                Interlocked.Increment(ref _inProgressQueue2);
                                break;
                            case PriorityQueues.Priority3:
                                Interlocked.Increment(ref _inProgressQueue3);
                                break;
                            case PriorityQueues.Priority4Lowest:
                                Interlocked.Increment(ref _inProgressQueue4);
                                break;
                        }

                    // A null node means nothing was ready, so the run ends here.
                    if (qn != null)
                    {
                        remainingCalcs--;
                        keepGoing = Calculate(qn);
                    }
                    else
                        keepGoing = false;
                }
                finally
                {
                    if (!sourceQueue.HasValue)
                        Interlocked.Decrement(ref _inProgressLowPriorityQueue);
                    else
                        switch (sourceQueue.Value)
                        {
                            case PriorityQueues.Priority1Highest:
                                Interlocked.Decrement(ref _inProgressQueue1);
                                break;
                            case PriorityQueues.Priority2:
                                Interlocked.Decrement(ref _inProgressQueue2);
                                break;
                            case PriorityQueues.Priority3:
                                Interlocked.Decrement(ref _inProgressQueue3);
                                break;
                            case PriorityQueues.Priority4Lowest:
                                Interlocked.Decrement(ref _inProgressQueue4);
                                break;
                        }
                }
            }
            e.NextInterval = interval;
        }

        /// <summary>
        /// Returns true only when the node calculated without an exception or was already disposed
        /// and skipped. Cancellation and CalculationException re-queue the node through Push, which
        /// files it by its PriorityQueue even if it came from the low-priority queue, and return
        /// false to end the run. Out of memory waits 5 s, forces a collection and re-queues.
        /// TargetInvocationException is logged with the node's description and the node dropped;
        /// any other exception is logged and the node dropped.
        /// </summary>
        bool Calculate(QueueNode calc)
        {
            if (calc == null)
                return false;

            try
            {
                if (!calc.IsDisposed)
                    calc.Calculate(noParams);
            }
            catch (OperationCanceledException)
            {
                Push(calc);
                return false;
            }
            catch (CalculationException)
            {
                Push(calc);
                return false;
            }
            catch (OutOfMemoryException)
            {
                Thread.Sleep(5000); // Give the system 5 seconds to clean-up after itself.
                // Collects and then waits for finalizers before the node is queued again.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Push(calc);
                return false;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                HelperFuncs.Writeline(string.Format("Failed to update {0} : {1}", calc.LongDescription, ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                HelperFuncs.Writeline(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Remove calculations associated to the specified CalculatorBase
        /// </summary>
        public void DeleteAllCalcsByRef(ICalculatorBase reference)
        {
            // Applies the removal to all five queues; nodes already taken for calculation are not
            // affected.
            lowPriorityQueue.DeleteAllCalcsByRef(reference);
            queue1.DeleteAllCalcsByRef(reference);
            queue2.DeleteAllCalcsByRef(reference);
            queue3.DeleteAllCalcsByRef(reference);
            queue4.DeleteAllCalcsByRef(reference);
        }

        /// <summary>
        /// Clear the calculation queue
        /// </summary>
        public void Clear()
        {
            // Empties all five queues; in-progress counters and nodes already taken are left as
            // they are.
            lowPriorityQueue.Clear();
            queue1.Clear();
            queue2.Clear();
            queue3.Clear();
            queue4.Clear();
        }

        #region IDisposable Members
        /// <summary>
        /// Read by the ComputeSynchronously loop and cleared by Dispose to end it.
        /// </summary>
        bool _keepRunning_ = true;

        /// <summary>
        /// Runs nodes on the calling thread, priority queues first and then the low-priority queue;
        /// Calculate's result is ignored, so failures do not stop the loop. Each node taken resets
        /// attempts to 5; each empty Pop, which includes being suspended or in a global update,
        /// sleeps 100 ms, so about half a second of nothing ready ends the loop.
        /// </summary>
        public void ComputeSynchronously()
        {
            try
            {
                int attempts = 5;

                while (_keepRunning_)
                {
                    QueueNode qn = Pop(false);

                    if (qn == null) qn = Pop(true);

                    if (qn != null)
                    {
                        Calculate(qn);

                        attempts = 5;
                        continue;
                    }

                    if (attempts <= 0)
                        break;
                    Thread.Sleep(100);
                    attempts--;
                }
            }
            catch (Exception ex)
            {
                HelperFuncs.Writeline(ex);
            }
        }

        /// <summary>
        /// De-allocate CalculationWorker.
        /// </summary>
        public void Dispose()
        {
            // Clearing the flag first lets a running ComputeSynchronously loop exit; the queues
            // are then emptied, disposed and nulled, and the null queues make the next background
            // run stop the job.
            _keepRunning_ = false;
            Clear();
            if (lowPriorityQueue != null) lowPriorityQueue.Dispose();
            lowPriorityQueue = null;
            if (queue1 != null) queue1.Dispose();
            queue1 = null;
            if (queue2 != null) queue2.Dispose();
            queue2 = null;
            if (queue3 != null) queue3.Dispose();
            queue3 = null;
            if (queue4 != null) queue4.Dispose();
            queue4 = null;
        }
        #endregion

        /// <summary>
        /// Counts of nodes per source queue currently taken by DependencyCalculator, changed only
        /// through Interlocked and read to hold back lower queues while a higher one has work in
        /// progress.
        /// </summary>
        private int _inProgressQueue1;
        private int _inProgressQueue2;
        private int _inProgressQueue3;
        private int _inProgressQueue4;
        private int _inProgressLowPriorityQueue;
    }
}
