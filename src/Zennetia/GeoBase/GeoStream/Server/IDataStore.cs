using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A keyed store shared by several servers, loaded from a plugin (StatisticsDataSourcePlugin).
    /// Get returns the default value for a missing key.
    /// </summary>
    public interface IDataStore<T>
    {
        T Get(string key);

        void Put(string key, T value);

        void Delete(string key);

        /// <summary>
        /// The stored keys that start with the prefix.
        /// </summary>
        IEnumerable<string> ListKeys(string prefix);
    }
}
