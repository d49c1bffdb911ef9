using System;

namespace ProValPlugin
{
    /// <summary>
    /// A submission that Catalyst created for an uploaded appraisal.
    /// </summary>
    public class CatalystImportItem
    {
        /// <summary>
        /// Validated is true only when the upload reported the status "validated".
        /// </summary>
        public CatalystImportItem(string key, string name, bool validated)
        {
            Key = key;
            Name = name;
            Validated = validated;
        }

        public string Key { get; private set; }

        public string Name { get; private set; }

        public bool Validated { get; private set; }

        /// <summary>
        /// The address of the submission on the Catalyst site, logged on as the given user.
        /// </summary>
        public string GetUrl(string user, string password)
        {
            var site = CatalystImporter.BASE_WEBSITE_URL.Substring(0, CatalystImporter.BASE_WEBSITE_URL.Length - "JSON/".Length);
            return string.Format("{0}SUBMISSION?key={1}&email={2}&password={3}", site, Uri.EscapeDataString(Key ?? ""), Uri.EscapeDataString(user ?? ""), Uri.EscapeDataString(password ?? ""));
        }
    }

    /// <summary>
    /// Catalyst refused the user's e-mail and password (HTTP 401).
    /// </summary>
    public class WrongCredentialsException : Exception
    {
    }
}
