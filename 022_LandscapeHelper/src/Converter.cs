using System.IO;
using System.Text;

namespace System
{
	/// <summary>
	/// The program's conversions and its log. The callers name it System.Converter (the generic
	/// delegate System.Converter&lt;TInput, TOutput&gt; is another type).
	/// </summary>
	public static partial class Converter
	{
		private static readonly object _logLock = new object();

		/// <summary>
		/// The log file: Landscape.log in the user's temporary folder.
		/// </summary>
		public static string LogFile
		{
			get { return Path.Combine(Path.GetTempPath(), "Landscape.log"); }
		}

		/// <summary>
		/// Appends a time-stamped line to the log; the text is only built when it is written.
		/// </summary>
		public static void WriteToLog(Func<string> message)
		{
			string text;
			try
			{
				text = message == null ? null : message();
			}
			catch (Exception ex)
			{
				text = "(message failed: " + ex.Message + ")";
			}
			lock (_logLock)
			{
				try
				{
					File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, Threading.Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine), Encoding.UTF8);
				}
				catch (IOException)
				{
					// a log that can't be written must not stop the program
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		public static void WriteToLog(Exception exception)
		{
			WriteToLog(() => exception == null ? null : exception.ToString());
		}
	}
}
