using System;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Calculates a route from a start to a destination and follows the vehicle along it.
    /// </summary>
    public interface IRouteCalculator : IDisposable
    {
        Directions Directions { get; }

        VehicleSpec VehicleSpec { get; set; }

        MessagesBundle MessagesBundle { get; set; }

        /// <summary>
        /// Whether the last route keeps every constraint (no illegal U-turn).
        /// </summary>
        bool IsRouteLegal();

        void UpdatePosition(Position pos);

        bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);

        void CancelRouteCalculation();
    }
}
