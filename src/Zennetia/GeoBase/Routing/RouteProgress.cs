namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Progress of a route calculation; the calculators pass it on to the route.
    /// </summary>
    public class RouteProgress
    {
    }
}
