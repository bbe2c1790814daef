/*
 * Provides one shared instance whose methods back two static delegates: LocationConverter maps a
 * Waypoint2 to its Location, and FlaggedFilter tests IsRouteKind. RTreeEntry's constructor creates
 * each delegate the first time it finds it null and reuses it afterwards.
 */
using System;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        partial class RTreeEntry
        {
            [Serializable]
            internal sealed class DelegateCache
            {
                private DelegateCache()
                {
                }

                public static Converter<Waypoint2, LatLon> LocationConverter;

                internal LatLon GetLocation(Waypoint2 waypoint)
                {
                    return waypoint.Location;
                }

                public static Predicate<Waypoint2> FlaggedFilter;

                internal bool IsFlagged(Waypoint2 waypoint)
                {
                    return waypoint.IsRouteKind;
                }

                public static readonly DelegateCache Instance = new DelegateCache();
            }
        }
    }
}
