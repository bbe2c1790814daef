namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Where a route reaches an intersection and what it cost to get there.
    /// </summary>
    public class IntersectionAppearance
    {
        internal IntersectionAppearance(LatLon location, LinkCost cost)
        {
            Location = location;
            Cost = cost;
        }

        public LatLon Location { get; private set; }

        public LinkCost Cost { get; private set; }
    }
}
