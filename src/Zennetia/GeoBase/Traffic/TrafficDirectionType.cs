namespace Zennetia.GeoBase.Traffic
{
    /// <summary>
    /// The direction of travel along a link.
    /// </summary>
    public enum TrafficDirectionType
    {
        Forward,
        Reverse
    }
}
