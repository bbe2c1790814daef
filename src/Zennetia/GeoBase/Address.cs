namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Addresses;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// An address as reverse geocoding and the population query give it.
    /// </summary>
    [JSONSerializable]
    public class Address
    {
        [Serialize]
        public Country Country { get; set; }

        [Serialize]
        public int Number { get; set; }

        [Serialize]
        public string PostalCode { get; set; }

        [Serialize]
        public string City { get; set; }

        /// <summary>Region names, largest first.</summary>
        [Serialize]
        public string[] Regions { get; set; }

        [Serialize]
        public string[] SubRegions { get; set; }

        /// <summary>The street names with their details, primary name first.</summary>
        [Serialize]
        public NameInfo[] ExtendedNameInfo { get; set; }

        /// <summary>The first region; setting it replaces the regions with that one.</summary>
        public string Region
        {
            get { return Regions != null && Regions.Length > 0 ? Regions[0] : null; }
            set { Regions = new string[] { value }; }
        }

        /// <summary>The street names of ExtendedNameInfo.</summary>
        public string[] Names
        {
            get
            {
                if (ExtendedNameInfo == null)
                    return new string[0];
                return ArrayUtils.ConvertAll<NameInfo, string>(ExtendedNameInfo, info => info.Name);
            }
        }

        /// <summary>The primary street name; null when the address has no street.</summary>
        public string PrimaryName
        {
            get { return ExtendedNameInfo != null && ExtendedNameInfo.Length > 0 ? ExtendedNameInfo[0].Name : null; }
        }

        /// <summary>The address on one line, without the country.</summary>
        public string FormattedAddress
        {
            get { return AddressFormatter.Default.GetLongLineForm(GetStructuredAddress(), string.Empty); }
        }

        /// <summary>
        /// The address as structured address data, for the address formatter.
        /// </summary>
        public StructuredAddressData GetStructuredAddress()
        {
            return new StructuredAddressData(string.Empty, string.Empty, Number > 0 ? Number.ToString() : string.Empty, string.Empty, string.Empty, Names,
                SubRegions ?? new string[0], City ?? string.Empty, Regions ?? new string[0], PostalCode ?? string.Empty, Country, LatLon.Empty);
        }

        /// <summary>The address on one line, with the country.</summary>
        public override string ToString()
        {
            return AddressFormatter.Default.GetLongLineFormWithCountry(GetStructuredAddress(), string.Empty);
        }

        /// <summary>
        /// One street name of an address.
        /// </summary>
        [JSONSerializable]
        public class NameInfo
        {
            public NameInfo()
            {
            }

            public NameInfo(string name)
            {
                Name = name;
            }

            [Serialize]
            public string Name { get; set; }
        }
    }
}
