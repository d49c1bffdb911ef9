using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProValPlugin
{
    /// <summary>
    /// The window of a timer test appraisal: it shows the time since the appraisal began to open until the user
    /// stops the clock, and writes the time to the log when it is stopped or closed.
    /// </summary>
    public class TimeReport : Window
    {
        /// <summary>
        /// Timing starts when the window object is built, not when it is shown.
        /// </summary>
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        /// <summary>
        /// Every 100 ms tick refreshes the display, which shows tenths of a second. The log line
        /// shows milliseconds.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private readonly TextBlock _elapsed = new TextBlock { FontSize = 24, Margin = new Thickness(8) };
        private readonly string _appraisalName;

        public TimeReport(string appraisalName)
        {
            _appraisalName = appraisalName;
            Title = "Timer test - " + appraisalName;
            Width = 300;
            SizeToContent = SizeToContent.Height;
            Topmost = true;

            var stop = new Button { Content = "Stop", Margin = new Thickness(8) };
            stop.Click += (s, e) => Stop();
            var panel = new StackPanel();
            panel.Children.Add(_elapsed);
            panel.Children.Add(stop);
            Content = panel;

            _timer.Tick += (s, e) => ShowElapsed();
            _timer.Start();
            // Closing also stops the clock. Because of the IsRunning guard, pressing Stop and then
            // closing logs the time only once.
            Closed += (s, e) => Stop();
        }

        /// <summary>
        /// Stops the clock and logs the time taken.
        /// </summary>
        public void Stop()
        {
            // A second call does nothing, so the time is logged once.
            if (!_watch.IsRunning)
                return;
            _watch.Stop();
            _timer.Stop();
            ShowElapsed();
            Converter.WriteToLog(() => string.Format("Timer test {0}: {1:0.000} s", _appraisalName, _watch.Elapsed.TotalSeconds));
        }

        private void ShowElapsed()
        {
            _elapsed.Text = string.Format("{0:0.0} s", _watch.Elapsed.TotalSeconds);
        }
    }
}
