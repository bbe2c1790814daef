namespace Zennetia.GeoBase
{
    /// <summary>
    /// What to reverse geocode: a location, the streets allowed, and the direction of travel in
    /// degrees clockwise from north (negative when unknown).
    /// </summary>
    public class ReverseGeoCodeArgs
    {
        public ReverseGeoCodeArgs(LatLon location)
        {
            Location = location;
            Heading = -1;
        }

        public LatLon Location { get; set; }

        public ReverseGeoCodeMode Mode { get; set; }

        public double Heading { get; set; }
    }
}
