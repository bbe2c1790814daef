/*
 * Holds a query and tests whether an intersection links the query's street offset to its requested
 * cross-street offset.
 */
namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class CrossStreetFilter
        {
            public BTreeRowContext Query;
            internal bool MatchesCrossStreet(RouteOptions.Intersection link)
            {
                return link.StreetOffset == Query.Offset 
                    && link.CrossStreetOffset == Query.CrossStreet.CrossStreetOffset;
            }
        }
    }
}
