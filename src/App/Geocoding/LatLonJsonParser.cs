using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    /// <summary>
    /// The JSON form of points in routing-server requests and replies: {"Lat":…,"Lon":…} in degrees.
    /// </summary>
    static class LatLonJsonParser
    {
        /// <summary>
        /// Encodes the stops in order and reports the countries they lie in (found by reverse
        /// geocoding each stop; a stop without an address adds none).
        /// </summary>
        internal static EncodedStops EncodeStops(LatLon[] stops, out Set<Country> countries)
        {
            countries = new Set<Country>();
            var encoded = new EncodedStops();
            foreach (LatLon stop in stops)
            {
                var point = new JSONObject();
                point.put("Lat", stop.Lat);
                point.put("Lon", stop.Lon);
                encoded.Add(point);
                GeoCodeFull place = GeoCoder.ReverseGeoCodeFull(stop);
                if (place != null)
                    countries.Add(place.Address.Country);
            }
            return encoded;
        }

        internal static LatLon decodeLatLon(JSONObject point)
        {
            return new LatLon(Convert.ToDouble(point["Lat"]), Convert.ToDouble(point["Lon"]));
        }
    }
}
