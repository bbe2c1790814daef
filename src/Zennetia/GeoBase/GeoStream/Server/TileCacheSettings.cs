/*
 * Holds cache-write settings for one tile; Expiry defaults to DateTime.MaxValue, meaning never.
 */
using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class TileCacheSettings
    {
        public TileRequestType TileRequestType;
        public string Key;
        public bool IsSeeding;
        public DateTime Expiry = DateTime.MaxValue;
        internal int CacheLevel;
    }
}
