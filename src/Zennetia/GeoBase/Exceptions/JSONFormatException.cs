using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// Thrown when text is not valid JSON or does not fit the type it is read into.
    /// </summary>
    public class JSONFormatException : Exception
    {
        public JSONFormatException(string msg) : base(msg)
        {
        }
    }
}
