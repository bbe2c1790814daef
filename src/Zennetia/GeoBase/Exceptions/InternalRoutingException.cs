using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class InternalRoutingException : Exception
    {
        public InternalRoutingException(string message) : base(message)
        {
        }
    }
}
