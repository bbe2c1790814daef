namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// What one search source found for a location search.
    /// </summary>
    public class LocationSearchResult
    {
        public LocationSearchSuggestion[] Suggestions { get; set; }

        public string[] Errors { get; set; }

        public SearchResult Status { get; set; }
    }
}
