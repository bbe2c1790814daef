using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Zennetia.GeoBase.Authentication
{
    /// <summary>
    /// Gets authentication tokens from a GeoStream server.
    /// </summary>
    public static class Authenticator
    {
        /// <summary>
        /// Posts the credentials to the server's authentication URL and reads back the token (a GUID)
        /// valid for the given duration from the addresses within prefixBits of address.
        /// </summary>
        public static Guid GetAuthToken(string url, string userName, string password, IPAddress address, int prefixBits, TimeSpan duration)
        {
            string body = string.Format(CultureInfo.InvariantCulture, "user={0}&pass={1}&ip={2}&bits={3}&minutes={4}",
                HttpUtility.UrlEncode(userName), HttpUtility.UrlEncode(password), address, prefixBits, (long)duration.TotalMinutes);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new Guid(reader.ReadToEnd().Trim().Trim('"'));
            }
        }
    }
}
