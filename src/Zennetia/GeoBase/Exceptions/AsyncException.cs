using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// Carries a failure of an asynchronous callback to the waiting thread, as InnerException.
    /// </summary>
    public class AsyncException : Exception
    {
        public AsyncException(Exception innerException)
            : base("An asynchronous operation failed: " + innerException.Message, innerException)
        {
        }
    }
}
