// STAND-IN for the shared geography database (SGD) service, which is not on this machine. A small HTTP
// server on localhost that answers the three requests of ZenveVel.Interfaces.Connect from a data file
// (sgd-data.json: for each country its postcodes, its BRMAs by part of the country and the LHA cap
// rates of each part):
//   GET /{country}/postcodes?postcode=…&postcode=…   the records of the postcodes it knows (array)
//   GET /{country}/brmas                             { part: [ BRMA record, … ], … }
//   GET /{country}/lhacaps                           { part: cap rate record, … }
// An unknown country or request is answered with 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SGD
{
    public sealed class SgdServer : IDisposable
    {
        private readonly JObject _data;
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts answering on localhost at <paramref name="port"/> (a free port when 0) from the data file.
        /// </summary>
        public SgdServer(string dataFile, int port = 0)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://localhost:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(serve) { IsBackground = true, Name = "SGD stand-in" }.Start();
        }

        /// <summary>The base address the server answers on.</summary>
        public string Url { get; }

        private void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                JToken answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString.GetValues("postcode"));
                byte[] body = Encoding.UTF8.GetBytes(answer == null ? "not found" : answer.ToString());
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = answer == null ? "text/plain" : "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The answer to the request of <paramref name="path"/>, or null when there is none.
        /// </summary>
        public JToken Answer(string path, string[] postcodes)
        {
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length != 2 || !(_data[Uri.UnescapeDataString(parts[0]).ToLowerInvariant()] is JObject country))
                return null;
            switch (parts[1])
            {
                case "postcodes":
                    var known = (JObject)country["postcodes"];
                    return new JArray((postcodes ?? new string[0]).Select(normalise).Distinct()
                        .Where(p => known[p] != null)
                        .Select(p => { var record = (JObject)known[p].DeepClone(); record["postcode"] = p; return record; }));
                case "brmas":
                    return country["brmas"];
                case "lhacaps":
                    return country["lhacaps"];
                default:
                    return null;
            }
        }

        private static string normalise(string postcode)
        {
            string compact = new string(postcode.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
            return compact.Length > 3 ? compact.Substring(0, compact.Length - 3) + " " + compact.Substring(compact.Length - 3) : compact;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Runs the stand-in: SGD.exe [data file] [port]; it answers until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sgd-data.json");
            using (var server = new SgdServer(dataFile, args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine("SGD stand-in answering at " + server.Url);
                Console.ReadLine();
            }
        }
    }
}
