using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LandscapeHelper
{
	/// <summary>
	/// The program's own threads, for the thread monitor.
	/// </summary>
	public static class ThreadsInfo
	{
		/// <summary>
		/// Weak references, so listing a thread here doesn't keep its Thread object from being
		/// collected.
		/// </summary>
		private static readonly List<WeakReference> _threads = new List<WeakReference>();

		public static void Add(Thread thread)
		{
			lock (_threads)
			{
				// Entries whose thread has been collected are dropped on every add, and adding the
				// same thread again keeps a single entry.
				_threads.RemoveAll(w => !w.IsAlive);
				if (!_threads.Any(w => w.Target == thread))
					_threads.Add(new WeakReference(thread));
			}
		}

		/// <summary>
		/// The added threads that still run.
		/// </summary>
		public static List<Thread> Threads
		{
			get
			{
				// The result is a new list, so callers can enumerate it without holding the lock;
				// finished threads are left out even when not yet collected.
				lock (_threads)
					return _threads.Select(w => w.Target as Thread).Where(t => t != null && t.IsAlive).ToList();
			}
		}
	}

	/// <summary>
	/// The link to the performance checker that runs the program with "runtests": it listens on
	/// this machine, on the port given with --port.
	/// </summary>
	public static class PerformanceCheckerConnection
	{
		/// <summary>
		/// Tells the checker that this run has finished.
		/// </summary>
		public static void SendMessage(int port)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, port);
					// One UTF-8 line ending in a newline, holding the process id and the local
					// time in round-trip ("o") format.
					byte[] message = Encoding.UTF8.GetBytes(string.Format("ProVal LS {0} finished at {1:o}\n", System.Diagnostics.Process.GetCurrentProcess().Id, DateTime.Now));
					client.GetStream().Write(message, 0, message.Length);
				}
			}
			catch (SocketException ex)
			{
				// Only socket errors are caught: a checker that isn't listening is logged and the
				// run goes on, while other exceptions reach the caller.
				Converter.WriteToLog(() => string.Format("Performance checker on port {0} not reached: {1}", port, ex.Message));
			}
		}
	}

	public static class ZipHelper
	{
		/// <summary>
		/// Unpacks the zip file into a new folder under the temporary folder and returns the paths of its files.
		/// </summary>
		public static List<string> UnzipFiles(string zipFile)
		{
			// The GUID suffix gives each unpack its own folder, so the same zip can be unpacked
			// twice without a clash; e.g. "data.zip" goes to "data_" plus 32 hex digits. The
			// folder is not deleted here.
			string folder = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(zipFile) + "_" + Guid.NewGuid().ToString("N"));
			ZipFile.ExtractToDirectory(zipFile, folder);
			// Only files, found at every depth, are returned; folders are not listed.
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToList();
		}
	}

	/// <summary>
	/// A lock taken with a time limit: when it can't be had in time the caller goes on without it
	/// (and the log says so) rather than wait for ever.
	/// </summary>
	public sealed class Lock : IDisposable
	{
		private readonly object _target;
		private bool _taken;

		private Lock(object target, bool taken)
		{
			_target = target;
			_taken = taken;
		}

		public static Lock TryLock(object target, string name, int millisecondsTimeout = Timeout.Infinite)
		{
			bool taken = false;
			Monitor.TryEnter(target, millisecondsTimeout, ref taken);
			if (!taken)
				Converter.WriteToLog(() => string.Format("{0}: lock not taken within {1} ms, going on without it", name, millisecondsTimeout));
			// A Lock is returned even when the monitor wasn't taken; callers must test Locked, or
			// the Lock as a bool, before doing the guarded work.
			return new Lock(target, taken);
		}

		/// <summary>
		/// Whether the lock was had (the caller skips its work when not).
		/// </summary>
		public bool Locked
		{
			get { return _taken; }
		}

		public static implicit operator bool(Lock l)
		{
			// A null Lock counts as not locked.
			return l != null && l.Locked;
		}

		public void Dispose()
		{
			if (_taken)
			{
				// Cleared before Exit, so a second Dispose doesn't release the monitor twice.
				_taken = false;
				Monitor.Exit(_target);
			}
		}
	}
}
