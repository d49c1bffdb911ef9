/*
 * Keeps state for call tracing: a lock-protected map of call keys to flags, and a list of log
 * lines. The two can be cleared together, and the log can be copied to the clipboard as one block
 * of text. A key identifies a call by the context object's hash code and type name, the caller
 * name and the argument values; a display key adds the thread and the time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Windows;
using System.Threading;

namespace DRABETRO.BL.Core
{
    public class Tracer
    {
        private static TraceCache _callCache = new TraceCache();

        /// <summary>
        /// Wraps a dictionary so many threads can read at once while writes take the exclusive
        /// lock. Every operation enters and leaves the lock within one call.
        /// </summary>
        private class TraceCache : IDisposable
        {
            private Dictionary<string, bool> _callCache;
            private ReaderWriterLockSlim _callCacheLock;

            public TraceCache()
            {
                _callCache = new Dictionary<string, bool>();
                _callCacheLock = new ReaderWriterLockSlim();
            }

            public bool ContainsKey(string key)
            {
                try
                {
                    _callCacheLock.EnterReadLock();
                    return _callCache.ContainsKey(key);
                }
                finally
                {
                    _callCacheLock.ExitReadLock();
                }
            }

            /// <summary>
            /// Reading a key that was never set throws KeyNotFoundException, as the underlying
            /// dictionary does, so check ContainsKey first. Setting a key adds or overwrites it.
            /// </summary>
            public bool this[string key]
            {
                get
                {
                    try
                    {
                        _callCacheLock.EnterReadLock();
                        return _callCache[key];
                    }
                    finally
                    {
                        _callCacheLock.ExitReadLock();
                    }
                }
                set
                {
                    try
                    {
                        _callCacheLock.EnterWriteLock();
                        _callCache[key] = value;
                    }
                    finally
                    {
                        _callCacheLock.ExitWriteLock();
                    }
                }
            }

            public void Clear()
            {
                try
                {
                    _callCacheLock.EnterWriteLock();
                    _callCache.Clear();
                }
                finally
                {
                    _callCacheLock.ExitWriteLock();
                }
            }

            /// <summary>
            /// Clears the map and drops both the map and the lock, so any later call on this
            /// instance throws NullReferenceException.
            /// </summary>
            public void Dispose()
            {
                if (_callCache != null)
                {
                    _callCache.Clear();
                }

                _callCache = null;
                _callCacheLock = null;
            }
        }


        /// <summary>
        /// For a context with hash 42 and type Foo, caller "Bar" and arguments 1 and "x", this
        /// yields "42-Foo-Bar(1, x)". A null argument makes ToString throw.
        /// </summary>
        private static string generateKey(object context, string caller, params object[] args)
        {
            return string.Format("{0}-{1}-{2}({3})", 
                context.GetHashCode(),
                context.GetType().Name, 
                caller, 
                string.Join(", ", args.Select(arg => arg.ToString()))
            );
        }

        /// <summary>
        /// Prefixes a key with the managed thread ID and the minutes, seconds and milliseconds of
        /// the local time, giving for example "7-03:15.250-42-Foo-Bar(1, x)".
        /// </summary>
        private static string generateDisplayKey(string key)
        {
            return string.Format("{0}-{1}-{2}", 
                Thread.CurrentThread.ManagedThreadId,
                DateTime.Now.ToString("mm:ss.fff"),
                key);
        }

        /// <summary>
        /// Preallocated for one million entries, so the backing array is reserved up front.
        /// </summary>
        private static List<string> _logs = new List<string>(1000000);

        public static void TraceCall(object context, params object[] args)
        {
        }

        public static void TraceCall(object context, MethodInfo method, params object[] args)
        {
        }

        public static void Clear()
        {
            _callCache.Clear();
            _logs.Clear();
        }

        public static void CopyToClipboard()
        {
            StringBuilder strBuilder = new StringBuilder();

            foreach (string log in _logs)
            {
                strBuilder.AppendLine(log);
            }

            // WPF's Clipboard needs a single-threaded apartment thread, such as the UI thread.
            Clipboard.SetText(strBuilder.ToString());
        }
    }
}
