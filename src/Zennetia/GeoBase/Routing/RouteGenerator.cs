using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Hands out the description of a calculated route.
    /// </summary>
    internal class RouteGenerator
    {
        public RouteGenerator(Directions directions)
        {
            Directions = directions;
        }

        public Directions Directions { get; private set; }

        public bool DescriptionCompleted { get; private set; }

        /// <summary>
        /// The engine describes the whole route at once, so the first call completes it.
        /// </summary>
        public bool DescribeNext()
        {
            if (DescriptionCompleted)
                return false;
            DescriptionCompleted = Directions != null;
            return DescriptionCompleted;
        }

        /// <summary>
        /// A route is legal when it violates no constraint.
        /// </summary>
        public bool RouteIsLegal()
        {
            return Directions != null && (Directions.m_allViolations == null || Directions.m_allViolations.Length == 0);
        }

        public void GenerateDescriptions(CancellationToken cancelToken)
        {
            while (!DescriptionCompleted && !cancelToken.IsCancellationRequested && DescribeNext())
            {
            }
        }
    }
}
