using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The external server answered with one of the layer's allowed errors: it has no imagery there.
    /// </summary>
    public class ExternalImageryDataUnavailableException : ExternalImageryFetchException
    {
        public ExternalImageryDataUnavailableException(string message) : base(message)
        {
        }

        public ExternalImageryDataUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
