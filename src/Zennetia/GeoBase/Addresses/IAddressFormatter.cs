using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Formats address data for a culture; an empty culture name formats by the address's country.
    /// </summary>
    internal interface IAddressFormatter
    {
        IEnumerable<string> GetLines(IAddressData address, string cultureName);
        IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);
        IDictionary<string, string> GetLabelNames(string cultureName);
        string GetLongLineForm(IAddressData address, string cultureName);
        string GetLongLineFormWithCountry(IAddressData address, string cultureName);
        string GetShortLineForm(IAddressData address, string cultureName);
        string GetShortLineFormWithCity(IAddressData address, string cultureName);
    }
}
