namespace Zennetia.GeoBase
{
    /// <summary>
    /// Which streets a reverse geocode may answer with.
    /// </summary>
    public enum ReverseGeoCodeMode
    {
        Default = 0,
        VehiclesAllowedOnly = 1
    }
}
