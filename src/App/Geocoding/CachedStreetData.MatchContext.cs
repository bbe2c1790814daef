/*
 * Carries one query's settings into the per-candidate callback that CachedStreetData.FindMatch
 * hands to AddCandidate. TryMatch first tries to reuse the previous candidate's result, then
 * resolves an optional cross street, validates the candidate's region, and checks the cross-street
 * pairing and the allowed-match flags. Last, it rejects a candidate that is a worse duplicate of a
 * result already stored under the same name. Owner is the CachedStreetData that collects the
 * results and holds the shared caches.
 */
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
            internal bool TryMatch(StreetData streetData)
            {
                CachedStreetData candidate = streetData as CachedStreetData;
                candidate.Locality = (Query.Address ?? new AddressRange());
                if (Owner.TryReusePrevious(candidate, Query))
                {
                    return true;
                }
                candidate.Tags = Query.Tariffs;
                candidate.IgnoreCase = Query.IgnoreCase;
                // Names are captured only when a cross street is requested, because only
                // ValidateCrossStreet uses them, and it runs only with a link.
                string[] names = new string[0];
                RouteOptions.Intersection link = null;
                if (Query.CrossStreet != null)
                {
                    names = candidate.Names;
                    link
                        = Owner.ResolveCrossStreet(candidate, Query, SkipRegion, Validator, Callback);
                    if (link == null)
                    {
                        return false;
                    }
                    // A cross street equal to the street itself downgrades the query to a plain
                    // street search: the cross-street name becomes the matched primary text, the
                    // cross street is dropped and the candidate is marked changed.
                    if (link.IsSelfReference)
                    {
                        Query.PrimaryQueryMatched = Query.CrossStreet.Name;
                        Query.CrossStreet = null;
                        link = null;
                        candidate.HasChanged = true;
                    }
                }
                if (!Owner.ValidateRegion(candidate, Query, Query.PrimaryQueryMatched, SkipRegion, Validator, Callback))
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
                bool isWorseDuplicate = Owner.IsWorseDuplicate(candidate.Name, Query.Offset, candidate.Match.Distance);
                candidate.ResetDerivedData();
                return !isWorseDuplicate;
            }
        }
    }
}
