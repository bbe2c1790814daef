using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// A street found by a country index search: its names, the region it was searched in, and
    /// the fake zips of its pieces (read from DataFile).
    /// </summary>
    internal class StreetCandidate : StreetData
    {
        private readonly Set<uint> zips = new Set<uint>();
        private bool isOutsideRegion;

        public StreetCandidate(Country country, string[] names, IRegion region) : base(country, names)
        {
            SourceRegion = region;
            CandidateKey = string.Join("|", names) + "@" + (region == null ? string.Empty : region.Id.ToString());
        }

        internal IRegion SourceRegion { get; private set; }

        /// <summary>Candidates with the same key (names and region) are the same street.</summary>
        internal string CandidateKey { get; private set; }

        internal uint DataFile { get; set; }

        /// <summary>True for a street of the searched regions, false for one found by the fallback.</summary>
        internal bool IsPrimary { get; set; }

        /// <summary>True when none of the street's fake zips belongs to the region it was searched in.</summary>
        internal bool IsOutsideRegion
        {
            get { return isOutsideRegion; }
        }

        internal string SearchedPostcode { get; set; }

        internal string SearchedName { get; set; }

        internal int FoundOrder { get; set; }

        internal uint[] FakeZips
        {
            get { return zips.ToArray(); }
        }

        /// <summary>Sets the street's offset and reads its fake zips to tell whether it lies in the region.</summary>
        internal void SetOffset(uint offset)
        {
            Street street = GBMarshalHelper.QueryStreet(new FeatureInfo { file = DataFile, offset = offset });
            AddOffset(offset, new uint[] { street.LeftZip, street.RightZip });
            StatementRegion region = SourceRegion as StatementRegion;
            isOutsideRegion = region != null && !zips.Intersects(region.FakeZips);
        }

        internal void AddOffset(uint offset, uint[] fakeZips)
        {
            if (fakeZips != null)
                zips.AddRange(fakeZips);
        }
    }
}
