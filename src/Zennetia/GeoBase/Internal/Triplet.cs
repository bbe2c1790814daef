namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A parsed address with the native query made from it.
    /// </summary>
    internal struct Triplet
    {
        public StreetAddressMatch match;
        public gb_geocode_addr res;
    }
}
