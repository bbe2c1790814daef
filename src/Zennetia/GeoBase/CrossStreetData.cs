namespace Zennetia.GeoBase
{
    /// <summary>
    /// A street crossing another one, and the point where they meet.
    /// </summary>
    internal class CrossStreetData
    {
        public CrossStreetData(Street street, LatLon point)
        {
            Street = street;
            Point = point;
        }

        public Street Street { get; private set; }

        public LatLon Point { get; private set; }
    }
}
