/*
 * Holds a distance so a predicate can select RegionMatchSet candidates whose
 * cf65817aa5ca6d7235b657b28f204b92e value equals it exactly.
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
                return candidate.cf65817aa5ca6d7235b657b28f204b92e == Distance;
            }
        }
    }
}
