using System;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// autocompletegeocoder.ashx: the remote path of AutocompleteGeocoder, run on the repository
    /// of the request's data sets. Clients of servers from MinSerializableVersion on send the
    /// args object, older ones the query, the country or zone, the location hint and the timeout.
    /// </summary>
    public class JSONAutocompleteGeocoder : JSONHandler
    {
        [JsonRpcMethod("Geocode")]
        internal AutocompleteGeocoderResult Geocode(AutocompleteGeocoderArgs args)
        {
            return AutocompleteGeocoder.Geocode(args);
        }

        [JsonRpcMethod("Geocode")]
        internal AutocompleteGeocoderResult Geocode(string query, Country country, LatLon locationHint, TimeSpan timeout)
        {
            return AutocompleteGeocoder.Geocode(query, country, locationHint, timeout);
        }

        [JsonRpcMethod("Geocode")]
        internal AutocompleteGeocoderResult Geocode(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout)
        {
            return AutocompleteGeocoder.Geocode(query, countriesZone, locationHint, timeout);
        }
    }
}
