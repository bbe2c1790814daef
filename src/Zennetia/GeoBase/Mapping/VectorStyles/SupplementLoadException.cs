/*
 * Exception type with a message, which can wrap the exception that caused it.
 */
using System;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    public class SupplementLoadException : Exception
    {
        public SupplementLoadException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public SupplementLoadException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
