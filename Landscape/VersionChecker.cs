/*
 * Asks a remote endpoint for the latest released version, posting the running version,
 * organisation and user, and parses the JSON reply. Check compares that version with the local
 * product version and hands back the release-notes link.
 */
using System;
using Landscape;
using Landscape.Data;
using SelleRia;
using System.Net;
using System.Net.Cache;
using LandscapeHelper;
using System.Text;
using System.Collections.Specialized;
using System.Reflection;
using System.Diagnostics;

namespace Landscape
{
	public class VersionChecker
	{
        // this URL may be overwritten in the admin website > misc settings > Latest Version URL
        private const string DEFAULT_LATEST_VERSION_URL = "/LatestVersion/JSON/ProValLS";
		private const string SECONDARY_LATEST_VERSION_URL = "/LatestVersion/JSON/ProVal%20LS%20(Single%20Cashflow)";

        public static string GetReleaseNotesLinkFromDRABETRO()
        {
            var latest = GetReleaseNotesAndVersionFromDRABETRO();

            return latest?.releaseNotes;
        }

        private static SelleRia.International.LatestVersion GetReleaseNotesAndVersionFromDRABETRO()
        {
            var json = GetLatestVersionFromDRABETRO();
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                var latest = SelleRia.International.LatestVersion.Parse(json);
                return latest;
            }
            catch (Exception ex)
            {
                DebugOnly.Break(ex);
                return null;
            }
        }

       

        /// <summary>
        /// Tries the configured URL first, then the secondary one, and returns the first response
        /// decoded as UTF-8. It returns null if both fail with WebException; other exceptions reach
        /// the caller.
        /// </summary>
        static string GetLatestVersionFromDRABETRO()
        { 
            var proxyServerAddress = Landscape.Data.Connection.CurrentUser?.ProxyServerAddress;
            using (var wc = new LoggingWebClient("Checking versions", proxyServerAddress))
            {
                wc.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.CacheIfAvailable);
                wc.UseDefaultCredentials = true;

                var reqparm = GetRunningVersionInformation();

				// The first URL is the "Latest Version URL" global setting when a data context
				// exists, and the default path otherwise.
				var urls = new[] { Connection.Context == null ? DEFAULT_LATEST_VERSION_URL : Connection.GetGlobal("Latest Version URL", DEFAULT_LATEST_VERSION_URL), SECONDARY_LATEST_VERSION_URL };

				foreach (var url in urls)
				{
					try
					{
						// Resolves each URL against the first one. When the first is absolute, the
						// secondary path replaces its path on the same scheme and host, and the
						// first resolves to itself. When the first is relative, TryCreate fails
						// and the raw path is used unchanged.
						var uri = Uri.TryCreate(new Uri(urls[0], UriKind.RelativeOrAbsolute), url, out var resolved) ? resolved.AbsoluteUri : url; // the second relative to the first

						var response = wc.Post(uri, reqparm);
						var result = Encoding.UTF8.GetString(response);
						return result;

					}
					catch (WebException) { }
				}

				return null;
			}
        }

        private static NameValueCollection GetRunningVersionInformation()
        {
            var reqparm = new NameValueCollection();

            // ProductVersion is passed through Version to normalise it; text that Version cannot
            // parse throws here.
            var vers = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            reqparm["CurrentVersion"] = new Version(vers).ToString();
            // Without a signed-in user, fixed placeholder organisation and user names are sent.
            reqparm["Organisation"] = Connection.CurrentUser == null ? "DRABETRO" : Connection.CurrentUser.OrganisationName;
            reqparm["User"] = Connection.CurrentUser == null ? "admin" : Connection.CurrentUser.uName;
            return reqparm;
        }

        /// <summary>
        /// Returns true when the server's version is greater than the local product version, and
        /// sets link to its release notes. Any failure, including a missing reply that leaves
        /// latest null, is logged and reported through error and errorTooltip, and false is
        /// returned.
        /// </summary>
        public static bool Check(ref string link, ref string error, ref string errorTooltip)
        {
            try
            {
                var latest = GetReleaseNotesAndVersionFromDRABETRO();
                link = latest.releaseNotes;

                var localSDSIExecutingFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                var localVersionIsOlder = latest.version > new Version(localSDSIExecutingFileVersion);
                return localVersionIsOlder;
            }
            catch (Exception ex)
            {
                error = "Unable to check if a newer version is available";
                Converter.WriteToLog(() => ex.ToString());
                errorTooltip = "Server returned an error: " + ex.Message;
                return false;
            }
        }
    }
}
