// Stand-in for Google's OAuth 2.0 sign-in (the loopback flow of installed apps), which the log-on screen's
// "Google user" log-on uses and which is not reachable on these machines. It is compiled into Landscape
// (see Landscape.csproj). OAuthRequest builds the same request as the real one, but its authorization address
// is a small sign-in page that this stand-in serves itself on this machine (127.0.0.1, a free port): the page
// asks for the e-mail address of the account and redirects to the program's loopback address with a code and
// the request's state, as Google does; ExchangeCodeForAccessToken redeems that code for a token of that address.
// No password is checked: the program's own log-on (Users.LogOn, the licence check) still decides.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
        /// The sign-in page: /authorize shows a form for the e-mail address, /signin issues the code and redirects.
        /// </summary>
        private static class SignInService
        {
            private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
            private static string _address;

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

            private static void Serve(HttpListener listener)
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var query = context.Request.QueryString;
                    var response = context.Response;
                    if (context.Request.Url.AbsolutePath == "/signin" && !string.IsNullOrWhiteSpace(query["email"]))
                    {
                        string code = Guid.NewGuid().ToString("N");
                        lock (Codes)
                            Codes[code] = query["email"].Trim();
                        response.Redirect(string.Format("{0}?code={1}&state={2}", query["redirect_uri"], code, Uri.EscapeDataString(query["state"] ?? "")));
                    }
                    else
                    {
                        var page = Encoding.UTF8.GetBytes(string.Format(
                            "<html><body><form action=\"/signin\" method=\"get\"><p>E-mail address of the account:</p>" +
                            "<input name=\"email\" type=\"email\"/><input type=\"hidden\" name=\"redirect_uri\" value=\"{0}\"/>" +
                            "<input type=\"hidden\" name=\"state\" value=\"{1}\"/><input type=\"submit\" value=\"Sign in\"/></form></body></html>",
                            WebUtility.HtmlEncode(query["redirect_uri"]), WebUtility.HtmlEncode(query["state"])));
                        response.ContentType = "text/html; charset=utf-8";
                        response.OutputStream.Write(page, 0, page.Length);
                    }
                    response.Close();
                }
            }
        }
    }
}
