namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// The formats of a format group; the names are the element names of the configuration.
    /// </summary>
    internal enum AddressFormatType
    {
        LongLine,
        LongLineWithCountry,
        ShortLine,
        ShortLineWithCity
    }
}
