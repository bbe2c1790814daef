namespace Zennetia.GeoBase
{
    /// <summary>
    /// Serves as the element type constraint for IAsyncSearchable results.
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// Check whether a string matches this result. Eg, search for "GPS" to match "Global Positioning System"
        /// </summary>
        bool MatchesQuery(string query);
    }
}
