using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Information about a single line address.
    /// </summary>
    public class OneLineAddressData : IOneLineAddressData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        public OneLineAddressData()
            : this(string.Empty, Zennetia.GeoBase.Country.Unknown, LatLon.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        public OneLineAddressData(string address, Country country)
            : this(address, country, LatLon.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        public OneLineAddressData(string address, Country country, LatLon location)
        {
            // Assigning FullAddress creates the "FullAddress" key, so the getter cannot miss on
            // any constructed instance.
            FullAddress = address;
            Country = country;
            Location = location;
        }

        /// <summary>
        /// Only "FullAddress" is stored here. Country and Location are plain properties, so Fields
        /// and Get expose that single name.
        /// </summary>
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();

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
            // Keys are case-sensitive. Any name other than "FullAddress" throws
            // KeyNotFoundException. The conversion uses the invariant culture, so the result does
            // not depend on the thread's locale.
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
        /// Determines whether the specified Object is equal to the current OneLineAddressData.
        /// </summary>
        /// <param name="obj">The object to compare with the current OneLineAddressData.</param>
        /// <returns>
        /// Returns false if the objects are not of the same type. Otherwise compares the
        /// countries, locations and address for equality and returns the result.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null ||
                !(obj is OneLineAddressData))
            {
                return false;
            }

			OneLineAddressData other = obj as OneLineAddressData;

			return Country == other.Country &&
				   Location == other.Location &&
				   FullAddress == other.FullAddress;
		}

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns><see cref="ToString"/>.GetHashCode()</returns>
        public override int GetHashCode()
        {
            // The hash comes from ToString, which joins the same three values Equals compares.
            // Instances that are equal therefore produce the same hash.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
			return string.Format("{0},{1},{2}", FullAddress, Country, Location);
        }

        #region Fields Strings

        /// <summary>
        /// Gets or sets the full address.
        /// </summary>
        /// <value>The full address.</value>
		public string FullAddress
		{
			get { return dictionary["FullAddress"]; }
            set { dictionary["FullAddress"] = value; }
        }

        #endregion
        #region IJSONSerializable Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string JSONName
        {
            get { return "__OneLineAddressData"; }
        }

        /// <summary>
        /// To the JSON.
        /// </summary>
        /// <returns></returns>
        public JSONObject ToJSON()
        {
            JSONObject JSON = new JSONObject();
            JSON.Add("f", FullAddress);
            // The country is written by its raw name. FromJSON parses it back and falls back to
            // Unknown if the name is not recognized.
            JSON.Add("c", CountryToString.GetRawName(Country));
            JSON.Add("lat", Location.Lat);
            JSON.Add("lon", Location.Lon);
            return JSON;
        }

        /// <summary>
        /// From the JSON.
        /// </summary>
        public void FromJSON(JSONObject source)
        {
            FullAddress = source.Get("f", string.Empty);
            // A missing "lat" or "lon" key falls back to that component of LatLon.Empty, so an
            // absent location reads back as Empty.
            double latitude = source.Get("lat", LatLon.Empty.Lat);
            double longitude = source.Get("lon", LatLon.Empty.Lon);
            Location = new LatLon(latitude, longitude);

            Country country;
            string candidate = source.Get("c", Country.Unknown.ToString());
            // An unrecognized country name gives Unknown instead of throwing, so a bad value never
            // aborts the load.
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
