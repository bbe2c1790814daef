namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Addresses;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// An address found by forward geocoding, with where it lies and how well it matched the query.
    /// </summary>
    [JSONSerializable]
    public class GeocodeAddress
    {
        [Serialize]
        public Country Country { get; set; }

        [Serialize]
        public int Number { get; set; }

        [Serialize]
        public string Street { get; set; }

        [Serialize]
        public string City { get; set; }

        [Serialize]
        public string Region { get; set; }

        [Serialize]
        public string[] Subregions { get; set; }

        [Serialize]
        public string PostalCode { get; set; }

        [Serialize]
        public LatLon Location { get; set; }

        [Serialize]
        public LatLon Intersection { get; set; }

        [Serialize]
        public bool HasBoundingBox { get; set; }

        [Serialize, OptionalMember]
        public BoundingBox BoundingBox { get; set; }

        [Serialize]
        public GeoCodeMatch MatchType { get; set; }

        /// <summary>From 0 (no match) to 1 (the query matched exactly).</summary>
        [Serialize]
        public double Confidence { get; set; }

        /// <summary>
        /// The address on one line, formatted for its country.
        /// </summary>
        [Serialize]
        public string FormattedAddress
        {
            get { return AddressFormatter.Default.GetLongLineForm(ToAddress().GetStructuredAddress(), string.Empty); }
            set { }
        }

        public int MinNumber { get; set; }

        public int MaxNumber { get; set; }

        internal Confidence ConfidenceData { get; set; }

        /// <summary>The score of each address part behind Confidence.</summary>
        public System.Collections.Generic.Dictionary<string, int> ConfidenceScores { get; set; }

        /// <summary>The streets the address lies on in the local map data.</summary>
        internal FeatureInfo[] StreetOffsets { get; set; }

        internal Pair<int, int>[] _addressRanges;

        internal int ResultIndex { get; set; }

        /// <summary>
        /// A part of the address by name ("street", "city", "region", "postcode"); the language is
        /// that of the names (the address keeps one).
        /// </summary>
        public string this[string part, string language]
        {
            get
            {
                switch (part)
                {
                    case "street": return Street;
                    case "city": return City;
                    case "region": return Region;
                    case "postcode": return PostalCode;
                    default: return null;
                }
            }
            set
            {
                switch (part)
                {
                    case "street": Street = value; break;
                    case "city": City = value; break;
                    case "region": Region = value; break;
                    case "postcode": PostalCode = value; break;
                }
            }
        }

        /// <summary>
        /// Takes the names the native geocoder found (street, city, region, postcode, subregions).
        /// </summary>
        internal virtual void PostInit(gb_geocode_addr addr)
        {
            Street = StringUtil.IntPtrToANSIString(addr.street) ?? string.Empty;
            City = StringUtil.IntPtrToANSIString(addr.city) ?? string.Empty;
            Region = StringUtil.IntPtrToANSIString(addr.state) ?? string.Empty;
            PostalCode = StringUtil.IntPtrToANSIString(addr.post_code) ?? string.Empty;
            Subregions = addr.subregions == System.IntPtr.Zero ? new string[0]
                : GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)addr.subregion_count, addr.subregions);
        }

        public Address ToAddress()
        {
            return new Address
            {
                Country = Country,
                Number = Number,
                City = City,
                PostalCode = PostalCode,
                Regions = string.IsNullOrEmpty(Region) ? new string[0] : new[] { Region },
                SubRegions = Subregions ?? new string[0],
                ExtendedNameInfo = string.IsNullOrEmpty(Street) ? new Address.NameInfo[0] : new[] { new Address.NameInfo(Street) }
            };
        }
    }
}
