/*
 * Segment filter used when a street is split into segments: it adds each segment's street zips
 * and, unless validation is skipped, keeps a segment without a valid location for the owner's
 * house number only if its zips overlap the allowed set.
 */
using Zennetia.GeoBase;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
        private sealed class SubsetFilter
        {
            public bool SkipValidation;
            public Set<uint> AllowedZips;
            public CachedStreetData Owner;
            internal bool Accepts(StreetData streetData)
            {
                streetData.AddStreetZips();
                if (!SkipValidation)
                {
                    CachedStreetData candidate = (CachedStreetData)streetData;
                    if (!candidate.GetLocation(Owner.StreetNumber).IsValid)
                    {
                        return streetData.Zips.Intersects(AllowedZips);
                    }
                }
                return true;
            }
        }
    }
}
