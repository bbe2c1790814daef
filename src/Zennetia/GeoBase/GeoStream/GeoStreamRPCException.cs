using System;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// A call to a GeoStream server handler failed or returned an error.
    /// </summary>
    public class GeoStreamRPCException : Exception
    {
        public GeoStreamRPCException(string message) : base(message)
        {
        }
    }
}
