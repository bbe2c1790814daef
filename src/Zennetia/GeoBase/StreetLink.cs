namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// One link of a street: the stretch between two junctions, with its geometry in driving
    /// order of digitization.
    /// </summary>
    [JSONSerializable]
    public class StreetLink
    {
        [Serialize]
        public ulong LinkId { get; set; }

        /// <summary>The vendor of the map data the link comes from.</summary>
        [Serialize]
        public string Vendor { get; set; }

        [Serialize]
        public LatLon[] Points { get; set; }

        [Serialize]
        public string[] Names { get; set; }

        [Serialize]
        public StreetLinkFlags Flags { get; set; }

        public LatLon FirstPoint
        {
            get { return Points[0]; }
        }

        public LatLon LastPoint
        {
            get { return Points[Points.Length - 1]; }
        }

        /// <summary>The length of the link along its points.</summary>
        public double DistanceBetweenPoints(DistanceUnit unit)
        {
            double distance = 0;
            for (int i = 1; i < Points.Length; i++)
                distance += Points[i - 1].DistanceTo(Points[i], unit);
            return distance;
        }
    }
}
