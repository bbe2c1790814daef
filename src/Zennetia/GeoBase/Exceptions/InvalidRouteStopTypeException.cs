using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class InvalidRouteStopTypeException : Exception
    {
        public InvalidRouteStopTypeException() : base("Every stop of the route must be a Waypoint.")
        {
        }
    }
}
