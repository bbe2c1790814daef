using System;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// Base of the requests that return costs between stops; the costs' traffic penalties are
    /// decoded with PenaltyTranscoder (neutral unless one is set).
    /// </summary>
    internal abstract class MatrixRequestBase : ApiRequest
    {
        protected readonly CostType[] RequestedCostTypes;

        protected MatrixRequestBase(CostType[] requestedCostTypes, Action<RoutingStrategy, VehicleSpec> routeCallback)
            : base(routeCallback)
        {
            RequestedCostTypes = requestedCostTypes;
            PenaltyTranscoder = new DefaultPenaltyTranscoder();
        }

        internal IPenaltyTranscoder PenaltyTranscoder { get; set; }
    }
}
