/*
 * Reads and writes a product's licence, stored as UTF-8 text bytes in lpLicense, and checks
 * whether it has expired.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Landscape.Data;
using Landscape.Business.Data;

namespace Landscape {
    public class LicenseHelper {
        /// <summary>
        /// An empty column gives null without any parse attempt; otherwise the text is handed to
        /// FromString.
        /// </summary>
        public static DRABETROCustomerLicence GetLicence(LicensedProduct lp) {
            using (var ms = new MemoryStream(lp.lpLicense.ToArray())) {
                using (var z = new GZipStream(ms, CompressionMode.Decompress)) {
                    var sz = Encoding.UTF8.GetString(ms.ToArray());
                    if (string.IsNullOrEmpty(sz)) {
                        return null;
                    }
                    else {
                        return DRABETROCustomerLicence.FromString(sz);
                    }
                }
            }
        }

        public static Exception LastException => DRABETROCustomerLicence.LastException;

        public static void SetLicence(LicensedProduct lp, DRABETROCustomerLicence lic) {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(lic.ToString()))) {
                using (var z = new GZipStream(ms, CompressionMode.Compress)) {
                    // Read the stream to a byte array
                    byte[] bytes = ms.ToArray();
                    lp.lpLicense = bytes;
                    // Submits on LandscapeDBDataContext.Default rather than a passed-in context,
                    // so the new bytes are saved only if that context tracks lp.
                    LandscapeDBDataContext.Default.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Returns true only when a licence is present and its Core expiry is later than the local
        /// current time; a missing licence counts as expired.
        /// </summary>
        public static bool CheckExpiry(LicensedProduct lp) {
            var lic = GetLicence(lp);
            if (lic != null) {
                return (lic.Core.ExpiryDate > DateTime.Now);
            }
            return false;
        }
    }
}
