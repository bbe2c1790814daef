namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An address held as a single line of text.
    /// </summary>
    public interface IOneLineAddressData : IAddressData
    {
    }
}
