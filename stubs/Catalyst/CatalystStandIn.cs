// Stand-in for the Catalyst web service (the site that takes ProVal appraisals as submissions), which is not on
// these machines. It answers, on this machine only, the four JSON requests that ProValPlugin.CatalystImporter
// posts to "<Catalyst URL>/JSON/": GETORGANISATIONKEY, IMPORTAPPRAISALS, IMPORTSUBMISSION and LISTPRODUCTTYPES,
// and keeps what it receives. Point the global setting "Catalyst URL" at it (http://localhost:<port>).
// Run alone: CatalystStandIn.exe [port] [productType ...]; its accounts are the lines "e-mail<TAB>password" of
// CatalystAccounts.txt next to it (the password as CatalystImporter sends it: the hex of the user's stored password hash).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Catalyst
{
    public class CatalystStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// The organisations' member keys, by organisation name.
        /// </summary>
        public Dictionary<string, string> OrganisationKeys { get; } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The users that may upload: e-mail and password hash (or access token).
        /// </summary>
        public Dictionary<string, string> Users { get; } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public List<string> ProductTypes { get; } = new List<string>();

        /// <summary>
        /// Every request received: its name and its body.
        /// </summary>
        public List<KeyValuePair<string, string>> Received { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The submissions created, by key.
        /// </summary>
        public Dictionary<string, JObject> Submissions { get; } = new Dictionary<string, JObject>();

        public string Url { get; }

        public CatalystStandIn(int port)
        {
            Url = "http://localhost:" + port;
            _listener.Prefixes.Add(Url + "/JSON/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (var server = new CatalystStandIn(args.Length > 0 ? int.Parse(args[0]) : 8790))
            {
                server.ProductTypes.AddRange(args.Skip(1));
                var accounts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalystAccounts.txt");
                if (File.Exists(accounts))
                    foreach (var account in File.ReadAllLines(accounts).Select(l => l.Split('\t')).Where(a => a.Length == 2))
                        server.Users[account[0].Trim()] = account[1].Trim();
                Console.WriteLine("Catalyst stand-in on " + server.Url + "; Enter stops it.");
                Console.ReadLine();
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var request = context.Request.Url.AbsolutePath.TrimEnd('/').Split('/').Last().ToUpperInvariant();
                lock (this)
                    Received.Add(new KeyValuePair<string, string>(request, body));

                int status = 200;
                string answer;
                lock (this)
                    answer = Answer(request, body, ref status);
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(string request, string body, ref int status)
        {
            var payload = string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body) as JObject;
            switch (request)
            {
                case "GETORGANISATIONKEY":
                    var name = payload?["organisationNames"]?.Values<string>().FirstOrDefault();
                    if (name == null)
                        return JsonConvert.SerializeObject(new { orgKey = (string)null });
                    if (!OrganisationKeys.ContainsKey(name))
                        OrganisationKeys[name] = Guid.NewGuid().ToString("N");
                    return JsonConvert.SerializeObject(new { orgKey = OrganisationKeys[name] });

                case "IMPORTAPPRAISALS":
                    if (!Allowed(payload))
                    {
                        status = 401;
                        return "";
                    }
                    var result = new JObject();
                    foreach (var appraisal in Appraisals((string)payload?["content"]))
                    {
                        var valid = appraisal.Value.Name.LocalName == "cBusinessAppraisal";
                        result[appraisal.Key] = new JObject { ["status"] = valid ? "validated" : "invalid", ["appraisal"] = appraisal.Value.ToString(SaveOptions.DisableFormatting) };
                    }
                    return result.ToString(Formatting.None);

                case "IMPORTSUBMISSION":
                    if (!Allowed(payload))
                    {
                        status = 401;
                        return "";
                    }
                    var key = Guid.NewGuid().ToString("N");
                    Submissions[key] = payload;
                    return JsonConvert.SerializeObject(new { key });

                case "LISTPRODUCTTYPES":
                    return JsonConvert.SerializeObject(new { productTypes = ProductTypes });

                default:
                    status = 404;
                    return "";
            }
        }

        private bool Allowed(JObject payload)
        {
            var email = (string)payload?["email"];
            var password = (string)payload?["password"];
            var token = (string)payload?["token"];
            string known;
            return email != null && Users.TryGetValue(email, out known) && (known == password || (token != null && known == token));
        }

        /// <summary>
        /// The appraisals of an export file (ProValPlugin.AppraisalTools.Export), by name.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, XElement>> Appraisals(string export)
        {
            if (string.IsNullOrWhiteSpace(export))
                yield break;
            var root = XElement.Parse(export);
            foreach (var appraisal in root.Descendants("Appraisal"))
                yield return new KeyValuePair<string, XElement>((string)appraisal.Attribute("Name"), appraisal.Elements().FirstOrDefault() ?? new XElement("Empty"));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
