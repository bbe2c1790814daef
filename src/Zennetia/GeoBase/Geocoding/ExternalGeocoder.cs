using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// The external geocoders the server config names: a default one and one per country.
    /// </summary>
    internal static class ExternalGeocoder
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Country, IExternalGeocoder> byCountry = new Dictionary<Country, IExternalGeocoder>();
        private static IExternalGeocoder defaultGeocoder;

        public static void ClearExternalGeocoders()
        {
            lock (sync)
            {
                byCountry.Clear();
                defaultGeocoder = null;
            }
        }

        public static void AddDefaultExternalGeocoder(IExternalGeocoder geocoder)
        {
            lock (sync)
                defaultGeocoder = geocoder;
        }

        /// <summary>
        /// A later geocoder for the same country replaces the earlier one.
        /// </summary>
        public static void AddExternalGeocoderForCountry(IExternalGeocoder geocoder, Country country)
        {
            lock (sync)
                byCountry[country] = geocoder;
        }
    }
}
