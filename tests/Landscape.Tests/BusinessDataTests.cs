/*
 * Checks licence verification and the log-on rules of Users against data built in memory.
 * LicenceText wraps a core and a signature, both Base64, in a Licence element with one random full
 * user; the licence test signs with a freshly made RSA key and expects every licence check to
 * refuse it. WithUsers gives Users a data context whose cached user table is filled by reflection,
 * runs the caller's log-on checks, and then puts the session's current user back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Landscape.Business.Data;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
    public class BusinessDataTests
    {
        static string LicenceText(string core, byte[] signature) =>
            new XElement("Licence",
                new XElement("Core", Convert.ToBase64String(Encoding.UTF8.GetBytes(core))),
                new XElement("Signature", Convert.ToBase64String(signature)),
                new XElement("FullUsers", new XElement("User", Guid.NewGuid()))).ToString();

        /// <summary>
        /// The core that the signature covers; its expiry date lies far ahead, so the refusal below
        /// can only come from the signature.
        /// </summary>
        const string Core = "<Core Organisation=\"Acme Housing\" Product=\"ProVal LS\" FullUsers=\"5\" ReadOnlyUsers=\"2\" Expires=\"true\" ExpiryDate=\"2099-01-01\" />";

        [Fact]
        public void ALicenceNotSignedByDrabetroIsNotInForce()
        {
            // signed with a key of our own, not DRABETRO's, and kept for an organisation's product: refused, though not expired
            byte[] signature;
            // A new 1024-bit key is made on each run, so no signature it makes can verify against
            // the licence key.
            using (var rsa = new RSACryptoServiceProvider(1024))
                signature = rsa.SignData(Encoding.UTF8.GetBytes(Core), "SHA256");
            var product = new Landscape.Data.LicensedProduct(false) { lpLicense = Encoding.UTF8.GetBytes(LicenceText(Core, signature)) };

            Assert.False(LicenseHelper.CheckExpiry(product));
            Assert.Null(LicenseHelper.GetLicence(product));
            // IsAssignableFrom passes for CryptographicException and for any subclass of it,
            // whichever one the verification throws.
            Assert.IsAssignableFrom<CryptographicException>(LicenseHelper.LastException);
        }

        // the users' table as the log-on reads it (SQL Server is not on this machine): a connection that counts as open, the rows in memory
        class OpenConnection : DbConnection
        {
            public override string ConnectionString { get; set; } = "";
            public override string Database => "Working";
            public override string DataSource => "localhost";
            public override string ServerVersion => "";
            public override ConnectionState State => ConnectionState.Open;
            public override void ChangeDatabase(string databaseName) { }
            public override void Close() { }
            public override void Open() { }
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
            protected override DbCommand CreateDbCommand() => new System.Data.SqlClient.SqlCommand();
        }

        /// <summary>
        /// Passwords are stored through User.Scramble, as the table holds them; a null password
        /// leaves uPassword null, giving an account without a password.
        /// </summary>
        static User NewUser(string logOnName, string name, string password, string sid = null) =>
            new User(false) { uID = Guid.NewGuid(), uLogOnName = logOnName, uName = name, uPassword = password == null ? null : User.Scramble(password), uWinSecurityId = sid };

        static void WithUsers(Action<Users> logOn, params User[] rows)
        {
            var context = new LandscapeDBDataContext(new OpenConnection());
            // Fills the private _Rows field of CachedTable<User> so that context.Users serves
            // exactly these rows; if the field is renamed, GetField returns null and SetValue
            // throws.
            typeof(CachedTable<User>).GetField("_Rows", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context.Users, new List<User>(rows));
            var sessionUser = Connection.CurrentUser;
            try
            {
                logOn(new Users(context));
            }
            finally
            {
                // Restored in finally, so a log-on made by one test, passing or failing, does not
                // leave its user current for the next test.
                Connection.CurrentUser = sessionUser;
            }
        }

        [Fact]
        public void OnlyTheDrabetroAdminLogOnNameSkipsTheLicenceCheck()
        {
            // a display name "DRABETRO Admin", the Windows account that once served the admin's log-on, an account without a password
            var admin = NewUser("sdsadmin", "Support", "12345678", "S-1-5-21-42");
            var named = NewUser("bob", "DRABETRO Admin", "Bob's 2nd Password!");
            var noPassword = NewUser("carol", "Carol", null);
            WithUsers(users =>
            {
                var bob = users.LogOn("bob", "Bob's 2nd Password!", null, null);
                Assert.Same(named, bob);
                Assert.False(Users.IsDRABETROAdmin(bob));
                // The admin's Windows security id, given through the domain log-on, no longer logs
                // anyone in.
                Assert.Null(users.LogOn(Users.DomainLogin, null, "S-1-5-21-42", null));
                Assert.Null(users.LogOn("carol", "", null, null));
                Assert.False(users.ChangePassword("carol", "", "Carol's New Password 1", null));
            }, admin, named, noPassword);
        }

        [Fact]
        public void ASignedLogOnLetsInOnlyTheUserOfTheTokensEmail()
        {
            var bob = NewUser("bob", "Bob", "Bob's 2nd Password!");
            var carol = NewUser("carol@example.org", "Carol", "Carol's 2nd Password!");
            WithUsers(users =>
            {
                // The token's e-mail is Carol's, so a log-on name of bob is refused even though
                // bob exists with that account.
                Assert.Null(users.LogOn("bob", "", null, "carol@example.org"));
                Assert.Same(carol, users.LogOn("carol@example.org", "", null, "carol@example.org"));
            }, bob, carol);
        }
    }
}
