using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// A route calculator that calculates on a background thread.
    /// </summary>
    public interface IAsyncRouteCalculator
    {
        /// <summary>
        /// True when no calculation is pending and no result or error waits to be collected.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Starts the calculation if it is not running; true once its route is ready.
        /// </summary>
        bool RecalculateRouteAsync(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);
    }
}
