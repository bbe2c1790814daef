using System;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// A call to a GeoStream server was aborted before it completed.
    /// </summary>
    public class GeoStreamRequestAbortedException : Exception
    {
        public GeoStreamRequestAbortedException(string message) : base(message)
        {
        }
    }
}
