namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A place a route starts at, passes through or ends at.
    /// </summary>
    public class RouteStop
    {
        public RouteStop(LatLon location)
        {
            Location = location;
        }

        public LatLon Location { get; set; }
    }
}
