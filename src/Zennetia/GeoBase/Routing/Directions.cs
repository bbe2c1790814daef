using System;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A calculated route: its points in driving order, where it ends and at what cost, and the
    /// constraints it violates.
    /// </summary>
    public class Directions
    {
        protected internal LatLon[] points_cache;
        private ConstraintViolation[] violations = new ConstraintViolation[0];
        internal ConstraintLinks[] m_allViolations = new ConstraintLinks[0];

        public Directions()
        {
        }

        internal Directions(LatLon[] points, IntersectionAppearance finalAppearance, ConstraintViolation[] violations)
        {
            points_cache = points;
            FinalAppearance = finalAppearance;
            this.violations = violations;
            m_allViolations = Array.ConvertAll(violations, violation => violation.Links);
        }

        public LatLon[] Points
        {
            get { return points_cache ?? new LatLon[0]; }
        }

        /// <summary>
        /// The end of the route with the cost of reaching it; null for directions given as points.
        /// </summary>
        public IntersectionAppearance FinalAppearance { get; private set; }

        public ConstraintViolation[] Violations
        {
            get { return violations; }
        }

        public DirectionLink[] GetDirectionLinks()
        {
            LatLon[] points = Points;
            var links = new DirectionLink[Math.Max(0, points.Length - 1)];
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = new DirectionLink(points[i], points[i + 1]);
            }
            return links;
        }
    }
}
