using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// Thrown when a JSON object names a type that is not registered or not serializable.
    /// </summary>
    public class UnknownJSONTypeException : Exception
    {
        public UnknownJSONTypeException(string msg) : base(msg)
        {
        }
    }
}
