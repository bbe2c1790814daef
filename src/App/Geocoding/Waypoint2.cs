using Zennetia.GeoBase;

namespace App.Geocoding {
    /// <summary>
    /// A location on a route together with its road class
    /// </summary>
    internal class Waypoint2 {

        public LatLon Location;

        private RoadClass roadClass;

        public Waypoint2(LatLon location, RoadClass roadClass)
        {
            Location = location;
            this.roadClass = roadClass;
        }

        /// <summary>
        /// Road classes counted as route kinds. Ramp, Ferry and the Transit classes are not in this
        /// list, so they never report IsRouteKind.
        /// </summary>
        private static readonly RoadClass[] routeRoadClasses = new RoadClass[] { RoadClass.Track, RoadClass.Bridge, RoadClass.Service, RoadClass.Tunnel, RoadClass.Path };

        /// <summary>
        /// Gets a waypoint with an empty location
        /// </summary>
        public static Waypoint2 Blank {
            // Highway is not listed in Category, so a blank waypoint reports Unspecified and is
            // not a route kind. Each call returns a new instance.
            get { return new Waypoint2(LatLon.Empty, RoadClass.Highway); }
        }
        /// <summary>
        /// Returns true if the location is empty
        /// </summary>
        public bool IsEmpty { get { return Location == LatLon.Empty; } }
        /// <summary>
        /// Returns true if the road class is one of the route road classes
        /// </summary>
        public bool IsRouteKind { get { return ArrayUtils.Contains(routeRoadClasses, roadClass); } }
        /// <summary>
        /// Returns the stop category for the road class.
        /// </summary>
        public StopCategory Category {
            get {
                // Every road class not listed here, Highway included, falls through to
                // Unspecified.
                switch (roadClass) {
                    case RoadClass.Arterial:
                    case RoadClass.Collector:
                    case RoadClass.Local:
                        return StopCategory.Transit;
                    case RoadClass.Ramp:
                        return StopCategory.FuelStop;
                    case RoadClass.Service:
                    case RoadClass.Track:
                    case RoadClass.Path:
                        return StopCategory.Work;
                    case RoadClass.Ferry:
                        return StopCategory.Check;
                    case RoadClass.Tunnel:
                    case RoadClass.Bridge:
                        return StopCategory.RestStop;
                    default:
                        return StopCategory.Unspecified;
                }
            }
        }
    }
}
