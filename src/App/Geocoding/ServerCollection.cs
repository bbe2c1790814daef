using System.Collections.Generic;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    /// <summary>
    /// The servers whose statistics a store holds. "This Server" names the local server.
    /// </summary>
    internal abstract class ServerCollection
    {
        internal const string ThisServer = "This Server";

        /// <summary>
        /// True when several servers share the store, so their data can be aggregated.
        /// </summary>
        public abstract bool Distributed { get; }

        /// <summary>
        /// The servers holding the given block (the key's server is ignored), by name, with where
        /// each one's copy is stored.
        /// </summary>
        public abstract Dictionary<string, string> GetServersPath(StatsPageKey block);

        public abstract List<string> GetSubServers();
    }
}
