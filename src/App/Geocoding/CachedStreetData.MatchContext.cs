using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class MatchContext
        {
            public BTreeRowContext Query;
            public bool SkipRegion;
            public CachedStreetData.RegionValidator Validator;
            public CachedStreetData.ValidationCallback Callback;
            public CachedStreetData Owner;
            /// <summary>
            /// Order matters: try reuse first, then resolve the cross street, then validate the
            /// region, then validate the cross street, and finally check for a duplicate. A
            /// self-referencing cross street is turned into a plain query that uses the
            /// cross-street name as its postcode text.
            /// </summary>
            internal bool TryMatch(StreetData streetData)
            {
                CachedStreetData candidate = streetData as CachedStreetData;
                candidate.Locality = (Query.Address ?? new AddressRange());
                if (Owner.TryReusePrevious(candidate, Query))
                {
                    return true;
                }
                candidate.Tags = Query.Tariffs;
                candidate.IgnoreCase = Query.c271146a043c7c1c1d7b1a3245b5c46c4;
                string[] names = new string[0];
                RouteOptions.Intersection link = null;
                if (Query.cb4b723e7e5897fbb1bdc63d2a82a617d != null)
                {
                    names = candidate.Names;
                    link
                        = Owner.ResolveCrossStreet(candidate, Query, SkipRegion, Validator, Callback);
                    if (link == null)
                    {
                        return false;
                    }
                    if (link.IsSelfReference)
                    {
                        Query.c19742f87b5664dc4846d2fb084ffcbf0 = Query.cb4b723e7e5897fbb1bdc63d2a82a617d.Name;
                        Query.cb4b723e7e5897fbb1bdc63d2a82a617d = null;
                        link = null;
                        candidate.HasChanged = true;
                    }
                }
                if (!Owner.ValidateRegion(candidate, Query, Query.c19742f87b5664dc4846d2fb084ffcbf0, SkipRegion, Validator, Callback))
                {
                    return false;
                }
                if (link != null)
                {
                    if (!Owner.ValidateCrossStreet(candidate, Query, link, names) || candidate.IsRejectedByAllowedMatches())
                    {
                        return false;
                    }
                }
                // The refresh runs even when the candidate turns out to be a worse duplicate.
                bool isWorseDuplicate = Owner.IsWorseDuplicate(candidate.Name, Query.Offset, candidate.Match.cf65817aa5ca6d7235b657b28f204b92e);
                candidate.ResetDerivedData();
                return !isWorseDuplicate;
            }
        }
    }
}
