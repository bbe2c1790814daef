using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class RouteNotFoundException : Exception
    {
        public RouteNotFoundException(string message) : base(message)
        {
        }
    }
}
