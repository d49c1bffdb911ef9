using System;
using System.Diagnostics;

namespace LandscapeHelper
{
	/// <summary>
	/// Marks a place the program should never reach. In a debug build it writes the place (with the
	/// exception or message) to the debug output and stops there when a debugger is attached; in a
	/// release build the calls are left out, as with DRABETRO.BL.Core.OnlyDebug (the callers write
	/// to the log themselves).
	/// </summary>
	public class DebugOnlyBase
	{
		/// <summary>
		/// Conditional("DEBUG"): where DEBUG is not defined, callers' calls vanish, argument
		/// evaluation included.
		/// </summary>
		[Conditional("DEBUG"), DebuggerNonUserCode]
		public static void Break()
		{
			Stop("Break", null);
		}

		[Conditional("DEBUG"), DebuggerNonUserCode]
		public static void Break(string message)
		{
			Stop(message, null);
		}

		[Conditional("DEBUG"), DebuggerNonUserCode]
		public static void Break(Exception exception)
		{
			Stop(exception == null ? "Break" : exception.Message, exception);
		}

		[DebuggerNonUserCode]
		private static void Stop(string message, Exception exception)
		{
			// StackTrace(2, true) skips Stop and the Break overload, so the trace begins at the
			// caller of Break.
			System.Diagnostics.Debug.WriteLine(exception == null
				? string.Format("{0}{1}{2}", message, Environment.NewLine, new StackTrace(2, true))
				: exception.ToString(), "DebugOnly");
			if (Debugger.IsAttached)
				Debugger.Break();
		}
	}

	public class DebugOnly : DebugOnlyBase
	{
	}

	/// <summary>
	/// DebugOnly with the log at hand.
	/// </summary>
	public class Debug : DebugOnlyBase
	{
		public static void WriteToLog(Func<string> message)
		{
			Converter.WriteToLog(message);
		}
	}
}
