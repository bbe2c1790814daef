namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The server's JSON routing calls.
    /// </summary>
    public class JSONRoute
    {
        /// <summary>
        /// How long a route highlight may take, in milliseconds; 0 for no limit.
        /// </summary>
        internal static int RouteHighlightTimeout;
    }
}
