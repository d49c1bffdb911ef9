using System.Collections.Generic;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// The signals that the calculators' background jobs wait on, with their names and owners,
    /// so that stopping a calculator's threads can release the jobs that wait.
    /// </summary>
    public class ManualResetEvents
    {
        private class Entry
        {
            public string Name;
            public object Owner;
        }

        /// <summary>
        /// Keyed by the signal itself, so adding a signal again replaces its name and owner instead
        /// of adding a second entry.
        /// </summary>
        private readonly Dictionary<cManualResetEvent, Entry> _events = new Dictionary<cManualResetEvent, Entry>();

        public void Add(cManualResetEvent signal, string name, object owner)
        {
            lock (_events)
                _events[signal] = new Entry { Name = name, Owner = owner };
        }

        public void Remove(cManualResetEvent signal)
        {
            if (signal == null)
                return;
            lock (_events)
                _events.Remove(signal);
        }

        /// <summary>
        /// Sets every signal of <paramref name="owner"/>.
        /// </summary>
        internal void SetAll(object owner)
        {
            List<cManualResetEvent> signals = new List<cManualResetEvent>();
            // Owners are matched by reference, not by Equals. The signals are gathered under the
            // lock and set after it is released, so the lock is not held while they are set.
            lock (_events)
                foreach (KeyValuePair<cManualResetEvent, Entry> entry in _events)
                    if (ReferenceEquals(entry.Value.Owner, owner))
                        signals.Add(entry.Key);
            foreach (cManualResetEvent signal in signals)
                signal.Set();
        }
    }
}
