/*
 * Supplies one shared instance whose methods back static delegate fields. AlwaysTrue accepts every
 * street. IsNearbyRegion accepts a tariff whose Mode is LinkEventKind.Resumed, which
 * IsRejectedByAllowedMatches uses to detect nearby-region matches.
 */
using System;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        [Serializable]
        private sealed class Predicates
        {
            private Predicates()
            {
            }

            public static Func<StreetData, bool> AlwaysTrueFilter;

            internal bool AlwaysTrue(StreetData streetData)
            {
                return true;
            }

            public static Predicate<Tariff> NearbyRegionFilter;

            internal bool IsNearbyRegion(Tariff tariff)
            {
                return tariff.Mode == LinkEventKind.Resumed;
            }

            public static readonly Predicates Instance = new Predicates();
        }
    }
}
