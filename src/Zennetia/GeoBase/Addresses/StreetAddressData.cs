using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Munged street address. Retained for backwards compatibility
    /// </summary>
    public class StreetAddressData : IStreetAddressData
    {
        /// <summary>
        /// Holds the four string fields. Country and Location live outside the dictionary, so
        /// Fields lists only StreetAddress, City, State and PostCode.
        /// </summary>
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();

        #region Fields Strings

        /// <summary>
        /// Gets or sets the street address.
        /// </summary>
        /// <value>The street address.</value>
        public string StreetAddress
        {
            get { return dictionary["StreetAddress"]; }
            set { dictionary["StreetAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City
        {
            get { return dictionary["City"]; }
            set { dictionary["City"] = value; }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public string State
        {
            get { return dictionary["State"]; }
            set { dictionary["State"] = value; }
        }

        /// <summary>
        /// Gets or sets the post code.
        /// </summary>
        /// <value>The post code.</value>
        public string PostCode
        {
            get { return dictionary["PostCode"]; }
            set { dictionary["PostCode"] = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StreetAddressData"/> class.
        /// </summary>
        public StreetAddressData()
        {
            // Every key is written here so that the property getters and Get never miss on a
            // default instance.
            StreetAddress = String.Empty;
            City = String.Empty;
            PostCode = String.Empty;
            State = String.Empty;
            Country = Zennetia.GeoBase.Country.Unknown;
            Location = LatLon.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreetAddressData"/> class.
        /// </summary>
        /// <param name="streetAddress">The street address.</param>
        /// <param name="city">The city.</param>
        /// <param name="postcode">The postcode.</param>
        /// <param name="state">The state.</param>
        /// <param name="country">The country.</param>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country)
        {
            // Arguments are stored as given. A null stays null and comes back null from the
            // matching getter.
            StreetAddress = streetAddress;
            City = city;
            PostCode = postcode;
            State = state;
            Country = country;
			Location = LatLon.Empty;
		}

		/// <summary>
        /// Initializes a new instance of the <see cref="StreetAddressData"/> class.
        /// </summary>
        /// <param name="streetAddress">The street address.</param>
        /// <param name="city">The city.</param>
        /// <param name="postcode">The postcode.</param>
        /// <param name="state">The state.</param>
        /// <param name="country">The country.</param>
        /// <param name="location">The location.</param>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country, LatLon location)
        {
            StreetAddress = streetAddress;
            City = city;
            PostCode = postcode;
            State = state;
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
            // Keys are case-sensitive, and an unknown name throws KeyNotFoundException. Values
            // convert with the invariant culture. For example, a PostCode of "02139" read as int
            // gives 2139.
            return (T)Convert.ChangeType(dictionary[fieldName], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the name of all available fields in the correct display order
        /// </summary>
        /// <value>The fields.</value>
        public IEnumerable<string> Fields
        {
            get { return dictionary.Keys; }
        }

        #endregion

        /// <summary>
        /// Determines whether the specified Object is equal to the current StreetAddressData.
        /// </summary>
        /// <param name="obj">The object to compare with the current StreetAddressData.</param>
        /// <returns>
        /// Returns false if the objects are not of the same type. Otherwise compares the
        /// countries, locations and addresses for equality and returns the result.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null ||
                !(obj is StreetAddressData))
            {
                return false;
            }

            StreetAddressData other = obj as StreetAddressData;

            return Country == other.Country &&
                   Location == other.Location &&
                   StreetAddress == other.StreetAddress &&
                   State == other.State &&
                   PostCode == other.PostCode &&
                   City == other.City;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns><see cref="ToString"/>.GetHashCode()</returns>
        public override int GetHashCode()
        {
            // Built from ToString, which covers the same six values that Equals compares, so equal
            // instances hash alike.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The order here is State, PostCode, City, which differs from the JSON order. Only the
            // content matters for the hash.
            return string.Format("{0},{1},{2},{3},{4},{5}",
                StreetAddress, State, PostCode, City, Country, Location);
        }

        #region IJSONSerializable Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string JSONName
        {
            get { return "__StreetAddressData"; }
        }

        /// <summary>
        /// To the JSON.
        /// </summary>
        /// <returns></returns>
        public JSONObject ToJSON()
        {
            JSONObject JSON = new JSONObject();
            JSON.Add("s", StreetAddress);
            // In this type "c" is the city and the country is "co". In OneLineAddressData, "c"
            // holds the country.
            JSON.Add("c", City);
            JSON.Add("r", State);
            JSON.Add("p", PostCode);
            JSON.Add("co", CountryToString.GetRawName(Country));
            JSON.Add("lat", Location.Lat);
            JSON.Add("lon", Location.Lon);
            return JSON;
        }

        /// <summary>
        /// From the JSON.
        /// </summary>
        public void FromJSON(JSONObject source)
        {
            // Missing keys read as empty strings, matching the default constructor.
            StreetAddress = source.Get("s", string.Empty);
            City = source.Get("c", string.Empty);
            State = source.Get("r", string.Empty);
            PostCode = source.Get("p", string.Empty);
            double latitude = source.Get("lat", LatLon.Empty.Lat);
            double longitude = source.Get("lon", LatLon.Empty.Lon);
            Location = new LatLon(latitude, longitude);

            Country country;
            string candidate = source.Get("co", Country.Unknown.ToString());
            // An unrecognized country name falls back to Unknown instead of throwing.
            if (App.Geocoding.EnumLookup<Enum>.TryParse<Country>(candidate, out country))
            {
                Country = country;
            }
            else
            {
                Country = Zennetia.GeoBase.Country.Unknown;
            }
        }

        #endregion
    }
}
