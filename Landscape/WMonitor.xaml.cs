/*
 * Shows a live view of the process's threads and of pending calculation and notification counts. A
 * background thread started by the constructor polls every 100 ms, wrapping each OS thread and
 * each thread listed by ThreadsInfo in a ThreadResult. It then hands the list to the UI thread,
 * where UpdateResults merges it into the two bound ThreadResults collections and UpdateCalcsString
 * refreshes the count strings. Closing the window sets the volatile stop flag, which ends the
 * polling loop at its next check.
 */
namespace Landscape {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Landscape.Helper.ThreadedCollections.old;
    using LandscapeHelper.International;
    using LandscapeHelper;
    using MessageBox = LandscapeHelper.International.MessageBox;

    public partial class WMonitor : Window {
        public WMonitor() {
            this.InitializeComponent();

            // IsBackground lets the process exit without waiting for the polling loop;
            // UpdateThreads takes an object, so Start() without an argument passes it null.
            Thread thread = new Thread(this.UpdateThreads) {
                Name = "Thread Updater",
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Set on the UI thread to the time of the latest poll during which LightBindingSource
        /// reported a calculation in progress.
        /// </summary>
        private DateTime _lastCalculation = DateTime.Now;

        public string CalculationsSince {
            get { return (string)this.GetValue(WMonitor.CalculationsSinceProperty); }
            set { this.SetValue(WMonitor.CalculationsSinceProperty, value); }
        }

        public static readonly DependencyProperty CalculationsSinceProperty
            = DependencyProperty.Register("CalculationsSince", typeof(string), typeof(WMonitor), new UIPropertyMetadata(null));

        public string CalculationsRemaining {
            get { return (string)this.GetValue(WMonitor.CalculationsRemainingProperty); }
            set { this.SetValue(WMonitor.CalculationsRemainingProperty, value); }
        }

        public static readonly DependencyProperty CalculationsRemainingProperty
            = DependencyProperty.Register("CalculationsRemaining", typeof(string), typeof(WMonitor), new UIPropertyMetadata(null));

        public string NotificationsRemaining {
            get { return (string)this.GetValue(WMonitor.NotificationsRemainingProperty); }
            set { this.SetValue(WMonitor.NotificationsRemainingProperty, value); }
        }

        public static readonly DependencyProperty NotificationsRemainingProperty
            = DependencyProperty.Register("NotificationsRemaining", typeof(string), typeof(WMonitor), new UIPropertyMetadata(null));

        /// <summary>
        /// Collects the entries for OS threads built by UpdateThreads, merged by ID in
        /// UpdateResults.
        /// </summary>
        public ThreadResults ResultsUnmanaged {
            get { return (ThreadResults)this.GetValue(WMonitor.ResultsUnmanagedProperty); }
            set { this.SetValue(WMonitor.ResultsUnmanagedProperty, value); }
        }

        public static readonly DependencyProperty ResultsUnmanagedProperty
            = DependencyProperty.Register("ResultsUnmanaged", typeof(ThreadResults), typeof(WMonitor), new UIPropertyMetadata(null));

        /// <summary>
        /// Collects the entries for threads listed by ThreadsInfo, merged by ID the same way.
        /// </summary>
        public ThreadResults ResultsManaged {
            get { return (ThreadResults)this.GetValue(WMonitor.ResultsManagedProperty); }
            set { this.SetValue(WMonitor.ResultsManagedProperty, value); }
        }

        public static readonly DependencyProperty ResultsManagedProperty
            = DependencyProperty.Register("ResultsManaged", typeof(ThreadResults), typeof(WMonitor), new UIPropertyMetadata(null));

        /// <summary>
        /// Marked volatile so the polling thread sees the value written by Window_Closing on the UI
        /// thread rather than a cached read.
        /// </summary>
        private volatile bool stop = false;

        private void UpdateThreads(object state) {
            try {
                UpdateResultsDelegate delegat = this.UpdateResults;
                UpdateCalcsStringDelegate delegat2 = this.UpdateCalcsString;

                // The flag is checked once per iteration, so the loop may finish one more poll and
                // sleep after the window starts closing.
                while (!this.stop) {
                    try {
                        System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
                        // Results are built off the UI thread with a null parent; UpdateResults
                        // assigns the parent once they reach the UI thread.
                        List<ThreadResult> results = new List<ThreadResult>();

                        foreach (ProcessThread thread in process.Threads)
                            results.Add(new ThreadResultUnmanaged(null, thread));

                        foreach (Thread thread in ThreadsInfo.Threads)
                            results.Add(new ThreadResultManaged(null, thread));

                        // Invoke is synchronous, so this thread waits for the merge to finish on
                        // the UI thread, the only thread allowed to change these dependency
                        // properties; Background priority lets input and rendering run first.
                        this.Dispatcher.Invoke(delegat, DispatcherPriority.Background, results);

                        this.Dispatcher.Invoke(delegat2, DispatcherPriority.Background);
                    }
                    catch (Exception ex) {
                        // A failed poll is logged and the loop carries on; only exceptions
                        // escaping the loop reach the outer handler below.
                        DebugOnlyBase.Break();
                        Converter.WriteToLog(() => ex.ToString());
                    }

                    // With the synchronous invokes above, a busy UI thread stretches the interval
                    // between polls instead of queueing work.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex) {
                DebugOnlyBase.Break();
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread. The collections are created lazily on the first call. Each
        /// incoming result is matched by ID against the collection of its kind: a new ID is added,
        /// a known ID updates the existing entry, so bound items keep their identity. For example,
        /// if thread 12 was seen on the previous poll, its old entry receives the new values and
        /// the new object is discarded.
        /// </summary>
        private void UpdateResults(List<ThreadResult> results) {
            if (this.ResultsUnmanaged == null)
                this.ResultsUnmanaged = new ThreadResults(System.Diagnostics.Process.GetCurrentProcess());

            else
                this.ResultsUnmanaged.Update(System.Diagnostics.Process.GetCurrentProcess());

            if (this.ResultsManaged == null)
                this.ResultsManaged = new ThreadResults(System.Diagnostics.Process.GetCurrentProcess());

            foreach (ThreadResult result in results) {
                if (result is ThreadResultUnmanaged) {
                    result.Parent = this.ResultsUnmanaged;
                    ThreadResult result2 = this.ResultsUnmanaged[result.ID];
                    if (result2 == null)
                        this.ResultsUnmanaged.Add(result);

                    else
                        result2.Update(result);
                }

                else {
                    result.Parent = this.ResultsManaged;
                    ThreadResult result2 = this.ResultsManaged[result.ID];
                    if (result2 == null)
                        this.ResultsManaged.Add(result);

                    else
                        result2.Update(result);
                }
            }

            // Called after every result has been merged, so each collection works on the complete
            // set for this poll.
            this.ResultsUnmanaged.Update();
            this.ResultsManaged.Update();

            if (LightBindingSource._IsCalculating) {
                this._lastCalculation = DateTime.Now;

            }
        }

        private delegate void UpdateResultsDelegate(List<ThreadResult> results);

        private delegate void UpdateCalcsStringDelegate();

        /// <summary>
        /// Reads the static counts from LightBindingSource; for example 3 pending calculations show
        /// as "3 calculations left".
        /// </summary>
        private void UpdateCalcsString() {
            this.CalculationsRemaining = string.Format("{0} calculations left", LightBindingSource.CalculationsRemaining);
            this.NotificationsRemaining = string.Format("{0} notifications left", LightBindingSource.NotificationsRemaining);
        }

        /// <summary>
        /// Only signals the polling thread; the window still closes, and the loop exits at its next
        /// check.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            this.stop = true;
        }

        /// <summary>
        /// Pressing Enter pushes a bound TextBox's text to its source at once instead of waiting
        /// for focus loss; a TextBox without a Text binding is left alone.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                BindingExpression expr = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (expr != null)
                    expr.UpdateSource();
            }
        }
    }
}
