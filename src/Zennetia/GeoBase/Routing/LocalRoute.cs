using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internationalization;
using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A route through its stops calculated by the native router on the local map data.
    /// Subclasses change how the engine finds paths (see ContractionHierarchyRoute).
    /// </summary>
    internal class LocalRoute : IDisposable
    {
        public enum CalculationMode
        {
            AllRows,
            SingleRow
        }

        public enum RouteStates
        {
            None,
            Navigation
        }

        protected internal readonly NativeRouting routing = new NativeRouting();
        protected bool _useContractionHierarchies;
        private readonly List<RouteStop> stops = new List<RouteStop>();
        private RouteStop start;
        private RouteStop end;
        private RoutingStrategy strategy = new RoutingStrategy();
        private VehicleSpec vehicleSpec;
        private Directions directions;
        private bool disposed;

        public LocalRoute()
        {
            CurrentTime = DateTime.Now;
            ContractionHierarchiesTimeout = TimeSpan.MaxValue;
        }

        public LocalRoute(RouteStop start, RouteStop end)
            : this()
        {
            this.start = start;
            this.end = end;
        }

        public RouteStop Start
        {
            get { return start; }
            set { start = value; NetworkValid = false; ForceRecalculate(); }
        }

        public RouteStop End
        {
            get { return end; }
            set { end = value; NetworkValid = false; ForceRecalculate(); }
        }

        /// <summary>
        /// The stops between Start and End, in order; call ForceRecalculate after changing them.
        /// </summary>
        public List<RouteStop> Stops
        {
            get { return stops; }
        }

        public RoutingStrategy Strategy
        {
            get { return strategy; }
            set { strategy = value; ForceRecalculate(); }
        }

        public VehicleSpec VehicleSpec
        {
            get { return vehicleSpec; }
            set { vehicleSpec = value; ForceRecalculate(); }
        }

        public string[] CustomRoutingAccessKeys { get; set; }

        /// <summary>
        /// The departure time the engine applies time-dependent costs for.
        /// </summary>
        public DateTime CurrentTime { get; set; }

        public string ContractionHierarchyServerHostName { get; set; }

        public int ContractionHierarchyServerPort { get; set; }

        public TimeSpan ContractionHierarchiesTimeout { get; set; }

        /// <summary>
        /// All stops (Start, Stops, End) with their cost-matrix rows, as CreateFullStops made them.
        /// </summary>
        public CalculatedStop[] FullStops { get; private set; }

        public RouteProgress RouteProgress { get; set; }

        /// <summary>
        /// Whether the loaded network was loaded for the current Start and End.
        /// </summary>
        public bool NetworkValid { get; private set; }

        /// <summary>
        /// Only a ContractionHierarchyRoute can route over contraction hierarchies.
        /// </summary>
        public virtual bool UseContractionHierarchies
        {
            get { return _useContractionHierarchies; }
            set
            {
                if (value)
                    throw new NotSupportedException("Contraction hierarchies need a ContractionHierarchyRoute");
                _useContractionHierarchies = false;
            }
        }

        public virtual void SetContractionHierarchyBehaviorProperties(bool allowsFallback, bool allowsDetour)
        {
            throw new NotSupportedException("Contraction hierarchies need a ContractionHierarchyRoute");
        }

        public void ForceRecalculate()
        {
            directions = null;
        }

        /// <summary>
        /// Closes the passage from link fromLinkId through links (between first and second) to
        /// later calculations.
        /// </summary>
        public void AddConstraint(ulong fromLinkId, List<ulong> links, LatLon location, LatLon first, LatLon second)
        {
            GeoBaseNativeMethods.AddRestrictedArea(routing.RoutingPtr, fromLinkId, links.ToArray(), links.Count, location, first, second, 0);
        }

        /// <summary>
        /// The route with its turn-by-turn detail, calculated once until ForceRecalculate.
        /// </summary>
        public Directions GetDirections(string culture)
        {
            if (directions == null)
                directions = Calculate(RouteTypes.Directions, LinkCost.Infinite, null);
            return directions;
        }

        public virtual Directions GetRouteHighlight(CancellationToken cancelToken)
        {
            return Calculate(RouteTypes.PointToPoint, LinkCost.Infinite, cancelToken);
        }

        public virtual void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            Directions result = Calculate(RouteTypes.PointToPoint, maxCost, cancelToken);
            LinkCost cost = result.FinalAppearance.Cost;
            time = cost.ProhibitedLink ? TimeSpan.MaxValue : TimeSpan.FromSeconds(cost.Time / 100.0);
            distance = 0;
            foreach (DirectionLink link in result.GetDirectionLinks())
                distance += link.FirstPoint.DistanceTo(link.LastPoint, units);
        }

        /// <summary>
        /// Rebuilds FullStops from Start, Stops and End, dropping a stop at the same place as the
        /// one before it when removeDupes is set, and leaving Start and End out unless includeEnds.
        /// </summary>
        public void CreateFullStops(bool removeDupes, bool includeEnds)
        {
            var all = new List<RouteStop>();
            if (includeEnds && start != null)
                all.Add(start);
            all.AddRange(stops);
            if (includeEnds && end != null)
                all.Add(end);
            var result = new List<CalculatedStop>();
            foreach (RouteStop stop in all)
            {
                if (removeDupes && result.Count > 0 && result[result.Count - 1].Stop.Location == stop.Location)
                    continue;
                result.Add(new CalculatedStop(stop));
            }
            FullStops = result.ToArray();
        }

        /// <summary>
        /// Loads the road network around the stops into the native router and snaps the stops to it.
        /// </summary>
        internal virtual unsafe void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
        {
            CreateFullStops(removeDupes, true);
            RouteStopFullUnmanaged[] native = ToNative(FullStops);
            fixed (RouteStopFullUnmanaged* first = native)
            {
                GeoBaseNativeMethods.CalculateRoute(routing.RoutingPtr, first, native.Length, Strategy.Handle, quick, routeType, CancelHandle(cancelToken));
            }
            GeoBaseNativeMethods.SetRouteStops(routing.RoutingPtr, native, native.Length);
            NetworkValid = true;
        }

        /// <summary>
        /// Calculates the route for the generator (maxCost null: no limit); its violated U-turns are
        /// remembered for later calculations.
        /// </summary>
        internal void Calculate(RouteStates state, RouteTypes routeType, LinkCost? maxCost, MessagesBundle messages, CancellationToken cancelToken)
        {
            directions = Calculate(routeType, maxCost ?? LinkCost.Infinite, cancelToken);
            foreach (ConstraintLinks violation in directions.m_allViolations)
                routing.RememberIllegalUturn(new RememberedUTurn(violation.startLocation), directions.m_allViolations);
        }

        internal RouteGenerator BeginGenerator()
        {
            return new RouteGenerator(directions);
        }

        /// <summary>
        /// Runs after every calculation, also a failed one.
        /// </summary>
        protected virtual void FinishCalculating()
        {
        }

        /// <summary>
        /// Fills the cost-matrix row of stop (number stopNum of FullStops): seconds, metres and the
        /// abstract cost (here the time) to each stop at one of locationsToCalculate (all when null);
        /// the others stay infinite.
        /// </summary>
        internal virtual void CalculateMatrixHelper(CalculatedStop stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
        {
            RouteStopFullUnmanaged[] native = ToNative(FullStops);
            var indexes = new List<int>();
            for (int i = 0; i < FullStops.Length; i++)
            {
                if (locationsToCalculate == null || Array.IndexOf(locationsToCalculate, FullStops[i].Stop.Location) >= 0)
                    indexes.Add(i);
            }
            RouteStopFullUnmanaged from = native[stopNum];
            GeoBaseNativeMethods.InsertRouteStop(routing.RoutingPtr, native, native.Length, ref from, stopNum, Strategy.Handle, true, maxStops, maxCost, obeyConstraints, indexes.ToArray(), indexes.Count, CancelHandle(cancelToken));
            stop.originalTimeMatrix = new double[native.Length];
            stop.FinalTimeMatrix = new double[native.Length];
            stop.FinalDistanceMatrix = new double[native.Length];
            for (int i = 0; i < native.Length; i++)
            {
                LinkCost cost = native[i].cost;
                bool reached = indexes.Contains(i) && !cost.ProhibitedLink;
                stop.originalTimeMatrix[i] = reached ? cost.Time / 100.0 : double.PositiveInfinity;
                stop.FinalTimeMatrix[i] = stop.originalTimeMatrix[i];
                stop.FinalDistanceMatrix[i] = reached ? cost.Meters : double.PositiveInfinity;
            }
        }

        /// <summary>
        /// The abstract-cost and time rows of the stops: every row, or only row rowIndex for
        /// SingleRow; null with fewer than two stops.
        /// </summary>
        protected virtual void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix, CalculationMode mode, int rowIndex, CancellationToken cancelToken)
        {
            costMatrix = null;
            timeMatrix = null;
            LoadNetwork(false, false, RouteTypes.PointToPoint, cancelToken);
            if (FullStops.Length < 2)
                return;
            int firstRow = mode == CalculationMode.SingleRow ? rowIndex : 0;
            int rows = mode == CalculationMode.SingleRow ? 1 : FullStops.Length;
            costMatrix = new double[rows][];
            timeMatrix = new double[rows][];
            for (int j = firstRow; j < firstRow + rows; j++)
            {
                CalculateMatrixHelper(FullStops[j], j, FullStops.Length, LinkCost.Infinite, true, null, cancelToken);
                costMatrix[j - firstRow] = FullStops[j].FinalTimeMatrix;
                timeMatrix[j - firstRow] = FullStops[j].originalTimeMatrix;
            }
        }

        private Directions Calculate(RouteTypes routeType, LinkCost maxCost, CancellationToken cancelToken)
        {
            if (start == null || end == null)
                throw new NotEnoughStopsException("A route needs a start and an end");
            try
            {
                ApplySettings();
                LoadNetwork(false, true, routeType, cancelToken);
                IntPtr startAppearance = IntPtr.Zero, endAppearance = IntPtr.Zero, violations = IntPtr.Zero;
                double seconds = 0;
                int culled;
                var result = (RunResult)GeoBaseNativeMethods.CalculateRoute(routing.RoutingPtr, Strategy.Handle, 0, FullStops.Length - 1, 0, routeType, maxCost, 0,
                    ref startAppearance, ref endAppearance, ref seconds, false, ref violations, out culled, CancelHandle(cancelToken));
                try
                {
                    if (result == RunResult.NoRoutesFound || result == RunResult.NoRoutesPossible)
                        throw new RouteNotFoundException("No route found from " + start.Location + " to " + end.Location);
                    return BuildDirections(startAppearance, endAppearance, seconds, result == RunResult.ReachedMaxCost, violations);
                }
                finally
                {
                    if (violations != IntPtr.Zero)
                        GeoBaseNativeMethods.AttachItem(routing.RoutingPtr, violations);
                }
            }
            finally
            {
                FinishCalculating();
            }
        }

        private Directions BuildDirections(IntPtr startAppearance, IntPtr endAppearance, double seconds, bool prohibited, IntPtr violations)
        {
            var points = new List<LatLon>();
            foreach (IntPtr appearance in new[] { startAppearance, endAppearance })
            {
                if (appearance == IntPtr.Zero)
                    continue;
                var data = new IntersectionAppearanceUnmanaged();
                GeoBaseNativeMethods.SetIntersectionAppearance(routing.RoutingPtr, appearance, ref data);
                if (points.Count == 0 || points[points.Count - 1] != data.location)
                    points.Add(data.location);
                // The route runs through the stops between Start and End.
                if (appearance == startAppearance)
                {
                    for (int i = 1; i < FullStops.Length - 1; i++)
                        points.Add(FullStops[i].Stop.Location);
                }
            }
            double meters = 0;
            for (int i = 1; i < points.Count; i++)
                meters += points[i - 1].DistanceTo(points[i], DistanceUnit.METERS);
            LinkCost cost = prohibited ? LinkCost.Infinite : new LinkCost { Time = (uint)Math.Round(seconds * 100), Meters = (uint)Math.Round(meters) };
            LatLon last = points.Count > 0 ? points[points.Count - 1] : end.Location;
            // The engine reports a violated constraint by its links only, so it counts as closed.
            ConstraintViolation[] violated = Array.ConvertAll(NativeRouting.MarshalConstraints(violations),
                links => new ConstraintViolation(links, 0, TimeSpan.Zero));
            return new Directions(points.ToArray(), new IntersectionAppearance(last, cost), violated);
        }

        private unsafe void ApplySettings()
        {
            GeoBaseNativeMethods.SetVehicleSpec2(routing.RoutingPtr, vehicleSpec);
            GeoBaseNativeMethods.SetDoubleProperty(routing.RoutingPtr, (CurrentTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
            uint[] keys = Route.ConvertCustomRoutingAccessKeysFromStrings(CustomRoutingAccessKeys) ?? new uint[0];
            fixed (uint* first = keys)
            {
                var list = new CustomRoutingAccess.CustomRoutingAccessKeyList { count = keys.Length, keys = first };
                GeoBaseNativeMethods.SetCustomAccessKeys(routing.RoutingPtr, &list);
            }
        }

        private static RouteStopFullUnmanaged[] ToNative(CalculatedStop[] calculatedStops)
        {
            return Array.ConvertAll(calculatedStops, stop => new RouteStopFullUnmanaged { location = stop.Stop.Location, cost = LinkCost.Infinite });
        }

        private static IntPtr CancelHandle(CancellationToken cancelToken)
        {
            return cancelToken == null ? IntPtr.Zero : cancelToken.Handle;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LocalRoute()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (routing != null)
                routing.Dispose();
            disposed = true;
        }
    }
}
