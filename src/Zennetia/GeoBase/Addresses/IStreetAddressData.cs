namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An address held as a street line, city, state and post code.
    /// </summary>
    public interface IStreetAddressData : IAddressData
    {
    }
}
