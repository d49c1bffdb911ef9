using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// The log-on session of a user: opens the database, checks the user's password, domain account or
	/// signed-in account, changes passwords and holds the licence that the user logged on under.
	/// </summary>
	public class Users : DataAccessor
	{
		#region nested types

		/// <summary>Area unit of a user's unit (house) areas (User.uUnitArea).</summary>
		public enum UnitArea : byte
		{
			SquareMetres = 0,
			SquareFeet = 1,
		}

		/// <summary>Area unit of a user's site areas (User.uSiteArea).</summary>
		public enum SiteArea : byte
		{
			Hectares = 0,
			Acres = 1,
		}

		/// <summary>
		/// Read-only and hidden flags of a security row: 0 = no, 1 = yes, 2 = not set (inherit).
		/// </summary>
		public class Access
		{
			const byte No = 0;
			const byte Yes = 1;
			const byte Inherit = 2;

			public Access(byte readOnly, byte hidden)
			{
				IsReadOnly = FromLevel(readOnly);
				IsHidden = FromLevel(hidden);
			}

			public bool? IsReadOnly { get; set; }
			public bool? IsHidden { get; set; }

			public static int ToLevel(bool? value)
			{
				// null maps to 2, true to 1 and false to 0. FromLevel reverses this, and any byte
				// other than 1 or 2 reads as false.
				return value.HasValue ? (value.Value ? Yes : No) : Inherit;
			}

			static bool? FromLevel(byte level)
			{
				return level == Inherit ? null : (bool?)(level == Yes);
			}
		}

		#endregion

		#region static members

		/// <summary>The log-on name of the DRABETRO support account.</summary>
		const string DRABETROAdmin = "DRABETROAdmin";

		/// <summary>
		/// These are matched trimmed and case-insensitively, and any of them finds the one support
		/// user.
		/// </summary>
		static readonly string[] DRABETROAdminNames = { DRABETROAdmin, "sdsadmin", "drabetro admin" };

		/// <summary>The log-on that stands for the current Windows (domain) account.</summary>
		public static string DomainLogin => $"{Environment.UserDomainName}\\{Environment.UserName}";

		public static bool IsDRABETROAdmin(string logOnName)
		{
			return !string.IsNullOrWhiteSpace(logOnName)
				&& DRABETROAdminNames.Any(n => string.Equals(n, logOnName.Trim(), StringComparison.InvariantCultureIgnoreCase));
		}

		public static bool IsDRABETROAdmin(User user)
		{
			return user != null && IsDRABETROAdmin(user.uLogOnName); // the log-on name, as CheckLicense exempts: not the display name (uName) that an administrator sets
		}

		/// <summary>
		/// A new request code for the DRABETRO support account: the user reads it to DRABETRO and types in the
		/// response number that DRABETRO gives back.
		/// </summary>
		public static string MakeChallenge()
		{
			var bytes = new byte[4];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			// The modulo keeps 0 to 99,999,999, and D8 pads to eight digits, so 42 becomes
			// "00000042".
			return (BitConverter.ToUInt32(bytes, 0) % 100000000).ToString("D8");
		}

		/// <summary>The password text of a response number.</summary>
		public static string Encode(int response)
		{
			// 123 gives "00000123". A negative number keeps its minus sign.
			return response.ToString("D8");
		}

		public static User.Status GetStatus(string name)
		{
			User.Status status;
			if (!string.IsNullOrWhiteSpace(name) && Enum.TryParse(name.Trim(), true, out status))
				return status;
			return User.Status.Unknown;
		}

		public static UnitArea GetUnitArea(byte value)
		{
			// Bytes outside the enum fall back to square metres, and site areas below fall back to
			// hectares.
			return Enum.IsDefined(typeof(UnitArea), value) ? (UnitArea)value : UnitArea.SquareMetres;
		}

		public static SiteArea GetSiteArea(byte value)
		{
			return Enum.IsDefined(typeof(SiteArea), value) ? (SiteArea)value : SiteArea.Hectares;
		}

		static string CurrentWindowsSID()
		{
			// Any failure reading the Windows identity gives null, and the domain log-on then
			// refuses.
			try
			{
				using (var identity = WindowsIdentity.GetCurrent())
					return identity.User?.Value;
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion

		#region constructor

		public Users(string server, string database)
			: base(server, database, null, null)
		{
			ConnectionString = Connection.GetConnectionString(server, database, null, null);
		}

		/// <summary>
		/// On a context that is already open (the performance checker's, which logs on with its own credentials).
		/// </summary>
		public Users(LandscapeDBDataContext ctx)
			: base(ctx)
		{
			ConnectionString = ctx.Connection.ConnectionString;
		}

		#endregion

		/// <summary>The connection string of the database the user logs on to.</summary>
		public string ConnectionString { get; private set; }

		/// <summary>The licence that the user logged on under (set by the licence check of the log-on).</summary>
		public DRABETROCustomerLicence CurrentLicense { get; set; }

		/// <summary>The organisations that have at least one site, to choose from at log-on.</summary>
		public IEnumerable<PPOrg> AllOrganisationsWithSites
		{
			get
			{
				var withSites = new HashSet<Guid>(db.Sites.Select(s => s.sOrganisationID));
				return db.Organisations.Where(o => withSites.Contains(o.oID)).OrderBy(o => o.oName)
					.Select(o => new PPOrg(o, db)).ToList();
			}
		}

		/// <summary>
		/// The support names are checked first, so they never resolve through the domain path. A
		/// domain log-on tries the log-on name, then the SID, but never the support account.
		/// </summary>
		User Find(string logOnName, string sid)
		{
			if (string.IsNullOrWhiteSpace(logOnName))
				return null;
			if (IsDRABETROAdmin(logOnName))
				return db.Users.AsEnumerable().FirstOrDefault(u => IsDRABETROAdmin(u));
			if (string.Equals(logOnName, DomainLogin, StringComparison.InvariantCultureIgnoreCase))
			{
				sid = string.IsNullOrEmpty(sid) ? CurrentWindowsSID() : sid;
				var byName = db.Users.Where(u => u.uLogOnName == logOnName).FirstOrDefault();
				if (byName != null)
					return byName;
				return string.IsNullOrEmpty(sid) ? null : db.Users.AsEnumerable().FirstOrDefault(u => u.uWinSecurityId == sid && !IsDRABETROAdmin(u));
			}
			return db.Users.Where(u => u.uLogOnName == logOnName).FirstOrDefault();
		}

		public bool Exists(string logOnName)
		{
			return Find(logOnName, null) != null;
		}

		static bool PasswordMatches(User user, string password)
		{
			var stored = user.uPassword == null ? null : user.uPassword.ToArray();
			if (stored == null || stored.Length == 0)
				return false; // no password: only the Windows-account log-on lets the user in
			return AreEqual(stored, User.Scramble(password ?? string.Empty));
		}

		/// <summary>
		/// Logs the user on: a domain log-on is taken on the Windows account, an account signed in through
		/// OAuth on its e-mail (<paramref name="signedEmail"/>, the token's), any other on its password. Returns null when the log-on is refused.
		/// </summary>
		public User LogOn(string logOnName, string password, string sid, string signedEmail)
		{
			var user = Find(logOnName, sid);
			if (user == null)
				return null;

			bool isDomain = string.Equals(logOnName, DomainLogin, StringComparison.InvariantCultureIgnoreCase);
			bool accepted;
			if (isDomain)
			{
				var windowsSid = string.IsNullOrEmpty(sid) ? CurrentWindowsSID() : sid;
				// Accepted when a SID is known and the user has no stored SID or the same one.
				accepted = !string.IsNullOrEmpty(windowsSid)
					&& (string.IsNullOrEmpty(user.uWinSecurityId) || user.uWinSecurityId == windowsSid);
			}
			else if (!string.IsNullOrEmpty(signedEmail) && !IsDRABETROAdmin(user) && string.Equals(user.uLogOnName, signedEmail, StringComparison.InvariantCultureIgnoreCase))
				accepted = true;
			else
				accepted = PasswordMatches(user, password);

			if (!accepted)
				return null;

			// Set only after the log-on is accepted, so a refused log-on never replaces the
			// current user.
			Connection.CurrentUser = user;
			DRABETRO.BL.Core.CalculatorBase.CurrentUsername = user.uName; // the rules' undo, LastSavedBy and read-only checks
			return user;
		}

		public bool ChangePassword(string logOnName, string oldPassword, string newPassword, string sid)
		{
			var user = Find(logOnName, sid);
			// The old password must match, so a user without a stored password cannot change it
			// here.
			if (user == null || !PasswordMatches(user, oldPassword) || string.IsNullOrEmpty(newPassword))
				return false;
			user.uPassword = User.Scramble(newPassword);
			// Only marks the change; nothing is submitted here.
			Dirty = true;
			return true;
		}

		public void SetUserSite(User user, Site site)
		{
			if (user == null || site == null)
				return;
			// A user is linked to a site at most once.
			if (db.UserSites.Where(us => us.usUserID == user.uID && us.usSiteID == site.sID).Any())
				return;
			UserSite.Create(user, site, db);
			Dirty = true;
		}
	}
}
