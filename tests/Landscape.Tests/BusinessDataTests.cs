using System;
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
            Assert.NotNull(DRABETROCustomerLicence.LastException);
        }
    }
}
