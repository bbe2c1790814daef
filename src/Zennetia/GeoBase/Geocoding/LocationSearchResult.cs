namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// What one search source found for a location search.
    /// </summary>
    public class LocationSearchResult
    {
    }
}
