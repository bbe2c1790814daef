/*
 * Turns a zip into a 64-bit cache key for the held query through MakeKey, either keeping the
 * query's forced flag or forcing it on.
 */
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class KeyConverter
        {
            public BTreeRowContext Query;
            internal ulong ToKey(uint zip)
            {
                return CachedStreetData.MakeKey(Query.QueryId, zip, Query.IsForced);
            }
            internal ulong ToKeyForced(uint zip)
            {
                return CachedStreetData.MakeKey(Query.QueryId, zip, true);
            }
        }
    }
}
