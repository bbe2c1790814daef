using System.Web;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Lets pages of other sites call this server from a browser.
    /// </summary>
    internal static class CrossOriginHandler
    {
        /// <summary>
        /// Allows the request's origin (any origin when it names none); with credentials, cookies
        /// and authentication may be sent too, which needs the origin itself rather than "*".
        /// </summary>
        public static void SetAllowCrossSiteRequestOrigin(HttpContext context, bool allowCredentials = false)
        {
            string origin = context.Request.Headers["Origin"];
            HttpResponse response = context.Response;
            response.AppendHeader("Access-Control-Allow-Origin", string.IsNullOrEmpty(origin) ? "*" : origin);
            if (!string.IsNullOrEmpty(origin))
                response.AppendHeader("Vary", "Origin");
            if (allowCredentials && !string.IsNullOrEmpty(origin))
                response.AppendHeader("Access-Control-Allow-Credentials", "true");
            response.AppendHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            string requestHeaders = context.Request.Headers["Access-Control-Request-Headers"];
            if (!string.IsNullOrEmpty(requestHeaders))
                response.AppendHeader("Access-Control-Allow-Headers", requestHeaders);
        }
    }
}
