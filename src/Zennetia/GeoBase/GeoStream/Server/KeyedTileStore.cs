using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Tiles by key; adding under an existing key replaces the entry. Callers synchronize.
    /// </summary>
    public class KeyedTileStore<TKey, TTile>
    {
        private readonly Dictionary<TKey, TTile> tiles = new Dictionary<TKey, TTile>();

        public void Add(TKey key, TTile tile)
        {
            tiles[key] = tile;
        }

        public bool TryGetValue(TKey key, out TTile tile)
        {
            return tiles.TryGetValue(key, out tile);
        }

        public bool Remove(TKey key)
        {
            return tiles.Remove(key);
        }
    }
}
