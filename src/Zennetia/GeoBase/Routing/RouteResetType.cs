namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// How much of a router's loaded network a reset discards.
    /// </summary>
    public enum RouteResetType
    {
        Full
    }
}
