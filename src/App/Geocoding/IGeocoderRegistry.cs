/*
 * Maps countries to external geocoders. A geocoder can be registered, assigned to a country,
 * looked up by country, and all geocoders can be cleared together.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Geocoding;

    internal interface IGeocoderRegistry
    {
        void RegisterGeocoder(IExternalGeocoder geocoder);
        void SetGeocoderForCountry(IExternalGeocoder geocoder, Country country);
        IExternalGeocoder GetGeocoderForCountry(Country country);
        void ClearGeocoders();
    }
}
