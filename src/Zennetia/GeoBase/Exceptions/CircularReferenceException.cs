using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// Thrown when an object to serialize contains itself.
    /// </summary>
    public class CircularReferenceException : Exception
    {
        public CircularReferenceException(string msg) : base(msg)
        {
        }
    }
}
