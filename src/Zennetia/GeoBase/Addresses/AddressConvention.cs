namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Whether a country writes the house number before or after the street name.
    /// </summary>
    public enum AddressConvention
    {
        /// <summary>
        /// Not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// The number comes first, as in "12 Main Street".
        /// </summary>
        StreetNumFirst,

        /// <summary>
        /// The number comes last, as in "Hauptstraße 12".
        /// </summary>
        StreetNumLast
    }
}
