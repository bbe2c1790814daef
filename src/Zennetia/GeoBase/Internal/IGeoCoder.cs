namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A geocoder for one country, such as one a data file brings as an extension (compiled in another
    /// assembly, hence public); a repository keeps one per country.
    /// </summary>
    public interface IGeoCoder
    {
        Country Country { get; }

        /// <summary>The address (of this country's kind) for a native geocoder result.</summary>
        GeocodeAddress CreateAddress(gb_geocode_addr addr);

        /// <summary>Splits a one-line address into its possible parsings and their native queries.</summary>
        gb_geocode_addr[] SplitAddress(string address, out StreetAddressMatch[] matches);
    }
}
