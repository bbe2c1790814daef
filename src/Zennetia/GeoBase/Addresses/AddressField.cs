namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// The parts of an address a format can hold; the names are the tokens of the format text.
    /// </summary>
    internal enum AddressField
    {
        Building,
        Units,
        Number,
        Street,
        Suburb,
        City,
        County,
        State,
        PostCode,
        Country,
        NotSet
    }
}
