namespace Zennetia.GeoBase
{
    /// <summary>
    /// A reverse geocode: the address at a location, the street link it lies on, and the point of
    /// that link nearest the location.
    /// </summary>
    public class GeoCodeFull
    {
        internal GeoCodeFull(Address address, StreetLink streetLink, LatLon intersection)
        {
            Address = address;
            StreetLink = streetLink;
            Intersection = intersection;
        }

        public Address Address { get; private set; }

        public StreetLink StreetLink { get; private set; }

        public LatLon Intersection { get; private set; }

        /// <summary>
        /// The time zone at the location; null when the map data gives none.
        /// </summary>
        public TimeZone? TimeZone { get; internal set; }
    }
}
