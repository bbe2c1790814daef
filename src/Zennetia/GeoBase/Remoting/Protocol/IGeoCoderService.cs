namespace Zennetia.GeoBase.Remoting.Protocol
{
    /// <summary>
    /// Geocoding offered to remote callers; each call is the GeoCoder call of the same name.
    /// </summary>
    internal interface IGeoCoderService
    {
        GeocodeAddress[] GeocodeBatch(LatLon[] locations, Country country);

        GeoCodeFull[] ReverseGeocodeBatchFull(ReverseGeoCodeArgs[] argsList);

        Address ReverseGeocode(LatLon location);

        GeoCodeFull ReverseGeocodeFull(ReverseGeoCodeArgs args);

        GeoCodeFull ReverseGeocodeFull(LatLon location);

        LogicalStreetLink ReverseGeocodeToLink(ReverseGeoCodeArgs args);
    }
}
