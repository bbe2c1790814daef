/*
 * Computes directions for a LocalRoute by sending its points to a contraction hierarchies backend
 * and keeping the points of the first returned path as this object's point cache.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    internal class ContractionHierarchyDirections : Directions
    {
        internal ContractionHierarchyDirections(LocalRoute route, string uri, int maxConnections, TimeSpan timeout, RouteCallback callback)
        {
            // Points are ordered start, stops, end; a null start or end is simply left out.
            var points = new List<LatLon>();
            if (route.Start != null)
            {
                points.Add(route.Start.Location);
            }
            foreach (RouteStop stop in route.Stops)
            {
                points.Add(stop.Location);
            }
            if (route.End != null)
            {
                points.Add(route.End.Location);
            }
            var request = new LocalRouteRequest(points.ToArray(), route.Strategy, route.VehicleSpec, new Action<RoutePath[]>(OnPathsReceived), null)
            {
                AccessKeys = route.CustomRoutingAccessKeys
            };
            // The callback overload is used, so the given timeout applies as is and RequestWeight
            // is not substituted.
            new ContractionHierarchiesClient(uri, maxConnections, timeout).CalculateRoute(request, callback);
        }

        private void OnPathsReceived(RoutePath[] paths)
        {
            points_cache = paths[0].Points;
        }
    }
}
