using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// Thrown when a serialized object uses a reserved JSON name (beginning with "__").
    /// </summary>
    public class InvalidJSONNameException : Exception
    {
        public InvalidJSONNameException(string msg) : base(msg)
        {
        }
    }
}
