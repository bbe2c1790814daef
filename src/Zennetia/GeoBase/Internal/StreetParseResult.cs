namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// The readings of a street part and the text that followed the street.
    /// </summary>
    internal class StreetParseResult
    {
        public StreetAddressMatch[] StreetAddressMatches;
        public string AddressPartFollowingStreet;
    }
}
