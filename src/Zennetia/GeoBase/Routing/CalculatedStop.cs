namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A stop of a route with its row of the cost matrices: times in seconds, distances in
    /// metres, and the abstract cost the router minimises.
    /// </summary>
    internal class CalculatedStop
    {
        internal CalculatedStop(RouteStop stop)
        {
            Stop = stop;
        }

        public RouteStop Stop { get; private set; }

        public double[] originalTimeMatrix;
        public double[] FinalTimeMatrix;
        public double[] FinalDistanceMatrix;
    }
}
