namespace Zennetia.GeoBase
{
    /// <summary>
    /// State or outcome of a search.
    /// </summary>
    public enum SearchResult
    {
        Searching,
        SearchCompleted,
        SearchCancelled,
        Timeout,
        TooManyResults,
        TooManyResultsReturned,
        TooGeneric
    }
}
