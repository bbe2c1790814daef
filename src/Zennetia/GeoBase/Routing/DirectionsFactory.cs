using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Builds Directions from a route's points and its movements, each an inclusive range of
    /// point indexes; the movements must follow one another along the points.
    /// </summary>
    internal class DirectionsFactory
    {
        private readonly LatLon[] points;
        private int nextStart;

        public DirectionsFactory(LatLon[] points)
        {
            this.points = points;
        }

        /// <summary>
        /// Adds the movement covering points first to last; last may be first - 1 for a movement
        /// without points.
        /// </summary>
        public void AddMovement(int first, int last, MovementType type, MovementInfo info)
        {
            if (first != nextStart || last < first - 1 || last >= points.Length)
                throw new ArgumentOutOfRangeException("last", string.Format("Movement {0}-{1} does not follow on at point {2} of {3}", first, last, nextStart, points.Length));
            nextStart = last + 1;
        }

        public Directions GenerateDirections()
        {
            return new Directions(points, null, new ConstraintViolation[0]);
        }
    }
}
