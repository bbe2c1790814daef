using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class SerializationException : Exception
    {
        public SerializationException(string message) : base(message)
        {
        }
    }
}
