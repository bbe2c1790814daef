/*
 * Holds one autocomplete geocoder suggestion as a serializable record. Its public properties are
 * written out, with later ones marked optional and tied to a starting version, while its internal
 * properties carry search state such as street data, match errors, region matches and cost. After
 * a search sets StreetData, UpdateStreetName copies the display and search names from it. Address
 * then builds a structured address from ResultType, RegionLevel, Name and the region arrays.
 * ToString, the two formatted-address properties and GetHashCode all derive their text from that
 * address, and AddressConvention and IsRegion are views over AddressFormatFlags and ResultType.
 */
using System;
using Zennetia.GeoBase.Addresses;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Normalization;
using App.Geocoding;

namespace Zennetia.GeoBase.Geocoding
{
    [JSONSerializable]
	public class AutocompleteGeocoderSuggestion : ISearchSuggestion
	{
		public const int InvalidStreetNumber = -1;
		internal const int UnknownRegionSize = -1;
		internal const int SearchDoesNotSupportRegionSizes = -2;

		enum SuggestionLevel
		{
			Level0 = 0,
			Level1 = 1,
			Level2 = 2,
			Level3 = 3,
			Level4 = 4
		}

		/// <summary>
		/// StreetNumberFull is cleared before StreetNumber is set to -1, so the StreetNumber setter
		/// sees InvalidStreetNumber and leaves the full form null. Units is set to null, but its
		/// getter still returns an empty array.
		/// </summary>
		public AutocompleteGeocoderSuggestion()
		{
            PrimaryQuerySplitLocation = -1;
            StreetNumberFull = null;
            StreetNumber = -1;
			Units = null;
			RegionSize = UnknownRegionSize;
        }

        internal AutocompleteGeocoderSuggestion Clone()
        {
            var clone = (AutocompleteGeocoderSuggestion)MemberwiseClone();
            Regions = Regions != null ? (string[])Regions.Clone() : null;
            Subregions = Subregions != null ? (string[])Subregions.Clone() : null;
            return clone;
        }

        [Serialize, OptionalMember]
		public bool IsRegion
		{
			get { return ResultType == AutocompleteGeocoder.ResultType.Region; }
			// Only a Standard ResultType is changed, to Region for true and Street for false. Any
			// other ResultType ignores the assignment, so reading IsRegion back can differ from
			// the value just set.
			set { if (ResultType == AutocompleteGeocoder.ResultType.Standard) ResultType = value ? AutocompleteGeocoder.ResultType.Region : AutocompleteGeocoder.ResultType.Street; }
        }

        [Serialize(StartAtVersion = "4.5"), OptionalMember]
        public AutocompleteGeocoder.ResultType ResultType { get; set; }

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public bool IsCity
		{
			get;
			set;
		}

		[Serialize(StartAtVersion = "4.2"), OptionalMember]
		public bool IsSuburb
		{
			get;
			set;
		}

		public bool IsMileMarker
		{
			// Compares against the field default of -1, so any assigned distance other than -1
			// counts as a mile marker, including 0.
			get{return MileMarkerDistance != -1;}
		}

		[Serialize(StartAtVersion = "4.4"), OptionalMember]
		public float MileMarkerDistance
		{
			get{return m_mileMarkerDistance;}
			set{m_mileMarkerDistance = value;}
		}

		[Serialize(StartAtVersion = "4.4"), OptionalMember]
		public double Confidence  
		{
			get; 
			set;
		}

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public int RegionLevel
		{
			get;
			set;
		}

		[Serialize]
		public string Name
		{
			get;
			set;
		}

        float m_mileMarkerDistance = -1;

        int m_streetNumber = InvalidStreetNumber;

        [Serialize]
		public int StreetNumber
		{
			get { return m_streetNumber; }
			// Fills StreetNumberFull only while it is still null, so the first valid number wins.
			// For example, setting 12 gives "12", and a later setting of 14 leaves
			// StreetNumberFull as "12". To have a new number reflected, clear StreetNumberFull
			// first.
			set
			{
				m_streetNumber = value;
				if ((value != InvalidStreetNumber) && StreetNumberFull == null)
					StreetNumberFull = value.ToString();
			}
		}

		[Serialize(StartAtVersion = "4.30"), OptionalMember]
		public string StreetNumberFull
		{
			get;
			set;
		}

        Zennetia.GeoBase.Addresses.AddressUnit[] m_units = new AddressUnit[0];

		[Serialize(StartAtVersion = "4.30"), OptionalMember]
		public Zennetia.GeoBase.Addresses.AddressUnit[] Units
		{
			// Never yields null to callers, which lets Equals and Address use Units without a null
			// check.
			get { return m_units ?? new AddressUnit[0]; }
			set { m_units = value; }
        }

        [OptionalMember]
        [Serialize]
        public bool IsStreetNameOnly
        {
            // Pinned to false so that it can be serialized. Setting it to true throws
            // ArgumentException, and setting it to false is a no-op.
            get { return false; }
            set { if (value) throw new ArgumentException("IsStreetNameOnly must always be false"); }
        }

        [Serialize, OptionalMember]
        public string Suffix
        {
            get;
            set;
        }

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public string[] Regions
        {
            get;
            set;
        }

        [Serialize(StartAtVersion = "4.3"), OptionalMember]	
		public string[] Subregions
		{
			get;
			set;
		}

		[Serialize(StartAtVersion = "4.5"), OptionalMember]
        public string PostCode
        {
            get;
            set;
        }

		[Serialize]
		public Country Country
		{
			get;
			set;
		}

		[Serialize]
		public AddressConvention AddressConvention
		{
			get
			{
                // StreetNumFirstFlagged is tested first, so it takes precedence if both bits are
                // set in AddressFormatFlags.
                if ((AddressFormatFlags & AddressFormatFlags.StreetNumFirstFlagged) != 0)
                    return AddressConvention.StreetNumFirst;
                if ((AddressFormatFlags & AddressFormatFlags.StreetNumLastFlagged) != 0)
                    return AddressConvention.StreetNumLast;
                return AddressConvention.Unknown;
			}
			set
			{
                // Replaces the whole AddressFormatFlags value rather than setting one bit, so any
                // other flags are cleared. Every convention other than the two known ones maps to
                // UnknownStreetNumberFormat.
                AddressFormatFlags = (value == AddressConvention.StreetNumFirst) ? AddressFormatFlags.StreetNumFirstFlagged :
                                        (value == AddressConvention.StreetNumLast) ? AddressFormatFlags.StreetNumLastFlagged : 
                                                                        AddressFormatFlags.UnknownStreetNumberFormat;
			}
		}

        [Serialize]
        public LatLon Location
        {
            get;
            set;
        }

        [Serialize(StartAtVersion = "4.9.0.0"), OptionalMember]
        public LatLon Intersection { get; set; }

        [Serialize]
        public BoundingBox BoundingBox { get; set; }

        [Serialize(StartAtVersion = "4.11.0.0"), OptionalMember]
        public string FormattedAddress
        {
            // Recomputed from Address on every read. The setter discards its value, so a
            // deserialized text is never stored.
            get { return AddressFormatter.Default.GetLongLineForm(Address, string.Empty); }
            set { }
        }

        [Serialize(StartAtVersion = "4.11.0.0"), OptionalMember]
        public string FormattedAddressWithCountry
        {
            get { return AddressFormatter.Default.GetLongLineFormWithCountry(Address, string.Empty); }
            set { }
        }

		internal string SearchedName { get; set; }
		internal CachedStreetData StreetData { get; set; }
        internal int PrimaryQuerySplitLocation { get; set; }
		internal RegionHierarchy RegionSuggestion { get; set; }
		internal List<Tariff> PrimaryQueryMatchErrors { get; set; }
		internal RegionMatchSet RegionMatches { get; set; }
		internal AutocompleteQuery.PostcodeInfo QueryPostCodeData { get; set; }
        internal PostCodeMatchKind PostCodeMatchType { get; set; }
        internal int SearchCost { get; set; }

        internal AddressFormatFlags AddressFormatFlags { get; set; }
        internal int RegionSize { get; set; }

        /// <summary>
        /// Does nothing when StreetData is null. With a cross street, both names get a "Cross &amp;
        /// Main" prefix: the display name takes StreetData.CrossStreetName, while the search text
        /// comes from CrossStreet.CrossStreetName.SearchText.
        /// </summary>
        internal void UpdateStreetName()
		{
			if (StreetData != null)
			{
				string  fullname = StreetData.CollatedName,
                        fullname_search = StreetData.SearchText;
                if (StreetData.CrossStreetName != null)
                {
                    fullname = StreetData.CrossStreetName + " & " + fullname;
                    fullname_search = StreetData.CrossStreet.CrossStreetName.SearchText + " & " + fullname_search;
                }
				Name = fullname;
				SearchedName = fullname_search;
			}
		}

        public override bool Equals(object obj)
        {
            var other = obj as AutocompleteGeocoderSuggestion;
            if (other == null)
                return false;

            // Location is compared only when both suggestions have StreetData with a CrossStreet,
            // i.e. intersections. Otherwise two suggestions at different points can be equal. Null
            // BoundingBoxes match only each other.
            return (((BoundingBox == null && other.BoundingBox == null) || (BoundingBox != null && BoundingBox.Equals(other.BoundingBox)))
                && ((StreetData == null || StreetData.CrossStreet == null || other.StreetData == null || other.StreetData.CrossStreet == null || Location.Equals(other.Location)))
                && StreetNumberFull == other.StreetNumberFull
                && MileMarkerDistance == other.MileMarkerDistance
                && Name.Equals(other.Name)
                && ArrayUtils.Equals(Subregions, other.Subregions)
                && ArrayUtils.Equals(Regions, other.Regions)
                && ArrayUtils.Equals(Units, other.Units)
                && Country == other.Country);
        }

        public override int GetHashCode()
        {
            // Combines the formatted text and box, so changing either of them after
            // insertion moves the item in hash-based collections.
            return ToString().GetHashCode() + (BoundingBox == null ? 0 : BoundingBox.GetHashCode());
        }

        public IAddressData Address
        {
            get
            {
                var subregions = Subregions;
                var regions = Regions;
                // For region results, Name is placed into the address. A negative RegionLevel
                // replaces the subregions with Name alone. Otherwise Name is prepended to the
                // regions: Name "X" with Regions ["A"] gives ["X","A"].
                if (ResultType == AutocompleteGeocoder.ResultType.Region)
                {
                    if (RegionLevel < 0)
                        subregions = new[] { Name };
                    else
                        regions = ArrayUtils.Concat(new[] { Name }, regions);
                }

                string[] streets = new string[0];

                // Streets stay empty for region, postcode and other types. A mile marker formats
                // the distance with up to two decimals, so 12.5 gives "(MileMarker:12.5) " before
                // Name and 3.0 gives "(MileMarker:3) ".
                if (ResultType == AutocompleteGeocoder.ResultType.Street)
                    streets = new[] { Name };
                else if (ResultType == AutocompleteGeocoder.ResultType.MileMarker)
                    streets = new[] { string.Format("(MileMarker:{0:0.##}) ", MileMarkerDistance) + Name };

                // City is the first entry of the possibly extended regions, used only when
                // RegionLevel is at most 0 and the result is not a mile marker. In the region
                // example above, City becomes "X". isModified is set only for PostCode results.
                return new StructuredAddressData
                {
                    Units = Units,
                    StreetNumber = StreetNumberFull,
                    StreetNames = streets,
                    Subregions = subregions,
                    Regions = regions,
                    City = (RegionLevel <= 0 && regions != null && regions.Length != 0 && ResultType != AutocompleteGeocoder.ResultType.MileMarker) 
                                ? regions[0] 
                                : string.Empty,
                    PostCode = PostCode,
                    isModified = ResultType == AutocompleteGeocoder.ResultType.PostCode,
                    Country = Country,
                    Location = Location,
                };
            }
        }

        public override string ToString()
        {
            // Returns the same text as FormattedAddressWithCountry. GetHashCode hashes it, so the
            // hash follows every field Address reads.
            return AddressFormatter.Default.GetLongLineFormWithCountry(Address, string.Empty);
        }
    }
}
