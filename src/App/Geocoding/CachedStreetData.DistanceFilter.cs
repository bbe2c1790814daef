/*
 * Holds a distance and tests whether a region match set's distance equals it exactly.
 */
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class DistanceFilter
        {
            public double Distance;
            internal bool MatchesDistance(RegionMatchSet candidate)
            {
                return candidate.Distance == Distance;
            }
        }
    }
}
