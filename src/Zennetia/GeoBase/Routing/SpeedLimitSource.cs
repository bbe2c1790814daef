namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Where a speed limit comes from.
    /// </summary>
    public enum SpeedLimitSource
    {
        Unknown,
        Posted,
        Implied
    }
}
