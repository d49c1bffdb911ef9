using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Landscape.Business.Data;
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

        const string Core = "<Core Organisation=\"Acme Housing\" Product=\"ProVal LS\" FullUsers=\"5\" ReadOnlyUsers=\"2\" Expires=\"true\" ExpiryDate=\"2099-01-01\" />";

        [Fact]
        public void LicenceWhoseSignatureCannotBeVerifiedIsRefused()
        {
            // signed with a key of our own, not DRABETRO's: refused
            byte[] signature;
            using (var rsa = new RSACryptoServiceProvider(1024))
                signature = rsa.SignData(Encoding.UTF8.GetBytes(Core), "SHA256");
            Assert.Null(DRABETROCustomerLicence.FromString(LicenceText(Core, signature)));
            Assert.IsAssignableFrom<CryptographicException>(DRABETROCustomerLicence.LastException);

            // no signature, or no licence at all: refused with the reason kept
            Assert.Null(DRABETROCustomerLicence.FromString(LicenceText(Core, new byte[0])));
            Assert.NotNull(DRABETROCustomerLicence.LastException);
            Assert.Null(DRABETROCustomerLicence.FromString("not a licence key"));
            Assert.NotNull(LicenseHelper.LastException);

            // a licence kept for an organisation's product that expired long ago: the product's licence is not in force
            var expired = Core.Replace("2099-01-01", "2001-01-01");
            var product = new Landscape.Data.LicensedProduct(false) { lpLicense = Encoding.UTF8.GetBytes(LicenceText(expired, signature)) };
            Assert.False(LicenseHelper.CheckExpiry(product));
        }

        [Fact]
        public void RoleSecurityAccessKeepsTheThreeLevelsOfASecurityRow()
        {
            // 0 = no, 1 = yes, 2 = not set (inherited from the roles)
            var row = new Landscape.Data.Security(false) { sReadOnly = 2, sHidden = 1 };
            var page = new PPRoleSecurity(row, null);
            Assert.Null(page.Access.IsReadOnly);
            Assert.True(page.Access.IsHidden);

            page.Access = new Users.Access(0, 2) { IsReadOnly = true };
            Assert.Equal(1, row.sReadOnly);
            Assert.Equal(2, row.sHidden);
            Assert.True(row.IsReadOnly);
            Assert.Null(row.IsHidden);
        }

        [Fact]
        public void StatusListFindsAStatusByName()
        {
            var statuses = new PPStatusList();
            Assert.Equal(Landscape.Data.User.Status.Suspended, statuses["suspended"]);
            Assert.Equal(Landscape.Data.User.Status.Unknown, statuses["no such status"]);
        }
    

        [Fact]
        public void MovingAMultiplierUpReordersTheListInStepsOfTen()
        {
            var lines = new TCIMultiplierGroupsData(null).DataSingle;
            var a = lines.AddNew("a", 1, 10);
            var b = lines.AddNew("b", 2, 20);
            var c = lines.AddNew("c", 3, 30);

            ((ISortable)c).Order -= 15;   // the page's "Up" button

            Assert.Equal(new[] { a, c, b }, lines.ToArray());
            Assert.Equal(new[] { 10, 20, 30 }, lines.Select(l => l.Order).ToArray());
        }

        [Fact]
        public void SavingAMultiplierGroupRewritesTheValuesOfTheListInUse()
        {
            var group = new TCIMultiplierGroupsData(null) { Name = "Location" };
            var line = group.DataSingle.AddNew("Urban", 1, 10);
            line.B2 = 1.25;
            group.DataSingle.AddNew("Rural", 2, 20);             // no value: kept as its "All" value
            group.DataCollection[0].AddNew("Split only", 3, 30);  // not in use while the group is not split

            var sql = group.Save();

            var rows = sql.Split('\n').Where(l => l.StartsWith("Exec Upsert_TCIMultipliers")).ToList();
            Assert.StartsWith($"Delete dbo.TCIMultipliers where tmGroup = '{group.ID}'", sql);
            Assert.Equal(2, rows.Count);
            Assert.Contains(rows, r => r.Contains("N'Urban', N'', N'I', 1.25, 1, 10"));
            Assert.Contains(rows, r => r.Contains("N'Rural', N'', NULL, 0, 2, 20"));
        }
    }
}
