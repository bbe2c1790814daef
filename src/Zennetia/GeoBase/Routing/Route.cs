using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A route from Start to End calculated on the local map data.
    /// </summary>
    public class Route : IDisposable
    {
        /// <summary>
        /// Called by the engine for each link it has finished with.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RouteMode(ulong linkId);

        private readonly LocalRoute route = new LocalRoute();

        /// <summary>
        /// The memory a route calculation may use, in megabytes (RoutingMemoryLimit); 0 for no limit.
        /// </summary>
        public static int MemoryLimit { get; set; }

        public RouteStop Start
        {
            get { return route.Start; }
            set { route.Start = value; }
        }

        public RouteStop End
        {
            get { return route.End; }
            set { route.End = value; }
        }

        public RoutingStrategy Strategy
        {
            get { return route.Strategy; }
            set { route.Strategy = value; }
        }

        public VehicleSpec VehicleSpec
        {
            get { return route.VehicleSpec; }
            set { route.VehicleSpec = value; }
        }

        public IEnumerable<RouteStop> Stops
        {
            get { return route.Stops; }
        }

        public int StopCount
        {
            get { return route.Stops.Count; }
        }

        public RouteStop GetStop(int index)
        {
            return route.Stops[index];
        }

        /// <summary>
        /// Adds a stop (a Waypoint for a WaypointRouteCalculator) after the others between Start and End.
        /// </summary>
        public void AddStop(RouteStop stop)
        {
            route.Stops.Add(stop);
            route.ForceRecalculate();
        }

        public void DeleteStop(RouteStop stop)
        {
            route.Stops.Remove(stop);
            route.ForceRecalculate();
        }

        internal LocalRoute InternalRoute
        {
            get { return route; }
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Calculates the route if needed; throws RouteNotFoundException when there is none.
        /// </summary>
        public Directions GetDirections()
        {
            return route.GetDirections(Thread.CurrentThread.CurrentCulture.Name);
        }

        public void ForceRecalculate()
        {
            route.ForceRecalculate();
        }

        /// <summary>
        /// Parses decimal access keys; null stays null.
        /// </summary>
        public static uint[] ConvertCustomRoutingAccessKeysFromStrings(string[] keys)
        {
            if (keys == null)
                return null;
            return Array.ConvertAll(keys, key => uint.Parse(key.Trim(), CultureInfo.InvariantCulture));
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                route.Dispose();
                Disposed = true;
            }
        }
    }
}
