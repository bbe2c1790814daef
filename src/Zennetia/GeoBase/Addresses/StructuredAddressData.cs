using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Stores information about a structured address
    /// </summary>
    public class StructuredAddressData : IStructuredAddressData
    {
        /// <summary>
        /// Values are strings, string arrays, or an AddressUnit array. The getters cast them, so
        /// each key must hold the type its property expects.
        /// </summary>
        private Dictionary<string, object> dictionary;

        internal bool isModified;

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredAddressData"/> class.
        /// </summary>
        public StructuredAddressData()
            : this(string.Empty, new AddressUnit[0], string.Empty, string.Empty, string.Empty, new string[0], new string[0], string.Empty, new string[0], string.Empty, Zennetia.GeoBase.Country.Unknown, LatLon.Empty)
        {
        }

        // Backwards compatability constructor, for old properties
        public StructuredAddressData(
            string building,
            string unit,
            string streetNumber,
            string minStreetNumber,
            string maxStreetNumber,
            string[] streetNames,
            string[] subregions,
            string city,
            string[] regions,
            string postcode,
            Country country,
            LatLon location)
            : this(building,
                   !String.IsNullOrEmpty(unit) ? new AddressUnit[] { new AddressUnit(UnitType.Unit, unit) } : new AddressUnit[0],
                   streetNumber,
                   minStreetNumber,
                   maxStreetNumber,
                   streetNames,
                   subregions,
                   city,
                   regions,
                   postcode,
                   country,
                   location)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredAddressData"/> class.
        /// </summary>
        /// <param name="building">The building.</param>
        /// <param name="units">The units.</param>
        /// <param name="streetNumber">The street number.</param>
        /// <param name="minStreetNumber">The min street number.</param>
        /// <param name="maxStreetNumber">The max street number.</param>
        /// <param name="streetNames">The street names.</param>
        /// <param name="subregions">The sub region list.</param>
        /// <param name="city">The city.</param>
        /// <param name="regions">The region list.</param>
        /// <param name="postcode">The postcode.</param>
        /// <param name="country">The country.</param>
        /// <param name="location">The location.</param>
        public StructuredAddressData(
            string building,
            AddressUnit[] units,
            string streetNumber,
            string minStreetNumber,
            string maxStreetNumber,
            string[] streetNames,
            string[] subregions,
            string city,
            string[] regions,
            string postcode,
            Country country,
            LatLon location)
        {
            // The dictionary must exist before any setter runs. Units is assigned before anything
            // reads "Units", and the Units setter also writes "Unit", so both keys exist after
            // construction.
            dictionary = new Dictionary<string, object>();
            Building = building;
            // The Units setter reads value.Length, so passing null units throws
            // NullReferenceException.
            Units = units;
            StreetNumber = streetNumber;
            MinStreetNumber = minStreetNumber;
            MaxStreetNumber = maxStreetNumber;
            StreetNames = streetNames;
            Subregions = subregions;
            City = city;
            Regions = regions;
            PostCode = postcode;
            Country = country;
            Location = location;
        }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        public Country Country { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public LatLon Location { get; set; }

        #region IAddressData Members

        /// <summary>
        /// Gets the specified field converted to the specified type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fieldName">Name of the field as specified in the Fields property.
        /// Fields are case-sensitive</param>
        /// <exception cref="ArgumentException">The field doesn't exist or the type conversion
        /// failed</exception>
        /// <returns></returns>
        public T Get<T>(string fieldName)
        {
            object o;

            // State, Suburb, County and Country are not dictionary keys. They are derived from
            // Regions, from Subregions, or from the Country property, which is returned as its
            // enum name.
            switch (fieldName)
            {
                // Index mapped to other properties
                case "State": o = State; break;
                case "Suburb": o = Suburb; break;
                case "County": o = County; break;
                case "Country": o = Country.ToString(); break;
                default:
                    o = dictionary[fieldName];
                    break;
            }

            // Arrays are not IConvertible, so they are cast directly. Reading "Regions" as
            // string[] works, while reading it as string throws InvalidCastException.
            if (o is IConvertible)
            {
                return (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                return (T)o;
            }
        }

        /// <summary>
        /// Gets the name of all available fields in the correct display order
        /// </summary>
        /// <value>The fields.</value>
        public IEnumerable<string> Fields
        {
            get
            {
                // The derived names are appended after the stored keys, so they always come last.
                var keys = new List<string>(dictionary.Keys);
                keys.Add("State");
                keys.Add("County");
                keys.Add("Suburb");
                keys.Add("Country");
                return keys;
            }
        }

        #endregion

        //
        // String fields
        //

        /// <summary>
        /// Gets or sets the building name, for example "Empire State Building".
        /// </summary>
        /// <value>The building.</value>
        public String Building
        {
            get { return (String)dictionary["Building"]; }
            set { dictionary["Building"] = value; }
        }

        /// <summary>
        /// Gets or sets the unit, for example "STE C2".
        /// </summary>
        /// <value>The unit.</value>
        [Obsolete("Unit is deprecated. Use Units instead.")]
        public String Unit
        {
            get { return (String)dictionary["Unit"]; }
            set
            {
                dictionary["Unit"] = value;
                // Keeps Units in step with Unit: the first Unit-type entry is updated, or a new
                // entry is appended if none exists.
                List<AddressUnit> units = new List<AddressUnit>((AddressUnit[])dictionary["Units"]);
                int index = ArrayUtils.FindIndex(units.ToArray(), au => au.UnitType == UnitType.Unit);
                if (index < 0)
                {
                    units.Add(new AddressUnit(UnitType.Unit, value));
                }
                else
                {
                    // The entry object is changed in place, so an array previously returned by
                    // Units also sees the new value.
                    units[index].Unit = value;
                }
                dictionary["Units"] = units.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the units, for example "Building 1", "Suite 33"
        /// </summary>
        /// <value>The units.</value>
        public AddressUnit[] Units
        {
            get { return (AddressUnit[])dictionary["Units"]; }
            set
            {
                dictionary["Units"] = value;
                if (value.Length != 0)
                {
                    // Unit mirrors the first Unit-type entry, or is empty if there is none. For
                    // example, units [Suite "33", Unit "4", Unit "5"] give Unit "4".
                    dictionary["Unit"] = string.Empty;
                    foreach (AddressUnit a in (AddressUnit[])dictionary["Units"])
                    {
                        if (a.UnitType == UnitType.Unit)
                        {
                            dictionary["Unit"] = a.Unit;
                            break;
                        }
                    }
                }
                else
                {
                    dictionary["Unit"] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the street number.
        /// </summary>
        /// <value>The street number.</value>
        public String StreetNumber
        {
            get { return (String)dictionary["StreetNumber"]; }
            set { dictionary["StreetNumber"] = value; }
        }

        /// <summary>
        /// Gets or sets the min street number.
        /// </summary>
        /// <value>The min street number.</value>
        public String MinStreetNumber
        {
            get { return (String)dictionary["MinStreetNumber"]; }
            set { dictionary["MinStreetNumber"] = value; }
        }

        /// <summary>
        /// Gets or sets the max street number.
        /// </summary>
        /// <value>The max street number.</value>
        public String MaxStreetNumber
        {
            get { return (String)dictionary["MaxStreetNumber"]; }
            set { dictionary["MaxStreetNumber"] = value; }
        }

        /// <summary>
        /// Gets or sets the street names. All the aliases are included
        /// </summary>
        /// <value>The street names.</value>
        public String[] StreetNames
        {
            get { return (String[])dictionary["StreetNames"]; }
            set { dictionary["StreetNames"] = value; }
        }

        /// <summary>
        /// Gets or sets the sub regions.
        /// </summary>
        /// <value>The sub regions.</value>
        public String[] Subregions
        {
            get { return (String[])dictionary["Subregions"]; }
            set { dictionary["Subregions"] = value; }
        }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public String City
        {
            get { return (String)dictionary["City"]; }
            set { dictionary["City"] = value; }
        }

        /// <summary>
        /// Gets or sets the regions.
        /// </summary>
        /// <value>The regions.</value>
        public String[] Regions
        {
            get { return (String[])dictionary["Regions"]; }
            set { dictionary["Regions"] = value; }
        }

        /// <summary>
        /// Gets or sets the post code.
        /// </summary>
        /// <value>The post code.</value>
        public String PostCode
        {
            get { return (String)dictionary["PostCode"]; }
            set { dictionary["PostCode"] = value; }
        }

        /// <summary>
        /// Gets or sets the county.
        /// </summary>
        /// <value>The county.</value>
        public String County
        {
            get
            {
                string value = string.Empty;
                if (Regions != null && Regions.Length > 1)
                {
                    // County is the second-to-last region. For Regions {"A","B","C"}, County is
                    // "B" and State is "C".
                    value = Regions[Regions.Length - 2];
                }

                return value;
            }
            set
            {
                if (Regions == null || Regions.Length == 0)
                {
                    // With no regions, two entries are created: the county, then an empty state.
                    // State then reads "".
                    Regions = new string[] { value, string.Empty };
                }
                else if (Regions.Length == 1)
                {
                    // A single existing region is treated as the state and kept last, with the
                    // county placed before it.
                    Regions = new string[] { value, Regions[0] };
                }
                else
                {
                    // This writes into the existing array, so any caller holding the Regions array
                    // sees the change.
                    Regions[Regions.Length - 2] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public String State
        {
            get
            {
                string value = string.Empty;
                if (Regions != null && Regions.Length != 0)
                {
                    value = Regions[Regions.Length - 1];
                }

                return value;
            }
            set
            {
                if (Regions != null && Regions.Length != 0)
                {
                    // Replaces the last region in place. Only when there are no regions is a new
                    // one-element array created.
                    Regions[Regions.Length - 1] = value;
                }
                else
                {
                    Regions = new string[] { value };
                }
            }
        }

        /// <summary>
        /// Gets or sets the suburb.
        /// </summary>
        /// <value>The suburb.</value>
        public String Suburb
        {
            get
            {
                string value = string.Empty;
                if (Subregions != null && Subregions.Length != 0)
                {
                    value = Subregions[Subregions.Length - 1];
                }

                return value;
            }

            set
            {
                if (Subregions != null && Subregions.Length != 0)
                {
                    // Replaces the last subregion in place, so holders of the Subregions array see
                    // the change.
                    Subregions[Subregions.Length - 1] = value;
                }
                else
                {
                    Subregions = new string[] { value };
                }
            }
        }

        /// <summary>
        /// Gets the other culture representation of this address.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        /// <returns></returns>
        public IStructuredAddressData GetOtherCulture(string cultureName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current StructuredAddressData.
        /// </summary>
        /// <param name="obj">The object to compare with the current StructuredAddressData.</param>
        /// <returns>
        /// Returns false if the objects are not of the same type. Otherwise compares the
        /// countries, locations, building, city, max and min street numbers, post code,
        /// regions, street names, street number, subregions, unit and arrays and returns
        /// the result.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The `is` test is false for null, so null compares unequal without a separate check.
            if (!(obj is StructuredAddressData))
            {
                return false;
            }

            StructuredAddressData other = (StructuredAddressData)obj;
            // Unit is compared as well as Units, although the setters keep Unit derived from
            // Units.
            return
                Country == other.Country &&
                Location == other.Location &&
                Building == other.Building &&
                City == other.City &&
                MaxStreetNumber == other.MaxStreetNumber &&
                MinStreetNumber == other.MinStreetNumber &&
                PostCode == other.PostCode &&
                ArrayUtils.AreEqual<string>(Regions, other.Regions) &&
                ArrayUtils.AreEqual<string>(StreetNames, other.StreetNames) &&
                StreetNumber == other.StreetNumber &&
                ArrayUtils.AreEqual<string>(Subregions, other.Subregions) &&
                ArrayUtils.AreEqual<AddressUnit>(Units, other.Units) &&
                Unit == other.Unit;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>Hash code for this address based on a combination of the street
        /// number, name, subregions, regions, city, post code, country, street unit
        /// location and building.</returns>
        public override int GetHashCode()
        {
            // Uses ToFullString rather than ToString, so fields that the formatter leaves out
            // still affect the hash.
            return ToFullString().GetHashCode();
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>The <see cref="AddressFormatter"/> default instance to produce a long
        /// line form with country as string.</returns>
        public override string ToString()
        {
            return AddressFormatter.Default.GetLongLineFormWithCountry(this, string.Empty);
        }

        /// <summary>
        /// To the full string.
        /// </summary>
        /// <returns>A combination of the street number, name, subregions, regions, city,
        /// post code, country, street unit, location and building.</returns>
        private string ToFullString()
        {
            // Null arrays are joined as empty. Units is dereferenced directly, so it must not be
            // null.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", new object[]
                {
                    StreetNumber,
                    String.Join(",", StreetNames ?? new string[0]),
                    String.Join(",", Subregions ?? new string[0]),
                    String.Join(",", Regions ?? new string[0]),
                    City,
                    PostCode,
                    Country,
                    MinStreetNumber,
                    MaxStreetNumber,
                    String.Join(",", Units.Length > 0 ? ArrayUtils.ConvertAll<AddressUnit, string>(Units, au => au.ToString()) : new string[0]),
                    Building,
                    Location
                });
        }
        #region IJSONSerializable Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string JSONName
        {
            get { return "__StructuredAddressData"; }
        }

        /// <summary>
        /// To the JSON.
        /// </summary>
        /// <returns></returns>
        public JSONObject ToJSON()
        {
            var JSON = new JSONObject();
            JSON.Add("n", StreetNumber);
            // Null arrays are written as null rather than as empty arrays.
            JSON.Add("s", StreetNames != null ? new JSONArray(StreetNames) : null);
            JSON.Add("sr", Subregions != null ? new JSONArray(Subregions) : null);
            JSON.Add("r", Regions != null ? new JSONArray(Regions) : null);
            JSON.Add("c", City);
            JSON.Add("p", PostCode);
            JSON.Add("co", CountryToString.GetRawName(Country));
            JSON.Add("ma", MaxStreetNumber);
            JSON.Add("mi", MinStreetNumber);
            JSON.Add("u", Unit);
            // Empty Units are written as null. FromJSON turns a null or missing "us" back into an
            // empty array.
            JSON.Add("us", Units.Length > 0 ? new JSONArray(ArrayUtils.ConvertAll(Units, au => au.ToJSON())) : null);
            JSON.Add("b", Building);
            JSON.Add("lat", Location.Lat);
            JSON.Add("lon", Location.Lon);
            return JSON;
        }

        /// <summary>
        /// From the JSON.
        /// </summary>
        public void FromJSON(JSONObject source)
        {
            Building = source.Get("b", string.Empty);
            // Unit is set before Units is loaded. The Units assignment at the end replaces the
            // whole array and recomputes Unit, so "us" decides the final value.
            Unit = source.Get("u", string.Empty);
            StreetNumber = source.Get("n", string.Empty);
            MinStreetNumber = source.Get("mi", string.Empty);
            MaxStreetNumber = source.Get("ma", string.Empty);
            PostCode = source.Get("p", string.Empty);
            City = source.Get("c", string.Empty);
            // A missing key gives an empty array. A null result leaves the property null, and
            // ToJSON writes it back as null.
            var StreetNameArray = source.Get("s", new JSONArray());
            StreetNames = StreetNameArray != null ? StreetNameArray.Values<string>() : null;
            var SubregionArray = source.Get("sr", new JSONArray());
            Subregions = SubregionArray != null ? SubregionArray.Values<string>() : null;
            var RegionArray = source.Get("r", new JSONArray());
            Regions = RegionArray != null ? RegionArray.Values<string>() : null;

            double latitude = source.Get("lat", LatLon.Empty.Lat);
            double longitude = source.Get("lon", LatLon.Empty.Lon);
            Location = new LatLon(latitude, longitude);

            Country country;
            string candidate = source.Get("co", Country.Unknown.ToString());
            if (App.Geocoding.EnumLookup<Enum>.TryParse<Country>(candidate, out country))
            {
                Country = country;
            }
            else
            {
                Country = Zennetia.GeoBase.Country.Unknown;
            }

            var UnitArray = source.Get("us", new JSONArray());
            // Null becomes an empty array, because the Units setter cannot take null.
            Units = UnitArray != null ? ArrayUtils.ConvertAll(UnitArray.Values<JSONObject>(), jo =>
                {
                    AddressUnit result = new AddressUnit();
                    result.FromJSON(jo);
                    return result;
                }) : new AddressUnit[0];
        }

        #endregion
    }
}
