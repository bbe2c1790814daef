namespace Zennetia.GeoBase
{
    /// <summary>
    /// Where on a link a traffic signal stands.
    /// </summary>
    public enum TrafficSignalLocation
    {
        None,
        Start,
        End
    }
}
