using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Xml;

namespace LandscapeHelper
{
	public static class Helper
	{
		private static Timer _garbageCollectionTimer;
		private static double _garbageCollectionInterval;
		private static string _currencySymbol;

		/// <summary>
		/// The number of years of a long-term cashflow (one value with ProValLS.BusinessRules.Helper's).
		/// </summary>
		public static int MAX_LTCF_YEARS
		{
			// The value lives only in ProValLS.BusinessRules.Helper, so both classes always read
			// the same number.
			get { return ProValLS.BusinessRules.Helper.MAX_LTCF_YEARS; }
			set { ProValLS.BusinessRules.Helper.MAX_LTCF_YEARS = value; }
		}

		/// <summary>
		/// The first item, or the default value when there is none.
		/// </summary>
		public static T GetFirst<T>(this IEnumerable<T> items)
		{
			// Null items also give the default rather than throwing.
			return items == null ? default(T) : items.FirstOrDefault();
		}

		/// <summary>
		/// Sets every element of the array back to its default (null for a nullable).
		/// </summary>
		public static void Clear<T>(this T[] array)
		{
			if (array != null)
				Array.Clear(array, 0, array.Length);
		}

		/// <summary>
		/// DebugOnlyBase.Break for a caught exception.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Break(this Exception exception)
		{
			DebugOnlyBase.Break(exception);
		}

		#region log
		public static void WriteToLog(Func<string> message)
		{
			Converter.WriteToLog(message);
		}

		public static void WriteToLog(Exception exception)
		{
			Converter.WriteToLog(exception);
		}
		#endregion

		#region xml
		/// <summary>
		/// The value of attribute attributeName on the first element elementName of the xml, or null.
		/// </summary>
		public static string GetFirstXMLAttribute(string elementName, string xml, string attributeName)
		{
			// The key is always present, since GetXMLAttributes enters every requested name, null
			// at first.
			return GetXMLAttributes(elementName, xml, new[] { attributeName })[attributeName];
		}

		/// <summary>
		/// The values of the attributes attributeNames on the first element elementName of the xml
		/// (null for those it doesn't have, or when there is no such element).
		/// </summary>
		public static Dictionary<string, string> GetXMLAttributes(string elementName, string xml, string[] attributeNames)
		{
			// Distinct keeps a repeated name from making ToDictionary throw.
			Dictionary<string, string> values = attributeNames.Distinct().ToDictionary(name => name, name => (string)null);
			if (string.IsNullOrEmpty(xml))
				return values;
			// DTDs are ignored and no external resources are resolved, so reading never fetches
			// anything.
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
			{
				while (reader.Read())
				{
					// The local name is compared without its namespace. Only the first match is
					// read, then the loop stops.
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == elementName)
					{
						foreach (string name in attributeNames)
							values[name] = reader.GetAttribute(name);
						break;
					}
				}
			}
			return values;
		}
		#endregion

		#region currency
		/// <summary>
		/// The currency symbol of the culture the program started in.
		/// </summary>
		public static string CurrencySymbol
		{
			get
			{
				// This reads the symbol on first use if InitialiseCurrencySymbols has not yet run.
				if (_currencySymbol == null)
					InitialiseCurrencySymbols();
				return _currencySymbol;
			}
		}

		/// <summary>
		/// Takes the currency symbol at start-up, so that it does not change when the language does.
		/// </summary>
		public static void InitialiseCurrencySymbols()
		{
			_currencySymbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
		}
		#endregion

		#region threads and memory
		/// <summary>
		/// Minutes between two forced garbage collections (command line garbagecollectioninterval); 0 or less: none.
		/// </summary>
		public static double garbageCollectionInterval
		{
			get { return _garbageCollectionInterval; }
			set
			{
				_garbageCollectionInterval = value;
				// The old timer is disposed first, so two never run; a value of 0 or less just
				// stops collections.
				if (_garbageCollectionTimer != null)
					_garbageCollectionTimer.Dispose();
				_garbageCollectionTimer = null;
				if (value > 0)
				{
					TimeSpan period = TimeSpan.FromMinutes(value);
					// Example: 2.5 collects every 150 seconds, the first time after one period.
					// The callback runs on a thread-pool thread.
					_garbageCollectionTimer = new Timer(state => GC.Collect(), null, period, period);
				}
			}
		}

		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
		#endregion

		/// <summary>
		/// Mails the attachment with the description to the support address (the SMTP server and sender
		/// come from the mailSettings of the program's configuration) and returns the message for the user.
		/// </summary>
		public static string SendProValLSSupportEmail(string supportEmail, Stream attachment, string attachmentName, string description, string organisations, string userName)
		{
			if (string.IsNullOrWhiteSpace(supportEmail))
				return "No support e-mail address is set (global setting SupportEmail); nothing was sent.";
			try
			{
				using (MailMessage mail = new MailMessage())
				using (SmtpClient client = new SmtpClient())
				{
					mail.To.Add(supportEmail);
					mail.Subject = string.Format("ProVal LS support request from {0} ({1})", userName, organisations);
					mail.Body = description;
					if (attachment != null)
						mail.Attachments.Add(new Attachment(attachment, attachmentName));
					client.Send(mail);
				}
				return string.Format("The appraisal was sent to {0}.", supportEmail);
			}
			catch (Exception ex)
			{
				// Any failure, from a bad address to the server, is logged and returned as text;
				// nothing is thrown.
				Converter.WriteToLog(ex);
				return string.Format("The appraisal could not be sent to {0}: {1}", supportEmail, ex.Message);
			}
		}
	}
}
