/*
 * Lets the user supply a license key by pasting, typing or loading a file into the bound Key
 * property, and stores it against the matching organisation. btnSave_Click parses the key and
 * rejects it if it is unreadable, expired, for an unknown organisation, for a product whose name
 * lacks "proval", or for a product missing from the database. Otherwise it creates or updates the
 * LicensedProduct row and submits the changes. IsCancelled tells the caller whether a key was
 * saved.
 */
namespace Landscape {
    using System;
    using System.Data.Linq;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using LandscapeHelper.International;
    using Landscape.Business.Data;
    using Landscape.Data;
    using Microsoft.Win32;
    using MessageBox = LandscapeHelper.International.MessageBox;

    public partial class wLicenseKey : Window {
        public wLicenseKey() { this.InitializeComponent(); }

        public User User {
            get { return (User)this.GetValue(UserProperty); }
            set { this.SetValue(UserProperty, value); }
        }

        public static readonly DependencyProperty UserProperty
            = DependencyProperty.Register("User", typeof(User), typeof(wLicenseKey), new UIPropertyMetadata(null));

        public string Message {
            get { return (string)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty
            = DependencyProperty.Register("Message", typeof(string), typeof(wLicenseKey), new UIPropertyMetadata(null));

        public string Key {
            get { return (string)this.GetValue(KeyProperty); }
            set { this.SetValue(KeyProperty, value); }
        }

        public static readonly DependencyProperty KeyProperty
            = DependencyProperty.Register("Key", typeof(string), typeof(wLicenseKey), new UIPropertyMetadata(null));

        private void btnPaste_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnPaste"));
            // Replaces Key with the clipboard text; a clipboard without text gives an empty key,
            // which btnSave_Click treats as nothing to save.
            this.Key = Clipboard.GetText();
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e) {
            // Cancelling the dialog leaves Key unchanged; otherwise the whole file is read as the
            // key text.
            OpenFileDialog dialog = new OpenFileDialog() { CheckFileExists = true };
            if (dialog.ShowDialog() == true)
                if (!string.IsNullOrEmpty(dialog.FileName))
                    if (File.Exists(dialog.FileName))
                        using (StreamReader reader = new StreamReader(dialog.FileName))
                            this.Key = reader.ReadToEnd();
        }

        /// <summary>
        /// Stays true unless a key passes every check in btnSave_Click; the cancel button and an
        /// empty key leave it true.
        /// </summary>
        public bool IsCancelled = true;

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnSave"));

            // An empty key skips validation and just closes the window.
            if (!string.IsNullOrEmpty(this.Key)) {
                DRABETROCustomerLicence lic = DRABETROCustomerLicence.FromString(this.Key);

                if (lic == null) {
                    MessageBox.Show("This license key can not be read");
                    return;
                }

                // Keys that do not expire skip the date test; the comparison is on or before
                // today, so a key expiring today is rejected.
                if (lic.Core.Expires && lic.Core.ExpiryDate <= DateTime.Today) {
                    MessageBox.Show(string.Format("This license key expired on {0}", lic.ExpiryDate.ToShortDateString()));
                    return;
                }

                // Both lookups are exact name matches against the default data context; the checks
                // below report which one failed.
                Organisation org = LandscapeDBDataContext.Default.Organisations.FirstOrDefault(
                    o => o.oName == lic.Core.Organisation);

                Product prod = LandscapeDBDataContext.Default.Products.FirstOrDefault(
                    p => p.pName == lic.Core.Product);

                if (org == null) {
                    MessageBox.Show(string.Format("This license key is for '{0}'. This must match your organisation name exactly.", lic.Core.Organisation));
                    return;
                }
                // The case-insensitive name test runs before the product lookup is checked, so a
                // key for another product gets this specific message even if that product exists.
                if (!lic.Core.Product.ToLower().Contains("proval")) {
                    MessageBox.Show(string.Format("This license is for {0} not ProVal LS. Please contact DRABETRO.", lic.Core.Product));
                    return;
                }
                if (prod == null) {
                    MessageBox.Show("This is not a valid license key.");
                    return;
                }

                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(this.Key)))
                using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress)) {
                    // lic1 holds the stream's contents, the UTF-8 bytes of Key.
                    byte[] lic1 = stream.ToArray();
                    // An organisation keeps one license row per product name: an existing row has
                    // its license bytes replaced, otherwise a new row is created through
                    // LicensedProduct.Create.
                    LicensedProduct lp = org.LicensedProducts.FirstOrDefault(l => l.Product.pName == lic.Core.Product);
                    if (lp == null)
                        LicensedProduct.Create(org, prod, prod.pName, lic1, LandscapeDBDataContext.Default);

                    else
                        lp.lpLicense = lic1;

                    this.IsCancelled = false;
                    // ContinueOnConflict makes LINQ to SQL attempt every pending change and report
                    // all conflicts together in one exception rather than stopping at the first.
                    LandscapeDBDataContext.Default.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));
            this.Close();
        }
    }
}
