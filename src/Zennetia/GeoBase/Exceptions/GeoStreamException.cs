using System;
using System.Net;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// A request failure that reaches the client with the given HTTP status code.
    /// </summary>
    public class GeoStreamException : Exception
    {
        public GeoStreamException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
