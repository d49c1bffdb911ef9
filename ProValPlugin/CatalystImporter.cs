/*
 * Talks to a remote JSON service for the current user: it resolves an organisation key, checks
 * credentials, lists remote product types and uploads appraisals. Every request goes through
 * fetch, which blocks until the reply arrives and returns the body on success. On a 401 it throws
 * WrongCredentialsException; on any other failure it returns null. The organisation key is cached
 * in a static field and also stored as a global setting. Uploading runs in two passes: each
 * appraisal is exported to XML and posted, then each entry of each reply is posted again as a
 * submission.
 */
using Landscape.Data;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Windows;

namespace ProValPlugin
{
    public class CatalystImporter
    {

        /// <summary>
        /// A static initialiser, so the setting is read once per process; endpoint names are
        /// appended after the trailing slash.
        /// </summary>
        public static string BASE_WEBSITE_URL = Connection.GetGlobal<string>("Catalyst URL", "https://www.service.example", true) + "/JSON/";

        public static string Username
        {
            get
            {
                return Connection.CurrentUser.Address?.aEmail;
            }
        }

        public static string Password
        {
            get
            {
                if (Connection.CurrentUser.uPassword == null)
                {
                    return "";
                }
                // Hex-encodes the stored password bytes, two lowercase digits per byte, so bytes
                // 0x0A and 0xFF give "0aff".
                byte[] byteArray = Connection.CurrentUser.uPassword.ToArray();
                StringBuilder hex = new StringBuilder(byteArray.Length * 2);
                foreach (byte b in byteArray)
                    hex.AppendFormat("{0:x2}", b);
                return hex.ToString();
            }
        }

        public const string GLOBAL_CATALYST_MEMBER_KEY = "CatalystMemberKey";
        private const string NO_CATALYST_ORG = "NOT_SET";

        /// <summary>
        /// Holds NOT_SET only until the global is first read, so the global is read at most once
        /// per process. After that it keeps whatever the global or the server gave, even null or
        /// empty.
        /// </summary>
        private static string orgKey = NO_CATALYST_ORG;
        /// <summary>
        /// Returns the cached or global key when it is non-empty. Otherwise it sends the user's
        /// organisation names to the server to get one, and returns null when no site has a named
        /// organisation.
        /// </summary>
        public static string GetOrganisationKey()
        {
            User user = Connection.CurrentUser;

            // try to fetch global first
            if (orgKey == NO_CATALYST_ORG)
            {
                orgKey = Connection.GetGlobal(GLOBAL_CATALYST_MEMBER_KEY);
            }

            // everything is fine if it's not null or empty
            if (!string.IsNullOrEmpty(orgKey))
            {
                return orgKey;
            }

            Organisation org = null;
            List<string> orgNames = new List<string>();
            // Sites without an organisation are skipped and each name is sent once, so two sites
            // of one organisation give a one-element list.
            foreach (UserSite site in user.UserSites)
            {
                org = site?.Site?.Organisation;
                if (org != null)
                {
                    string orgName = org.oName;
                    if (!string.IsNullOrEmpty(orgName) && !orgNames.Contains(orgName))
                    {
                        orgNames.Add(orgName);
                    }
                }
            }
            
            // no organisation found, return null
            if (orgNames.Count == 0)
            {
                return null;
            }

            //Now get the member key from catalyst
            var payloadObj = new Dictionary<string, List<string>>()
            {
                { "organisationNames", orgNames }
            };

            // If the request fails, orgKey stays as the global gave it, null or empty. A 401
            // escapes as WrongCredentialsException.
            var result = fetch(Newtonsoft.Json.JsonConvert.SerializeObject(payloadObj), BASE_WEBSITE_URL + "GETORGANISATIONKEY");
            if (result != null)
            {
                dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                orgKey = jsonData.orgKey;

                // we've fetched or found a new orgKey let's store it globally
                if (orgKey != null)
                {
                    // A null key is cached but not stored globally; changes are submitted either
                    // way.
                    Connection.SetGlobal(GLOBAL_CATALYST_MEMBER_KEY, orgKey);
                }
                Connection.SubmitChanges(Connection.Context);
            }

            return orgKey;
        }

        /// <summary>
        /// True only when an organisation key exists and the credential post succeeds. A 401 gives
        /// false, and so does any other failure, because fetch logs it and returns null.
        /// </summary>
        public static bool HaveRightCredentials()
        {
            try
            {
                // organisation is not good, return false
                if (string.IsNullOrEmpty(GetOrganisationKey()))
                {
                    return false;
                }

                var payloadCredentials = new Dictionary<string, string>();
                payloadCredentials.Add("email", Username);
                payloadCredentials.Add("password", Password);
                var result = fetch(Newtonsoft.Json.JsonConvert.SerializeObject(payloadCredentials), BASE_WEBSITE_URL + "IMPORTAPPRAISALS");
                return result != null;
            }
            catch (WrongCredentialsException err)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Non-success statuses other than 401 return null. WrongCredentialsException is rethrown
        /// ahead of the general catch, so callers can tell a rejected login from other failures.
        /// </summary>
        private static string fetch(string payload, string url)
        {
            try
            {
                var content = new StringContent(payload, Encoding.UTF8, "application/json");
                using (var client = new HttpClient())
                {
                    var authResponse = client.PostAsync(url, content).Result;
                    if (authResponse.IsSuccessStatusCode)
                    {
                        return authResponse.Content.ReadAsStringAsync().Result;
                    }
                    else if (authResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new WrongCredentialsException();
                    }
                }
                return null;
            }
            catch (WrongCredentialsException err)
            {
                throw err;
            }
            catch (Exception err)
            {
                Converter.WriteToLog(() => err.ToString());
                return null;
            }
        }

        /// <summary>
        /// A WrongCredentialsException from any upload or submission aborts the call and discards
        /// items already collected.
        /// </summary>
        public static List<CatalystImportItem> UploadAppraisals(List<Interfaces.IEditableAppraisal> appraisals)
        {
            List<CatalystImportItem> result = new List<CatalystImportItem>();
            if (GetOrganisationKey() == null)
            {
                throw new Exception("Unknown organisation");
            }
            List<string> appraisalsContents = new List<string>();
            foreach (var appraisal in appraisals)
            {
                // A failed upload adds null, which the second pass skips.
                appraisalsContents.Add(uploadAppraisal(AppraisalTools.Export(appraisal, Formats.XML)));
            }

            foreach (var appraisalContent in appraisalsContents)
            {
                if (appraisalContent == null)
                {
                    continue;
                }
                dynamic appraisalResult = Newtonsoft.Json.JsonConvert.DeserializeObject(appraisalContent);
                // Each reply is read as an object keyed by appraisal name; each value is sent back
                // as a submission.
                foreach (dynamic kvPresult in appraisalResult)
                {
                    string appraisalName = (string)kvPresult.Name;
                    // The status is read before the credentials are added to the same object,
                    // which is then posted unchanged.
                    var status = (string)kvPresult.Value.status == "validated";
                    kvPresult.Value.email = Username;
                    kvPresult.Value.password = Password;
                    string submissionResult = fetch(Newtonsoft.Json.JsonConvert.SerializeObject(kvPresult.Value), BASE_WEBSITE_URL + "IMPORTSUBMISSION");
                    try
                    {
                        // A null or malformed reply throws here, and that entry is left out.
                        dynamic submission = Newtonsoft.Json.JsonConvert.DeserializeObject(submissionResult);
                        result.Add(new CatalystImportItem((string)submission.key, appraisalName, status));
                    }
                    catch (Exception err)
                    {
                        continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Posts an empty body and reads the reply's productTypes array. A parse failure keeps the
        /// names read so far, so a failed request gives an empty list. A 401 is not caught.
        /// </summary>
        public static List<string> GetCatalystProductTypes()
        {
            var result = fetch("", BASE_WEBSITE_URL + "LISTPRODUCTTYPES");
            List<string> products = new List<string>();

            try
            {
                dynamic productsResult = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                foreach (dynamic productType in productsResult.productTypes)
                {
                    products.Add((string)productType);
                }
            }
            catch (Exception err)
            {
            }
            return products;
        }

        private static string uploadAppraisal(string appraisal)
        {
            try
            {
                var productTypes = new Dictionary<string, string>();

                // Only local types with a remote mapping are sent. Two local types with the same
                // name make Add throw, which the general catch turns into null.
                foreach (ProductType pt in Connection.Context.ProductTypes)
                {
                    if (!string.IsNullOrEmpty(pt.ptCatalystProductType))
                    {
                        productTypes.Add(pt.ptName, pt.ptCatalystProductType);
                    }
                }

                // The mapping is serialised separately, so it travels as JSON text inside the
                // payload.
                var payload = new Dictionary<string, string>() {
                    {"params", null },
                    {"content", appraisal },
                    {"email", Username },
                    {"password", Password },
                    {"productTypesMapping", Newtonsoft.Json.JsonConvert.SerializeObject(productTypes) }
                };

                if (Connection.CurrentUser.Token != null)
                {
                    payload.Add("token", Connection.CurrentUser.Token.AccessToken);
                }
                
                return fetch(Newtonsoft.Json.JsonConvert.SerializeObject(payload), BASE_WEBSITE_URL + "IMPORTAPPRAISALS");
            }
            catch (WrongCredentialsException err)
            {
                throw err;
            }
            catch (Exception err)
            {
                Converter.WriteToLog(() => err.ToString());
                return null;
            }
        }
    }
}
