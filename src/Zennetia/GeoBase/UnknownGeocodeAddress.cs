namespace Zennetia.GeoBase
{
    /// <summary>
    /// An address made up from its parts, not read from a country's data (e.g. a cross street).
    /// </summary>
    internal class UnknownGeocodeAddress : GeocodeAddress
    {
        internal UnknownGeocodeAddress(string street, string subregion, string city, string region, string postalCode)
        {
            Street = street;
            Subregions = string.IsNullOrEmpty(subregion) ? new string[0] : new[] { subregion };
            City = city;
            Region = region;
            PostalCode = postalCode;
        }
    }
}
