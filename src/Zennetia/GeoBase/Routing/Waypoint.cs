namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A stop a route must pass through, marked visited once the vehicle has been there.
    /// </summary>
    public class Waypoint : RouteStop
    {
        public Waypoint(LatLon location)
            : base(location)
        {
        }

        public bool Visited { get; set; }
    }
}
