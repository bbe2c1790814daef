using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Cache keys of super tiles: the request's folder and size key, then the super tile's zoom and
    /// position, e.g. "style/hash/GBMapTiles-4-256/16/3_7".
    /// </summary>
    internal static class KeyHasher
    {
        public static string GetKey(string tileKey, SuperTileParams superTileParams)
        {
            return String.Format("{0}/{1}/{2}_{3}", tileKey, superTileParams.Zoom, superTileParams.SuperX, superTileParams.SuperY);
        }
    }
}
