namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An address held as its separate components.
    /// </summary>
    public interface IStructuredAddressData : IAddressData
    {
        /// <summary>
        /// Gets the building name.
        /// </summary>
        string Building { get; }

        /// <summary>
        /// Gets the street names, aliases included.
        /// </summary>
        string[] StreetNames { get; }

        /// <summary>
        /// Gets the subregions, finest last.
        /// </summary>
        string[] Subregions { get; }

        /// <summary>
        /// Gets the regions, the state last.
        /// </summary>
        string[] Regions { get; }
    }
}
