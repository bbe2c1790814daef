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

        /// <summary>The street names of the previous address, to prefer staying on that street.</summary>
        public string[] LastNames { get; set; }

        /// <summary>How far from Location a street may be, in meters; 0 for no limit.</summary>
        public double MaxDistance { get; set; }

        /// <summary>Whether to fall back to the nearest address in any country.</summary>
        public bool Global { get; set; }

        /// <summary>How near a cross street must be, in meters, to be reported.</summary>
        public double CrossStreetDist { get; set; }
    }
}
