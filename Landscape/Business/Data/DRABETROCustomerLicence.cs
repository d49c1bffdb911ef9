using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Landscape.Business.Data
{
	/// <summary>
	/// A customer's licence key from DRABETRO. The core (organisation, product, number of users, expiry) is
	/// signed by DRABETRO; the lists of users who took a full or read-only licence are kept beside it by the
	/// program. A licence is read only when its signature is verified with DRABETRO's public key, which is
	/// built into the program as the resource <see cref="PublicKeyResource"/>; where that key is missing the
	/// signature cannot be checked and every licence is refused.
	/// </summary>
	public class DRABETROCustomerLicence
	{
		/// <summary>The signed part of the licence.</summary>
		public class LicenceCore
		{
			public string Organisation { get; internal set; }
			public string Product { get; internal set; }
			public int FullUsers { get; internal set; }
			public int ReadOnlyUsers { get; internal set; }
			public bool Expires { get; internal set; }
			public DateTime ExpiryDate { get; internal set; }
		}

		/// <summary>Name of the resource that holds DRABETRO's RSA public key (XML form).</summary>
		public const string PublicKeyResource = "DRABETRO.Licence.PublicKey.xml";

		byte[] _core;
		byte[] _signature;

		public LicenceCore Core { get; private set; }

		public DateTime ExpiryDate => Core.ExpiryDate;

		public List<Guid> FullUserLicenses { get; } = new List<Guid>();

		public List<Guid> ReadOnlyUserLicenses { get; } = new List<Guid>();

		/// <summary>Why the last <see cref="FromString"/> gave no licence.</summary>
		public static Exception LastException { get; private set; }

		/// <summary>Reads a licence key; null (see <see cref="LastException"/>) when it can't be read or verified.</summary>
		public static DRABETROCustomerLicence FromString(string text)
		{
			// Cleared first so an error from an earlier call is not reported for this one.
			LastException = null;
			try
			{
				var root = XElement.Parse(text.Trim());
				var lic = new DRABETROCustomerLicence
				{
					_core = Convert.FromBase64String((string)root.Element("Core") ?? ""),
					_signature = Convert.FromBase64String((string)root.Element("Signature") ?? ""),
				};
				if (lic._core.Length == 0 || lic._signature.Length == 0)
					throw new FormatException("The licence key has no signed core.");
				// The signature is checked before the core is parsed, so unsigned content is never
				// read.
				if (!Verify(lic._core, lic._signature))
					throw new CryptographicException("The signature of the licence key is not DRABETRO's.");

				var core = XElement.Parse(Encoding.UTF8.GetString(lic._core));
				// A missing or malformed Expires attribute throws, and the licence is refused.
				bool expires = (bool)core.Attribute("Expires");
				lic.Core = new LicenceCore
				{
					Organisation = (string)core.Attribute("Organisation"),
					Product = (string)core.Attribute("Product"),
					FullUsers = (int)core.Attribute("FullUsers"),
					ReadOnlyUsers = (int)core.Attribute("ReadOnlyUsers"),
					Expires = expires,
					ExpiryDate = expires
						? DateTime.ParseExact((string)core.Attribute("ExpiryDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture)
						: DateTime.MaxValue,
				};
				// The user lists are outside the signature, so they are not verified.
				lic.FullUserLicenses.AddRange(UserList(root, "FullUsers"));
				lic.ReadOnlyUserLicenses.AddRange(UserList(root, "ReadOnlyUsers"));
				return lic;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return null;
			}
		}

		static IEnumerable<Guid> UserList(XElement root, string list)
		{
			var element = root.Element(list);
			// A bad GUID throws during the AddRange above, still inside the try, so the whole
			// licence is refused.
			return element == null ? Enumerable.Empty<Guid>() : element.Elements("User").Select(u => Guid.Parse(u.Value));
		}

		static bool Verify(byte[] data, byte[] signature)
		{
			string key;
			using (var stream = typeof(DRABETROCustomerLicence).Assembly.GetManifestResourceStream(PublicKeyResource))
			{
				if (stream == null)
					throw new CryptographicException("DRABETRO's licence key is not built into this program: the licence's signature cannot be checked.");
				using (var reader = new StreamReader(stream))
					key = reader.ReadToEnd();
			}
			using (var rsa = new RSACryptoServiceProvider())
			{
				// The imported key is kept in memory only, not stored in a key container.
				rsa.PersistKeyInCsp = false;
				rsa.FromXmlString(key);
				return rsa.VerifyData(data, "SHA256", signature);
			}
		}

		/// <summary>The licence key with its signed core and the current lists of licensed users.</summary>
		public override string ToString()
		{
			// The original core bytes and signature are written back unchanged, so the output
			// verifies again; only the user lists reflect current state.
			return new XElement("Licence",
				new XElement("Core", Convert.ToBase64String(_core)),
				new XElement("Signature", Convert.ToBase64String(_signature)),
				new XElement("FullUsers", FullUserLicenses.Select(u => new XElement("User", u))),
				new XElement("ReadOnlyUsers", ReadOnlyUserLicenses.Select(u => new XElement("User", u)))).ToString();
		}
	}
}
