namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// An address found in the US data.
    /// </summary>
    internal class USGeocodeAddress : GeocodeAddress
    {
        internal USGeocodeAddress(gb_geocode_addr addr)
        {
            Country = Country.USA;
        }
    }
}
