namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class CrossStreetFilter
        {
            public BTreeRowContext Query;
            /// <summary>
            /// Same direction: main street and cross street must both match the query.
            /// </summary>
            internal bool MatchesCrossStreet(RouteOptions.Intersection link)
            {
                return link.StreetOffset == Query.Offset 
                    && link.CrossStreetOffset == Query.cb4b723e7e5897fbb1bdc63d2a82a617d.CrossStreetOffset;
            }
        }
    }
}
