namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// The arguments of a location search, as each search source receives them.
    /// </summary>
    public class LocationSearchArgs
    {
    }
}
