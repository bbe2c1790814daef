using System;
using System.IO;
using System.Net;
using System.Text;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// The HTTP side of a GeoStreamRepository: its servers, tried in turn when one cannot be
    /// reached, the authentication and the request settings. With credentials, a request without
    /// a token carries them as Basic authentication (and the session duration as the query
    /// parameter "duration"); the token the server then sets in the auth_geostream cookie is sent
    /// from then on, as that cookie or, in Url mode, as the query parameter "a".
    /// </summary>
    internal class GeoStreamConnection
    {
        private const string AuthCookieName = "auth_geostream";

        private readonly GeoStreamRepository repository;
        private readonly string[] servers;
        private readonly string username;
        private readonly string password;
        private readonly int duration;
        private readonly GeoStreamRepository.AuthenticationMode authMode;
        private readonly Action onAuthenticationLost;
        private int current;

        public GeoStreamConnection(GeoStreamRepository repository, string[] servers, string username, string password, int duration, GeoStreamRepository.AuthenticationMode authMode, bool keepAlive)
            : this(repository, servers, "http", authMode, null, keepAlive)
        {
            this.username = username;
            this.password = password;
            this.duration = duration;
        }

        /// <summary>
        /// Servers given without a scheme are reached with the protocol. Without credentials, a
        /// server refusing the session calls onAuthenticationLost.
        /// </summary>
        public GeoStreamConnection(GeoStreamRepository repository, string[] servers, string protocol, GeoStreamRepository.AuthenticationMode authMode, Action onAuthenticationLost, bool keepAlive)
        {
            if (servers == null || servers.Length == 0)
                throw new ArgumentException("At least one GeoStream server is needed.");
            this.repository = repository;
            this.servers = Array.ConvertAll(servers, s => (s.Contains("://") ? s : protocol + "://" + s).TrimEnd('/'));
            this.authMode = authMode;
            this.onAuthenticationLost = onAuthenticationLost;
            KeepAlive = keepAlive;
            Expect100Continue = true;
            RequestTimeout = 100000;
            TileTimeout = 30000;
        }

        public string[] ServerUrls
        {
            get { return servers; }
        }

        public string AuthToken { get; set; }
        public bool KeepAlive { get; set; }
        public bool Expect100Continue { get; set; }
        public WebProxy Proxy { get; set; }
        public int RequestTimeout { get; set; }
        public int TileTimeout { get; set; }

        private bool HasCredentials
        {
            get { return !string.IsNullOrEmpty(username); }
        }

        private bool UrlAuthentication
        {
            get { return (authMode & GeoStreamRepository.AuthenticationMode.Url) != 0; }
        }

        /// <summary>
        /// Finds the first server that answers at all, starting with the one in use.
        /// </summary>
        public void TestConnection()
        {
            WebException failure = null;
            for (int attempt = 0; attempt < servers.Length; attempt++)
            {
                int server = (current + attempt) % servers.Length;
                try
                {
                    Create(servers[server] + "/Settings.ashx", RequestTimeout, false).GetResponse().Close();
                }
                catch (WebException ex)
                {
                    if (ex.Response == null)
                    {
                        failure = ex;
                        continue;
                    }
                    ex.Response.Close();
                }
                current = server;
                return;
            }
            throw failure;
        }

        /// <summary>
        /// With credentials and no token yet, asks the server for one.
        /// </summary>
        public void EnsureAuthenticated()
        {
            if (AuthToken == null && HasCredentials)
                new JSONCall("Settings.ashx").Invoke(repository, "Version", GeoStreamMode.NotSpecified);
        }

        /// <summary>
        /// Posts a JSON-RPC body for the call and returns the answer's text. A server that cannot be
        /// reached is left for the next one; an expired token is renewed once.
        /// </summary>
        internal string Post(JSONCall call, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            WebException failure = null;
            bool renewed = false;
            for (int attempt = 0; attempt < servers.Length; attempt++)
            {
                int server = (current + attempt) % servers.Length;
                // The data sets chosen with UseDataSets go with every call, as the server reads them ("data").
                string url = servers[server] + "/" + call.Target;
                if (repository.CurrentDataSetNames != null && repository.CurrentDataSetNames.Length > 0)
                    url += "?data=" + Uri.EscapeDataString(string.Join(",", repository.CurrentDataSetNames));
                HttpWebRequest request = Create(url, RequestTimeout, true);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                if (repository.CompressJsonResponses)
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (!call.Begin(request))
                    throw new GeoStreamRequestAbortedException("The GeoStream call was aborted.");
                try
                {
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        current = server;
                        Cookie token = response.Cookies[AuthCookieName];
                        if (token != null)
                            AuthToken = token.Value;
                        return ReadText(response);
                    }
                }
                catch (WebException ex)
                {
                    if (call.IsAborted)
                        throw new GeoStreamRequestAbortedException(ex.Message);
                    var response = ex.Response as HttpWebResponse;
                    if (response == null)
                    {
                        failure = ex;
                        continue;
                    }
                    current = server;
                    string text = ReadText(response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (AuthToken != null && HasCredentials && !renewed)
                        {
                            AuthToken = null;
                            renewed = true;
                            attempt--;
                            continue;
                        }
                        if (!HasCredentials && onAuthenticationLost != null)
                            onAuthenticationLost();
                    }
                    // An error the RPC layer reports comes as a JSON answer.
                    if (text.StartsWith("[") || text.StartsWith("{"))
                        return text;
                    throw new GeoStreamException(string.IsNullOrEmpty(text) ? ex.Message : text, response.StatusCode);
                }
            }
            throw failure;
        }

        /// <summary>
        /// Gets a URL, relative ones from the server in use, with the tile timeout.
        /// </summary>
        public WebResponse GetRawResponse(string url, bool sendHeaderEncoding)
        {
            if (!url.Contains("://"))
                url = servers[current] + "/" + url.TrimStart('/');
            HttpWebRequest request = Create(url, TileTimeout, (authMode & GeoStreamRepository.AuthenticationMode.UnauthenticatedTileRequests) == 0);
            if (sendHeaderEncoding)
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request.GetResponse();
        }

        private HttpWebRequest Create(string url, int timeout, bool authenticate)
        {
            bool sendCredentials = authenticate && AuthToken == null && HasCredentials;
            if (authenticate && AuthToken != null && UrlAuthentication)
                url += (url.Contains("?") ? "&" : "?") + "a=" + Uri.EscapeDataString(AuthToken);
            if (sendCredentials && duration > 0)
                url += (url.Contains("?") ? "&" : "?") + "duration=" + duration;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.KeepAlive = KeepAlive;
            request.ServicePoint.Expect100Continue = Expect100Continue;
            if (Proxy != null)
                request.Proxy = Proxy;
            request.CookieContainer = new CookieContainer();
            if (authenticate && AuthToken != null && !UrlAuthentication)
                request.CookieContainer.Add(request.RequestUri, new Cookie(AuthCookieName, AuthToken));
            if (sendCredentials)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            return request;
        }

        private static string ReadText(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
