using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class GeoBaseInternalException : Exception
    {
        public GeoBaseInternalException(string message)
            : base(message)
        {
        }

        public GeoBaseInternalException(InternalExceptions reason)
            : base("GeoBase internal error: " + reason)
        {
        }

        public GeoBaseInternalException(string message, InternalExceptions reason)
            : base(string.Format("{0} ({1})", message, reason))
        {
        }
    }

    public enum InternalExceptions
    {
        RouteNonExistantRouteGuid,
        TileRequestError,
        InvalidWmsRequest
    }
}
