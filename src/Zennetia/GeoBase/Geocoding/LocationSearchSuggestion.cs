using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// One place a location search suggests.
    /// </summary>
    public class LocationSearchSuggestion
    {
        public LocationSearchSuggestion()
        {
            Location = LatLon.Empty;
            Intersection = LatLon.Empty;
        }

        public LocationSearch.ResultType ResultType { get; set; }

        public string Name { get; set; }

        public LatLon Location { get; set; }

        /// <summary>The point of the street nearest Location, for street results.</summary>
        public LatLon Intersection { get; set; }

        /// <summary>The extent of the place; null for a point.</summary>
        public BoundingBox BoundingBox { get; set; }

        /// <summary>From 0 to 1.</summary>
        public double Confidence { get; set; }

        public string DisplayText { get; set; }

        public string DisplayTextWithCountry { get; set; }

        public int StreetNumber { get; set; }

        public string StreetNumberFull { get; set; }

        public string StreetName { get; set; }

        public string[] Regions { get; set; }

        public string[] Subregions { get; set; }

        public string PostCode { get; set; }

        public Country Country { get; set; }

        public IAddressData Address { get; set; }

        /// <summary>The street link the place lies on; null when none is known.</summary>
        public StreetLink Link { get; private set; }

        public void SetLink(StreetLink link)
        {
            Link = link;
        }

        /// <summary>
        /// Names the suggestion by its street number and street, else by its first subregion or
        /// region, else by its display text.
        /// </summary>
        public void SetNameFromOtherFields()
        {
            if (!string.IsNullOrEmpty(StreetName))
                Name = string.IsNullOrEmpty(StreetNumberFull) ? StreetName : StreetNumberFull + " " + StreetName;
            else if (Subregions != null && Subregions.Length != 0)
                Name = Subregions[0];
            else if (Regions != null && Regions.Length != 0)
                Name = Regions[0];
            else
                Name = DisplayText;
        }
    }
}
