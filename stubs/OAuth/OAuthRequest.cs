// Stand-in for Google's OAuth 2.0 sign-in (the loopback flow of installed apps), which the log-on screen's
// "Google user" log-on uses and which is not reachable on these machines. It is compiled into Landscape
// (see Landscape.csproj). OAuthRequest builds the same request as the real one, but its authorization address
// is a small sign-in service that this stand-in runs itself on this machine (127.0.0.1, a free port). Its accounts
// are the lines "e-mail<TAB>SHA-256 of the password (hex)" of %APPDATA%\DRABETRO\OAuthAccounts.txt. Its page asks
// for the e-mail address and the password and, for a known account, redirects to the program's loopback address
// with a code and the request's state, as Google does; ExchangeCodeForAccessToken redeems the code for a token of
// that address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Landscape.Data;

namespace Landscape
{
    public class OAuthRequest
    {
        public string RedirectUri { get; private set; }
        public string AuthorizationRequestUri { get; private set; }
        public string State { get; private set; }

        public static OAuthRequest BuildLoopbackRequest(params string[] scopes)
        {
            var request = new OAuthRequest
            {
                State = Guid.NewGuid().ToString("N"),
                RedirectUri = string.Format("http://{0}:{1}/", IPAddress.Loopback, FreePort())
            };
            request.AuthorizationRequestUri = string.Format("{0}authorize?response_type=code&scope={1}&redirect_uri={2}&state={3}",
                SignInService.Address, Uri.EscapeDataString(string.Join(" ", scopes)), Uri.EscapeDataString(request.RedirectUri), request.State);
            return request;
        }

        public OAuthToken ExchangeCodeForAccessToken(string code)
        {
            return SignInService.Redeem(code);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The sign-in service: /authorize shows the form, /signin checks the account, issues the code and redirects.
        /// </summary>
        private static class SignInService
        {
            private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
            private static string _address;

            private static string AccountsFile
            {
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRABETRO", "OAuthAccounts.txt"); }
            }

            public static string Address
            {
                get
                {
                    lock (Codes)
                    {
                        if (_address == null)
                        {
                            _address = string.Format("http://{0}:{1}/", IPAddress.Loopback, FreePort());
                            var listener = new HttpListener();
                            listener.Prefixes.Add(_address);
                            listener.Start();
                            new Thread(() => Serve(listener)) { IsBackground = true, Name = "OAuth sign-in stand-in" }.Start();
                        }
                        return _address;
                    }
                }
            }

            public static OAuthToken Redeem(string code)
            {
                lock (Codes)
                {
                    string email;
                    if (code == null || !Codes.TryGetValue(code, out email))
                        return null;
                    Codes.Remove(code);
                    return new OAuthToken { Email = email };
                }
            }

            private static bool IsAccount(string email, string password)
            {
                if (string.IsNullOrWhiteSpace(email) || password == null || !File.Exists(AccountsFile))
                    return false;
                string hash;
                using (var sha = SHA256.Create())
                    hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
                return File.ReadAllLines(AccountsFile).Select(l => l.Split('\t')).Any(f => f.Length == 2
                    && string.Equals(f[0].Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(f[1].Trim(), hash, StringComparison.OrdinalIgnoreCase));
            }

            private static void Serve(HttpListener listener)
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var fields = context.Request.QueryString;
                    var response = context.Response;
                    string message = "";
                    if (context.Request.Url.AbsolutePath == "/signin")
                    {
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            fields = HttpUtility.ParseQueryString(reader.ReadToEnd());
                        if (IsAccount(fields["email"], fields["password"]))
                        {
                            string code = Guid.NewGuid().ToString("N");
                            lock (Codes)
                                Codes[code] = fields["email"].Trim();
                            response.Redirect(string.Format("{0}?code={1}&state={2}", fields["redirect_uri"], code, Uri.EscapeDataString(fields["state"] ?? "")));
                            response.Close();
                            continue;
                        }
                        message = "<p>Unknown account or wrong password.</p>";
                    }
                    var page = Encoding.UTF8.GetBytes(string.Format(
                        "<html><body>{2}<form action=\"/signin\" method=\"post\"><p>E-mail address</p><input name=\"email\" type=\"email\"/>" +
                        "<p>Password</p><input name=\"password\" type=\"password\"/><input type=\"hidden\" name=\"redirect_uri\" value=\"{0}\"/>" +
                        "<input type=\"hidden\" name=\"state\" value=\"{1}\"/><input type=\"submit\" value=\"Sign in\"/></form></body></html>",
                        WebUtility.HtmlEncode(fields["redirect_uri"]), WebUtility.HtmlEncode(fields["state"]), message));
                    response.ContentType = "text/html; charset=utf-8";
                    response.OutputStream.Write(page, 0, page.Length);
                    response.Close();
                }
            }
        }
    }
}
