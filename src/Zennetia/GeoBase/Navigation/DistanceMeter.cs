namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Measures the length of a path given point by point.
    /// </summary>
    public class DistanceMeter
    {
        private double meters;
        private LatLon last;
        private bool started;

        public void Add(LatLon point)
        {
            if (started)
                meters += last.DistanceTo(point, DistanceUnit.METERS);
            last = point;
            started = true;
        }

        public double Distance(DistanceUnit unit)
        {
            return MathUtil.ConvertUnits(meters, DistanceUnit.METERS, unit);
        }
    }
}
