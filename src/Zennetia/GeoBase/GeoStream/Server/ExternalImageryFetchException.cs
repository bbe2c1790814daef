using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Imagery could not be fetched from an external (WMS, WMTS, XYZ, TMS) server.
    /// </summary>
    public class ExternalImageryFetchException : Exception
    {
        public ExternalImageryFetchException(string message) : base(message)
        {
        }

        public ExternalImageryFetchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
