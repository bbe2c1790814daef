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
