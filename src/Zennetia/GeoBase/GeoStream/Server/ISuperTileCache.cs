namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The in-memory cache of rendered super tiles.
    /// </summary>
    public interface ISuperTileCache
    {
        void Add(SuperTile superTile);
        bool TryGetSuperTile(string key, out SuperTile superTile);
        bool DiscardOneSuperTile();
        void SoftRemove(SuperTile superTile);
    }
}
