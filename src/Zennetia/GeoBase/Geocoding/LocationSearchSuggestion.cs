namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// One place a location search suggests.
    /// </summary>
    public class LocationSearchSuggestion
    {
    }
}
