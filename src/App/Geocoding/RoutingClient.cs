using System;
using System.Net;

namespace App.Geocoding
{
    /// <summary>
    /// Posts requests to the remote truck-routing service and hands the reply to the request.
    /// </summary>
    internal class RoutingClient
    {
        private readonly Uri uri;

        public RoutingClient(Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Sends the request's form-encoded query and lets it read the reply, which runs its
        /// callback; web errors are thrown to the caller.
        /// </summary>
        public void GetDirections(DirectionsRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Timeout = request.Timeout;
            using (var body = webRequest.GetRequestStream())
                request.WriteQueryString(body);
            using (var response = webRequest.GetResponse())
            using (var stream = response.GetResponseStream())
                request.ReadResponse(stream);
        }
    }
}
