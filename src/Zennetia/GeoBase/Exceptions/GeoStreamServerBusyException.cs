using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class GeoStreamServerBusyException : Exception
    {
        public GeoStreamServerBusyException(string message) : base(message)
        {
        }
    }
}
