namespace Zennetia.GeoBase.Internal
{
    using App.Geocoding;

    /// <summary>
    /// Runs one search of the address database.
    /// </summary>
    internal delegate gb_geocode_addr[] Searcher(SEARCH_TYPE type, NativeAllocator allocator, int[] files, gb_geocode_addr query, CancelSource.CancellationFlag cancelToken);
}
