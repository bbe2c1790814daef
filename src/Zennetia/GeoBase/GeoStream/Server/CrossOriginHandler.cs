using System.Web;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Lets pages of other sites read the response (CORS headers).
    /// </summary>
    internal static class CrossOriginHandler
    {
        /// <summary>
        /// Allows the request's Origin (any origin when it sends none); with allowCredentials the
        /// browser may also send its cookies, such as the auth cookie.
        /// </summary>
        public static void SetAllowCrossSiteRequestOrigin(HttpContext context, bool allowCredentials = false)
        {
            string origin = context.Request.Headers["Origin"];
            HttpResponse response = context.Response;
            if (string.IsNullOrEmpty(origin))
            {
                response.AppendHeader("Access-Control-Allow-Origin", "*");
                return;
            }
            response.AppendHeader("Access-Control-Allow-Origin", origin);
            response.AppendHeader("Vary", "Origin");
            if (allowCredentials)
                response.AppendHeader("Access-Control-Allow-Credentials", "true");
        }
    }
}
