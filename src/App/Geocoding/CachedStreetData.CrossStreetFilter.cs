/*
 * Holds a query so TryReusePrevious can test, as a predicate, whether a link's
 * c9faa2b3a9557980ab531bc80594fe2e1 and c405025dcb4b21f73804347c1645884a3 fields equal the query
 * Offset and the cross street's c464417ab0a3df3e5807da5a58d777ba7.
 */
namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class CrossStreetFilter
        {
            public BTreeRowContext Query;
            internal bool MatchesCrossStreet(RouteOptions.c1311a4c70b1cd408c32e7984cbf345ce link)
            {
                return link.c9faa2b3a9557980ab531bc80594fe2e1 == Query.Offset 
                    && link.c405025dcb4b21f73804347c1645884a3 == Query.cb4b723e7e5897fbb1bdc63d2a82a617d.c464417ab0a3df3e5807da5a58d777ba7;
            }
        }
    }
}
