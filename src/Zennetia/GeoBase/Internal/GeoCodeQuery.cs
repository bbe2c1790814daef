namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Prepares a geocode: the native queries with their parsings, the country geocoder, the files to search and the country.
    /// </summary>
    internal delegate void GeoCodeQuery(out gb_geocode_addr[] addrs, out StreetAddressMatch[] matches, out IGeoCoder coder, out int[] searchArray, out Country country);
}
