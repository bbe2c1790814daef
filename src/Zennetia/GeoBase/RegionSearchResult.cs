namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The regions a region search found and how the search ended.
    /// </summary>
    [Unobfuscated]
    public class RegionSearchResult
    {
        public RegionSearchResult(RegionData[] results, SearchResult status)
        {
            Results = results;
            Status = status;
        }

        public RegionData[] Results { get; private set; }

        public SearchResult Status { get; private set; }
    }
}
