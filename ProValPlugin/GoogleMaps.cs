using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Controls;
using System.Xml.Linq;
using Landscape.Data;
using Landscape.Plugin;

namespace ProValPlugin
{
    /// <summary>
    /// The "Show in Map" tab: the sites of the appraisals (their stored latitude and longitude, else their postcodes placed by
    /// Geocode) on map pages in a browser tab.
    /// The map service is the one that the global setting "Google Maps URL" names.
    /// </summary>
    public static class GoogleMaps
    {
        /// <summary>
        /// Shows the appraisals of the ids (appraisals, or projects for all their appraisals) in a new tab of the host.
        /// </summary>
        public static void AddMapTab(List<Guid> ids, IHost2 host, string title)
        {
            var mapUrl = Connection.GetGlobal<string>("Google Maps URL", null, true); // no map service named: the places are listed without maps
            var page = new StringBuilder();
            page.AppendFormat("<html><head><meta charset=\"utf-8\"/><title>{0}</title></head><body style=\"font-family: sans-serif\"><h2>{0}</h2>", WebUtility.HtmlEncode(title));

            // Distinct makes an appraisal that is matched both by its own id and by its project's
            // id show only once.
            foreach (var appraisal in ids.SelectMany(id => Connection.Context.Appraisals.Filter(a => (a.aID == id || a.aProjectID == id) && !a.aDeleted)).Distinct())
            {
                var xml = appraisal.GetAppraisalXml(false);
                // An appraisal with no XML has no root, so it falls into the "No site postcode"
                // branch.
                var root = string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
                var postcode = root?.Descendants("SiteAddressPostCode").FirstOrDefault()?.Attribute("Value")?.Value;
                if (string.IsNullOrWhiteSpace(postcode))
                {
                    page.AppendFormat("<h3>{0}</h3><p>No site postcode.</p>", WebUtility.HtmlEncode(appraisal.aName));
                    continue;
                }

                // the latitude and longitude that the geography lookup stored in the appraisal, else the postcode's place
                var stored = new[] { "Latitude", "Longitude" }.Select(n => root.Descendants(n).FirstOrDefault()?.Attribute("Value")?.Value).ToArray();
                // Both coordinates must be present. With only one of them the postcode is geocoded
                // instead.
                var located = stored.All(v => !string.IsNullOrEmpty(v));
                var place = located ? null : Geocode.Find(postcode);
                // Invariant culture keeps '.' as the decimal point whatever the user's locale.
                // When Geocode finds nothing, the raw postcode is the query.
                var query = located ? string.Join(",", stored) : place != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", place.Latitude, place.Longitude) : postcode;
                if (string.IsNullOrEmpty(mapUrl))
                    page.AppendFormat("<h3>{0} ({1})</h3><p>{2}</p>", WebUtility.HtmlEncode(appraisal.aName), WebUtility.HtmlEncode(postcode), WebUtility.HtmlEncode(query));
                else
                    page.AppendFormat("<h3>{0} ({1})</h3><iframe width=\"600\" height=\"400\" frameborder=\"0\" src=\"{2}?q={3}&amp;z=15&amp;output=embed\"></iframe>",
                        WebUtility.HtmlEncode(appraisal.aName), WebUtility.HtmlEncode(postcode), mapUrl, Uri.EscapeDataString(query));
            }

            page.Append("</body></html>");

            BrasaZa.ILSBrowser browser;
            // Uses the same browser engine the application is set to use.
            if (AppGlobal.Browsers.BrowserType == AppGlobal.BrowserTypes.IE)
                browser = new BrasaZa.LSBrowser_IE();
            else
                browser = new BrasaZa.LSBrowser_Chrome();
            browser.NavigateToString(page.ToString());

            host.ShowControl(title, null, false, Guid.NewGuid(), new UserControl { Content = browser }, Landscape.ProVal.Plugin.Instance);
        }
    }
}
