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
        public void ALicenceNotSignedByDrabetroIsNotInForce()
        {
            // signed with a key of our own, not DRABETRO's, and kept for an organisation's product: refused, though not expired
            byte[] signature;
            using (var rsa = new RSACryptoServiceProvider(1024))
                signature = rsa.SignData(Encoding.UTF8.GetBytes(Core), "SHA256");
            var product = new Landscape.Data.LicensedProduct(false) { lpLicense = Encoding.UTF8.GetBytes(LicenceText(Core, signature)) };

            Assert.False(LicenseHelper.CheckExpiry(product));
            Assert.Null(LicenseHelper.GetLicence(product));
            Assert.IsAssignableFrom<CryptographicException>(LicenseHelper.LastException);
        }
    }
}
