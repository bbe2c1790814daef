/*
 * Holds a link so RegisterCrossStreet can find its mirror image. A candidate matches when its
 * c9faa2b3a9557980ab531bc80594fe2e1 equals the held link's c405025dcb4b21f73804347c1645884a3, and
 * the other way round. LinkPredicate is created lazily from MatchesLink.
 */
using System;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class LinkFilter
        {
            public RouteOptions.c1311a4c70b1cd408c32e7984cbf345ce Link;
            public Predicate<RouteOptions.c1311a4c70b1cd408c32e7984cbf345ce> LinkPredicate;
            internal bool MatchesLink(RouteOptions.c1311a4c70b1cd408c32e7984cbf345ce candidate)
            {
                return (candidate.c9faa2b3a9557980ab531bc80594fe2e1 == Link.c405025dcb4b21f73804347c1645884a3 
                    && candidate.c405025dcb4b21f73804347c1645884a3 == Link.c9faa2b3a9557980ab531bc80594fe2e1);
            }
        }
    }
}
