using System;
using System.Collections.Specialized;
using System.Net;

namespace LandscapeHelper
{
	/// <summary>
	/// A WebClient that writes each request (with its purpose) and its failures to the log.
	/// </summary>
	public class LoggingWebClient : WebClient
	{
		private readonly string _purpose;

		public LoggingWebClient(string purpose, string proxyAddress = null)
		{
			_purpose = purpose;
			if (!string.IsNullOrWhiteSpace(proxyAddress))
				Proxy = new WebProxy(proxyAddress);
		}

		/// <summary>
		/// Posts the values as a form and returns the answer.
		/// </summary>
		public byte[] Post(string address, NameValueCollection values)
		{
			try
			{
				// UploadValues sends the values form-encoded in the body.
				return UploadValues(address, "POST", values);
			}
			catch (WebException ex)
			{
				Converter.WriteToLog(() => string.Format("{0}: POST {1} failed: {2}", _purpose, address, ex.Message));
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			// Every request of this client passes here, so each one is logged with its address
			// before it is sent.
			Converter.WriteToLog(() => string.Format("{0}: {1}", _purpose, address));
			return base.GetWebRequest(address);
		}
	}
}
