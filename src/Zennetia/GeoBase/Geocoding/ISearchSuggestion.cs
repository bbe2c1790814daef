using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A place suggested for typed text, as a map pin shows it.
    /// </summary>
    public interface ISearchSuggestion
    {
        string Name { get; }

        int StreetNumber { get; }

        string PostCode { get; }

        string[] Subregions { get; }

        string[] Regions { get; }

        Country Country { get; }

        LatLon Location { get; }

        IAddressData Address { get; }
    }
}
