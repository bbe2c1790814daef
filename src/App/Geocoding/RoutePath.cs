/*
 * Pairs a route's point sequence with its travel cost.
 */
using Zennetia.GeoBase;
using Cost = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy.Cost;

namespace App.Geocoding
{
    internal class RoutePath
    {
        public LatLon[] Points { get; internal set; }

        internal Cost Cost { get; set; }
    }
}
