namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// Provides a simple interface for searching regions.
    /// </summary>
    /// <seealso cref="Result&lt;GeoRegion&gt;">GeoRegion.Result</seealso>
    /// <seealso cref="RegionSearchType">RegionSearchType</seealso> 
    [Unobfuscated]
    public interface IRegionSearcher
    {
        /// <summary>
        /// level selects which regions to return; the second overload also takes a search string.
        /// </summary>
        RegionSearchResult GetRegions(int level);
// ReSharper disable UnusedMember.Global
        [Unobfuscated]
        RegionSearchResult GetRegions(int level, string searchstring);
// ReSharper restore UnusedMember.Global        
    }
}
