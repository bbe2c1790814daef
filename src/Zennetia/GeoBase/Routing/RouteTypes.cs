namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// What a route calculation is for.
    /// </summary>
    public enum RouteTypes
    {
        PointToPoint,
        Directions
    }
}
