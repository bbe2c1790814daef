namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// One stretch of a route between two consecutive route points.
    /// </summary>
    public class DirectionLink
    {
        internal DirectionLink(LatLon firstPoint, LatLon lastPoint)
        {
            FirstPoint = firstPoint;
            LastPoint = lastPoint;
        }

        public LatLon FirstPoint { get; private set; }

        public LatLon LastPoint { get; private set; }
    }
}
