namespace Zennetia.GeoBase.Internal
{
    using System.Collections.Generic;
    using App.Geocoding;

    /// <summary>
    /// The one-line forward geocoder for US/Canada style addresses.
    /// </summary>
    internal interface IGeoCoderIntDesktop
    {
        gb_geocode_addr[] Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray);
        gb_geocode_addr SamToGeocode(StreetAddressMatch sam);
        void AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs);
        GeocodeAddress[] GeoCode(GeoCodeQuery getquery);
        GeocodeAddress[] GeoCode(GeoCodeQuery getquery, CancelSource.CancellationFlag cancelToken);
        GeocodeAddress[] GeoCode(GeoCodeQuery getquery, Searcher searcher);
        GeocodeAddress[] GeoCode(GeoCodeQuery getquery, Searcher searcher, CancelSource.CancellationFlag cancelToken);
    }
}
