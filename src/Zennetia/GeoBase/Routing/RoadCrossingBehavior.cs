namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Whether a route may go straight across a road at an intersection.
    /// </summary>
    public enum RoadCrossingBehavior
    {
        Allowed = 0,
        Forbidden = 1
    }
}
