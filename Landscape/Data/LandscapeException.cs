using System;

namespace Landscape.Data
{
	/// <summary>
	/// An error of the program (rather than of the framework), with the message that tells what it was doing.
	/// </summary>
	public class LandscapeException : ApplicationException
	{
		public LandscapeException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the failing framework error as the inner exception, so its details are not lost.
		/// </summary>
		public LandscapeException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
