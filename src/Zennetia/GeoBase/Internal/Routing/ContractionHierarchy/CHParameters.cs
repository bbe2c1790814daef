/*
 * Holds a routing strategy and a vehicle spec together as one value type; any code can read them,
 * but only code in the same assembly can set them.
 */
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    public struct CHParameters
    {
        private RoutingStrategy _strategy;
        private VehicleSpec _vehicleSpec;

        public RoutingStrategy Strategy {
            get { return _strategy; }
            internal set { _strategy = value; }
        }

        public VehicleSpec VehicleSpec {
            get { return _vehicleSpec; }
            internal set { _vehicleSpec = value; }
        }
    }
}
