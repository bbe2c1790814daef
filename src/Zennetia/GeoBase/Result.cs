namespace Zennetia.GeoBase
{
    /// <summary>
    /// The results an asynchronous search has gathered so far, with the search status.
    /// </summary>
    public class Result<T> where T : ISearchResult
    {
        public Result(T[] results, SearchResult status)
        {
            Results = results;
            Status = status;
        }

        public T[] Results { get; private set; }

        public SearchResult Status { get; private set; }
    }
}
