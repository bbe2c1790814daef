namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Whether a route may turn around at the end of a dead-end street.
    /// </summary>
    public enum DeadendUTurnBehavior
    {
        Forbidden,
        Allowed
    }
}
