/*
 * Binds a query so zips can be turned into cache keys with MakeKey. ToKey uses the query's own
 * c843a6c2de03aac303cd0406e3a1f2253 flag, while ToKeyForced always sets it.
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
                return CachedStreetData.MakeKey(Query.c40003db3be7aae7fd75838c3e65b66e3, zip, Query.c843a6c2de03aac303cd0406e3a1f2253);
            }
            internal ulong ToKeyForced(uint zip)
            {
                return CachedStreetData.MakeKey(Query.c40003db3be7aae7fd75838c3e65b66e3, zip, true);
            }
        }
    }
}
