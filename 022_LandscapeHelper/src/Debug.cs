using System;
using System.Diagnostics;

namespace LandscapeHelper
{
	/// <summary>
	/// Marks a place the program should never reach: writes it (with the exception or message) to the
	/// log and, in a debug build with a debugger attached, stops there.
	/// </summary>
	public class DebugOnlyBase
	{
		public static void Break()
		{
			Write("Break", null);
		}

		public static void Break(string message)
		{
			Write(message, null);
		}

		public static void Break(Exception exception)
		{
			Write(exception == null ? "Break" : exception.Message, exception);
		}

		private static void Write(string message, Exception exception)
		{
			StackTrace at = new StackTrace(2, true);
			Converter.WriteToLog(() => exception == null
				? string.Format("{0}{1}{2}", message, Environment.NewLine, at)
				: exception.ToString());
#if DEBUG
			if (Debugger.IsAttached)
				Debugger.Break();
#endif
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
