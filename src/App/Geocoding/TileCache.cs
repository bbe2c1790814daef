namespace App.Geocoding
{
    /// <summary>
    /// The tile store of a GeoStreamRepository: tiles in memory, optionally backed by a DiskTileStore.
    /// </summary>
    internal class TileCache : InMemoryImageCache
    {
        public TileCache(int maxTiles)
            : base(maxTiles)
        {
        }
    }
}
