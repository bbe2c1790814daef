using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The routing strategy and vehicle spec of each routing network the server named, by network
    /// id, each kept for MaxAge.
    /// </summary>
    class RouteCache
    {
        private readonly Dictionary<Guid, KeyValuePair<RoutingStrategy, VehicleSpec>> routes = new Dictionary<Guid, KeyValuePair<RoutingStrategy, VehicleSpec>>();
        private readonly Dictionary<Guid, DateTime> storeDates = new Dictionary<Guid, DateTime>();

        public TimeSpan MaxAge = new TimeSpan(24, 0, 0);

        public void Store(Guid networkId, RoutingStrategy strategy, VehicleSpec vehicleSpec)
        {
            lock (routes)
            {
                routes[networkId] = new KeyValuePair<RoutingStrategy, VehicleSpec>(strategy, vehicleSpec);
                storeDates[networkId] = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Calls onCached with a stored entry younger than MaxAge, otherwise drops the entry and
        /// calls onMissing.
        /// </summary>
        public void TryGet(Guid networkId, Action<RoutingStrategy, VehicleSpec> onCached, Action onMissing)
        {
            KeyValuePair<RoutingStrategy, VehicleSpec> entry;
            bool found;
            lock (routes)
            {
                found = routes.TryGetValue(networkId, out entry) && DateTime.UtcNow - storeDates[networkId] < MaxAge;
                if (!found)
                {
                    routes.Remove(networkId);
                    storeDates.Remove(networkId);
                }
            }
            if (found)
                onCached(entry.Key, entry.Value);
            else
                onMissing();
        }
    }
}
