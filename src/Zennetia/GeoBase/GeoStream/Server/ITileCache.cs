using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A persistent store of tiles by key, with optional tags and expiry.
    /// </summary>
    public interface ITileCache<T>
    {
        void Put(string key, DateTime expiry, T tile);
        void Put(string key, DateTime expiry, T tile, Dictionary<string, string> tags);
        void PutWithCreationDate(string key, DateTime creationDate, T tile);
        bool TryGet(string key, out T tile);
        bool TryGet(string key, out T tile, out bool hasTags);
        bool TryGet(string key, TileCreationFunc<T> tileCreationFunc, out T tile, out bool hasTags);
        bool TryGet(string key, DateTime minCreationDate, out T tile, out DateTime creationDate);
        bool TryGet(string key, DateTime minCreationDate, out T tile, out DateTime creationDate, out bool wasExpired);
        bool TryGet(string key, DateTime minCreationDate, bool acceptExpired, out T tile, out DateTime creationDate, out bool wasExpired);
        bool Contains(string key);
        string GetTag(string key, string tagName);
        void DeleteTag(string key, string tagName);
        List<string> ListObjects(string key);
        Dictionary<string, object> StreamingParameters { set; }
    }
}
