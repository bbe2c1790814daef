/*
 * Tests whether a candidate intersection mirrors the held one, with street and cross-street
 * offsets swapped, so the same crossing reached from the other street is recognized.
 */
using System;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class LinkFilter
        {
            public RouteOptions.Intersection Link;
            public Predicate<RouteOptions.Intersection> LinkPredicate;
            internal bool MatchesLink(RouteOptions.Intersection candidate)
            {
                return (candidate.StreetOffset == Link.CrossStreetOffset 
                    && candidate.CrossStreetOffset == Link.StreetOffset);
            }
        }
    }
}
