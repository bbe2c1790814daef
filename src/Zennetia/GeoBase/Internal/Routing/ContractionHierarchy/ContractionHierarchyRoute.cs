/*
 * Connects a contraction hierarchy server, reached through host, port and timeout settings, to a
 * native routing engine, and falls back to base-class computation when that server cannot answer.
 * The engine receives a strategy handle in behavior. While contraction hierarchies are on, that
 * handle is a RouteHandle wrapping chDelegate, so the engine calls GetPath back; otherwise it is
 * an HCH handle. GetPath returns hierarchy directions or a constrained detour as unmanaged point
 * buffers that live until FinishCalculating or Dispose. Matrix and time/distance calls query
 * ContractionHierarchiesClient, and on allowed fallback run the base methods under a temporary HCH
 * handle.
 */
using App.Geocoding;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    [JSONSerializable]
    internal class ContractionHierarchyRoute : LocalRoute
    {
        private static readonly ILogger Logger = Log.WithCategory("ContractionHierarchyRoute");
        /// <summary>
        /// Set by the first Dispose call, so a later explicit Dispose or the finalizer does
        /// nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Signature the native engine calls. The return value points at a zero-terminated array of
        /// 64-bit point values, length receives the count without the terminator, and result
        /// reports how the lookup ended.
        /// </summary>
        [NativeType("RouteContractionHierarchyRouteFunc")]
        internal delegate IntPtr PathCallback(LatLon start, LatLon end, bool useCh, double seconds,
            IntPtr constraints, out int length, out RunResult result, IntPtr cancelHandle);

        //This needs to stay allocated so the C DLL can call it as a callback
        private readonly PathCallback chDelegate;

        /// <summary>
        /// Strategy handle currently applied to the native routing; methods that switch to a
        /// temporary HCH handle reapply this one in finally.
        /// </summary>
        private NativeHandleBase behavior;
        private bool _allowsDetour;
        /// <summary>
        /// Fallback starts enabled, so a failing hierarchy request in the matrix and time/distance
        /// methods drops to the base computation unless a caller turns it off.
        /// </summary>
        private bool _allowsFallback = true;
        /// <summary>
        /// Unmanaged buffers handed back to native code by GetPath; they must outlive that call, so
        /// they are only freed together in FreeChRoutes.
        /// </summary>
        private readonly List<IntPtr> chPtrList = new List<IntPtr>();
        /// <summary>
        /// Start/end pairs already tried as detours since the last hierarchy lookup; a repeated
        /// pair gets an empty NoRoutesFound answer instead of another detour search. Only key
        /// presence is checked, not the stored time.
        /// </summary>
        private readonly Dictionary<LocationPairKey<LatLon, LatLon>, DateTime> chDetours = new Dictionary<LocationPairKey<LatLon, LatLon>, DateTime>();
        /// <summary>
        /// Hierarchy directions per start/end pair, empty results included, so a pair is not
        /// requested again until FreeChRoutes clears the cache.
        /// </summary>
        private readonly Dictionary<LocationPairKey<LatLon, LatLon>, Directions> chPaths = new Dictionary<LocationPairKey<LatLon, LatLon>, Directions>();

        /// <summary>
        /// Starts with an HCH handle; the callback handle is only created once
        /// UseContractionHierarchies is switched on.
        /// </summary>
        public ContractionHierarchyRoute()
        {
            // Create a delegate to the GetPath method
            chDelegate = GetPath;
            behavior = new HCH();
            GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, with the stops passed to the base.
        /// </summary>
        public ContractionHierarchyRoute(RouteStop start, RouteStop end)
            : base(start, end)
        {
            // Create a delegate to the GetPath method
            chDelegate = GetPath;
            behavior = new HCH();
            GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
        }

        public override void SetContractionHierarchyBehaviorProperties(bool allowsFallback, bool allowsDetour)
        {
            // Options reach the native side only while behavior wraps the callback; otherwise the
            // flags are just stored and pushed when the setter below switches hierarchies on.
            if (UseContractionHierarchies)
            {
                GeoBaseNativeMethods.SetRoutingOptions(behavior.Handle, allowsFallback, allowsDetour);
            }
            // A changed flag invalidates the current result; recalculation is requested before the
            // new values are stored.
            if (_allowsDetour != allowsDetour || _allowsFallback != allowsFallback)
            {
                ForceRecalculate();
            }
            _allowsFallback = allowsFallback;
            _allowsDetour = allowsDetour;
        }

        public override bool UseContractionHierarchies
        {
            set
            {
                // Setting the current value again does nothing, so no handle is rebuilt and no
                // recalculation is forced.
                if (_useContractionHierarchies == value)
                {
                    return;
                }
                ForceRecalculate();

                _useContractionHierarchies = value;

                if (value)
                {
                    // The new callback handle receives the saved fallback and detour flags, since
                    // changes made while hierarchies were off were only stored.
                    behavior = new RouteHandle(chDelegate);
                    GeoBaseNativeMethods.SetRoutingOptions(behavior.Handle, _allowsFallback, _allowsDetour);
                }
                else
                {
                    behavior = new HCH();
                }
                // Applied in both cases so the engine uses the new handle from now on.
                GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
            }
        }

        /// <summary>
        /// Highlights are always computed under a temporary HCH handle; finally reapplies behavior
        /// even when the base call throws.
        /// </summary>
        public override Directions GetRouteHighlight(CancellationToken cancelToken)
        {
            try
            {
                // Use HCH mode for highlights.
                using (var hch = new HCH())
                {
                    GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, hch.Handle);

                    return base.GetRouteHighlight(cancelToken);
                }
            }
            finally
            {
                GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
            }
        }

        internal override void LoadNetwork(bool quick, bool removeDupes, RouteTypes routeType, CancellationToken cancelToken)
        {
            // A null token is replaced by a fresh one; both branches then make the same base call.
            cancelToken = cancelToken ?? new CancellationToken();
            if (routeType == RouteTypes.Directions)
            {
                base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
                return;
            }
            base.LoadNetwork(quick, removeDupes, routeType, cancelToken);
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips behavior but still frees the unmanaged point
        /// buffers.
        /// </summary>
        ~ContractionHierarchyRoute()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // behavior is disposed only on an explicit Dispose.
            if (disposing)
            {
                behavior.Dispose();
            }

            // Buffers are freed on both paths, because memory from AllocHGlobal is never reclaimed
            // by the garbage collector.
            FreeChRoutes();
            disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each lookup first clears the detour guard, so detour attempts are tracked only between
        /// two lookups. A cached pair is returned with its result re-derived from the point count.
        /// With hierarchies off nothing is requested or cached and NoRoutesFound is reported.
        /// Otherwise the directions are built from the configured server settings and cached even
        /// when empty, so an unreachable pair keeps reporting NoRoutesPossible without a new
        /// request until the cache is cleared.
        /// </summary>
        private Directions GetCHDirections(LocalRoute aRoute, out RunResult result, RouteCallback cancellationToken)
        {
            chDetours.Clear();
            Directions directions;
            var startEnd = new LocationPairKey<LatLon, LatLon>(aRoute.Start.Location, aRoute.End.Location);
            if (chPaths.TryGetValue(startEnd, out directions))
            {
                // No points means NoRoutesPossible; any point means FoundRoute.
                result = directions.Points.Length == 0 ? RunResult.NoRoutesPossible : RunResult.FoundRoute;
                return directions;
            }

            if (!UseContractionHierarchies)
            {
                result = RunResult.NoRoutesFound;
                return new Directions();
            }

            directions = new ContractionHierarchyDirections(aRoute, ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout, cancellationToken);

            result = directions.Points.Length == 0 ? RunResult.NoRoutesPossible : RunResult.FoundRoute;

            chPaths.Add(startEnd, directions);
            return directions;
        }

        /// <summary>
        /// Computes a detour on the temporary route with the constraints the native engine passed,
        /// and rates the outcome as FoundRoute, NoRoutesFound or ReachedMaxCost.
        /// </summary>
        private Directions GetDetourDirections(LocalRoute aRoute, IntPtr voidConstraints, out RunResult result)
        {
            Directions directions;
            DateTime startTime;
            var startEnd = new LocationPairKey<LatLon, LatLon>(aRoute.Start.Location, aRoute.End.Location);
            if (chDetours.TryGetValue(startEnd, out startTime))
            {
                result = RunResult.NoRoutesFound;
                return new Directions();
            }
            chDetours.Add(startEnd, aRoute.CurrentTime);

            // Each marshalled constraint adds its link list from fromLinkId to the route, with
            // endLocation given for both trailing location arguments.
            var constraints = NativeRouting.MarshalConstraints(voidConstraints);
            foreach (var constraintLinks in constraints)
            {
                aRoute.AddConstraint(constraintLinks.fromLinkId, new List<ulong>(constraintLinks.links), constraintLinks.startLocation, constraintLinks.endLocation,
                    constraintLinks.endLocation);
            }

            // Forced so the added constraints are taken into account rather than an earlier result
            // being reused.
            aRoute.ForceRecalculate();
            try
            {
                var cultureName = Thread.CurrentThread.CurrentCulture.Name;
                directions = aRoute.GetDirections(cultureName);
            }
            catch (RouteNotFoundException e)
            {
                Logger.LogException(e, "No detour found");
                result = RunResult.NoRoutesFound;
                return new Directions();
            }

            // A prohibited link in the final cost is reported as ReachedMaxCost, but the
            // directions are still returned.
            if (directions.FinalAppearance.Cost.ProhibitedLink)
            {
                result = RunResult.ReachedMaxCost;
                return directions;
            }

            // Violations are tolerated only within the largest turn penalty the strategy allows:
            // the U-turn penalty when U-turns are allowed for either argument, raised to the
            // crossing penalty when crossings are not forbidden. Penalties are in centiseconds,
            // hence the factor 10 to milliseconds.
            if (directions.Violations.Length != 0)
            {
                bool isValid = true;
                uint maxPenalty = 0;

                if (Strategy.AllowUTurn(true) || Strategy.AllowUTurn(false))
                {
                    maxPenalty = Strategy.InternalUTurnPenaltyCentiseconds;
                }

                if (Strategy.RoadCrossingBehavior != RoadCrossingBehavior.Forbidden && Strategy.InternalCrossingTurnPenaltyCentiseconds > maxPenalty)
                {
                    maxPenalty = Strategy.InternalCrossingTurnPenaltyCentiseconds;
                }

                foreach (var constraint in directions.Violations)
                {
                    // Example: a 300 cs U-turn penalty allows 3000 ms, so a violation costing 2500
                    // ms at non-zero speed passes, while one costing 3500 ms or with zero
                    // milesPerHour gives ReachedMaxCost. If neither penalty applies, maxPenalty
                    // stays 0.
                    if (constraint.milesPerHour != 0 && constraint.TimePenalty.TotalMilliseconds <= maxPenalty * 10.0)
                    {
                        continue;
                    }

                    isValid = false;
                    break;
                }

                if (!isValid)
                {
                    result = RunResult.ReachedMaxCost;
                    return directions;
                }
            }

            result = RunResult.FoundRoute;
            return directions;
        }

        /// <summary>
        /// Routes between the two points on a temporary LocalRoute that copies strategy, vehicle
        /// and access keys and departs seconds after CurrentTime, then returns a freshly allocated
        /// zero-terminated point array. Any exception is logged and reported as NoRoutesFound with
        /// a null pointer and zero length.
        /// </summary>
        private IntPtr GetPath(LatLon start, LatLon end, bool useCh, double seconds, IntPtr voidConstraints, out int length, out RunResult result, IntPtr cancelHandle)
        {
            RouteCallback cancellationToken = new ContractionHierarchyCancellationToken(cancelHandle);

            // The out values are set first so every exit, including the catch path, returns
            // defined values.
            length = 0;
            result = RunResult.NoRoutesFound;
            try
            {
                var route = new LocalRoute(new RouteStop(start), new RouteStop(end)) { CustomRoutingAccessKeys = CustomRoutingAccessKeys };

                Directions directions;
                long[] path;
                try
                {
                    route.Strategy = Strategy;
                    route.VehicleSpec = VehicleSpec;
                    route.CurrentTime = CurrentTime.AddSeconds(seconds);

                    if (useCh)
                    {
                        directions = GetCHDirections(route, out result, cancellationToken);

                        // One slot per point plus the terminator: 5 points give 6 slots and length
                        // 5, no points give a single zero and length 0.
                        path = new long[directions.Points.Length + 1];

                        for (int i = 0; i < directions.Points.Length; i++)
                        {
                            path[i] = directions.Points[i].AsInt64;
                        }
                    }
                    else
                    {
                        directions = GetDetourDirections(route, voidConstraints, out result);

                        DirectionLink[] directionLinks = directions.GetDirectionLinks();
                        // Each link contributes its first point, the last link also its last
                        // point, plus the terminator: 3 links give 5 slots holding three first
                        // points, the final point and 0, with length 4. No links give one slot.
                        path = new long[directionLinks.Length == 0 ? 1 : directionLinks.Length + 2];

                        for (var i = 0; i < directionLinks.Length; i++)
                        {
                            path[i] = directionLinks[i].FirstPoint.AsInt64;
                        }

                        if (directionLinks.Length != 0)
                        {
                            path[directionLinks.Length] = directionLinks[directionLinks.Length - 1].LastPoint.AsInt64;
                        }
                    }
                }
                finally
                {
                    // The temporary route is disposed even on failure; path already holds its own
                    // copy of the point values by then.
                    route.Dispose();
                }

                // Zero in the last slot marks the end; the length reported below excludes it.
                path[path.Length - 1] = 0;
                // Eight bytes per long, so a 5-slot path allocates 40 bytes; the pointer is
                // recorded so the buffer outlives this call until FreeChRoutes.
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(path[0]) * path.Length);
                Marshal.Copy(path, 0, ptr, path.Length);

                chPtrList.Add(ptr);
                length = path.Length - 1;

                return ptr;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                result = RunResult.NoRoutesFound;
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Frees every buffer handed out by GetPath and clears both caches; pointers returned
        /// earlier are invalid afterwards.
        /// </summary>
        private void FreeChRoutes()
        {
            foreach (var ptr in chPtrList)
            {
                Marshal.FreeHGlobal(ptr);
            }
            chPtrList.Clear();
            chDetours.Clear();
            chPaths.Clear();
        }

        protected override void FinishCalculating()
        {
            // Runs before base.FinishCalculating so the buffers and cached paths of this
            // calculation are dropped.
            FreeChRoutes();
            base.FinishCalculating();
        }

        //Tries to construct a single row in the cost and time matrixes
        private void TryCalculateMatrixRow(int stopNum)
        {
            // A new client per row; the request carries all stop locations and the row index, and
            // the first delegate receives the costs from that row to every stop.
            var client = new ContractionHierarchiesClient(ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout);
            client.CalculateRoute(
                new CostMatrixRowRequest(
                    ArrayUtils.ConvertAll(FullStops, c => c.Stop.Location), stopNum, Strategy, VehicleSpec,
                    delegate(Cost[] costs)
                    {
                        // One cost per stop is required; this throw, like any failure here,
                        // reaches the callers' fallback handling.
                        if (costs.Length != FullStops.Length)
                        {
                            throw new InternalRoutingException("Incorrect CH response length");
                        }
                        var row = FullStops[stopNum];
                        // Row arrays are allocated once at the full stop count and reused by later
                        // calls.
                        if (row.originalTimeMatrix == null)
                        {
                            row.originalTimeMatrix = new double[FullStops.Length];
                        }

                        if (row.FinalTimeMatrix == null)
                        {
                            row.FinalTimeMatrix = new double[FullStops.Length];
                        }

                        if (row.FinalDistanceMatrix == null)
                        {
                            row.FinalDistanceMatrix = new double[FullStops.Length];
                        }

                        for (var i = 0; i < FullStops.Length; i++)
                        {
                            // originalTimeMatrix gets travel seconds, FinalDistanceMatrix meters,
                            // and FinalTimeMatrix the abstract cost, which CalculateMatrix returns
                            // as the cost matrix.
                            row.originalTimeMatrix[i] = costs[i].Time.TotalSeconds;
                            row.FinalDistanceMatrix[i] = costs[i].GetDistance(DistanceUnit.METERS);
                            row.FinalTimeMatrix[i] = Convert.ToDouble(costs[i].AbstractCost);
                        }
                    },
                    delegate(RoutingStrategy strat, VehicleSpec spec)
                    {
                        // Strategy and vehicle are replaced by whatever the client passes to this
                        // delegate.
                        Strategy = strat;
                        VehicleSpec = spec;
                    },
                    new CostType[0]) { AccessKeys = CustomRoutingAccessKeys });
        }

        /// <summary>
        /// Runs the base row computation under a temporary HCH handle and reapplies behavior
        /// afterwards, even on error.
        /// </summary>
        private void CalculateMatrixHelperDijkstra(CalculatedStop stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
        {
            try
            {
                using (var hch = new HCH())
                {
                    GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, hch.Handle);
                    base.CalculateMatrixHelper(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
                }
            }
            finally
            {
                GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
            }
        }

        /// <summary>
        /// The hierarchy path uses only stopNum; the other arguments matter only to the base
        /// computation. That computation runs without hierarchies or after any failure with
        /// fallback allowed; otherwise the failure is rethrown.
        /// </summary>
        internal override void CalculateMatrixHelper(CalculatedStop stop, int stopNum, int maxStops, LinkCost maxCost, bool obeyConstraints, LatLon[] locationsToCalculate, CancellationToken cancelToken)
        {
            if (!UseContractionHierarchies)
            {
                CalculateMatrixHelperDijkstra(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
                return;
            }
            try
            {
                TryCalculateMatrixRow(stopNum);
            }
            catch (Exception e)
            {
                if (_allowsFallback)
                {
                    CalculateMatrixHelperDijkstra(stop, stopNum, maxStops, maxCost, obeyConstraints, locationsToCalculate, cancelToken);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Same temporary HCH swap as CalculateMatrixHelperDijkstra, for the base time and
        /// distance.
        /// </summary>
        private void GetTimeAndDistanceDijkstra(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            try
            {
                using (var hch = new HCH())
                {
                    GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, hch.Handle);
                    base.GetTimeAndDistance(units, out distance, out time, maxCost, cancelToken);
                }
            }
            finally
            {
                GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
            }
        }

        /// <summary>
        /// With hierarchies on, asks the client for the cost of each consecutive leg between full
        /// stops and sums them; failures fall back or rethrow as in CalculateMatrixHelper.
        /// </summary>
        public override void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            if (!UseContractionHierarchies)
            {
                GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
                return;
            }
            try
            {
                // Full stops are rebuilt first so the request and the length check below see the
                // same list.
                CreateFullStops(false, true);
                var client = new ContractionHierarchiesClient(ContractionHierarchyServerHostName, ContractionHierarchyServerPort, ContractionHierarchiesTimeout);

                var totalTime = new TimeSpan(0);
                double totalDistance = 0;

                var matrixRequest = new PointToPointCostRequest(
                    ArrayUtils.ConvertAll(FullStops, c => c.Stop.Location), Strategy, VehicleSpec,
                    delegate (Cost[] costs)
                    {
                        // N stops give N-1 legs; any other count throws.
                        if (costs.Length != FullStops.Length - 1)
                        {
                            throw new InternalRoutingException("Incorrect CH response length");
                        }

                        // Starts with DefaultPenaltyTranscoder; the nested request may replace it
                        // through notifyUsePenaltyTranscoder with one for the country of the first
                        // stop, which is then used for every leg.
                        IPenaltyTranscoder penaltyTranscoder = new DefaultPenaltyTranscoder();
                        Action<IPenaltyTranscoder> notifyUsePenaltyTranscoder = penaltyTranscoder2 => penaltyTranscoder = penaltyTranscoder2;
                        var geoCodeResult = GeoCoder.ReverseGeoCodeFull(FullStops[0].Stop.Location);
                        var country = geoCodeResult.Address.Country;
                        client.CalculateRoute(new PenaltyTranscoderRequest(country, Strategy, VehicleSpec, notifyUsePenaltyTranscoder), cancelToken);

                        for (int i = 0; i < FullStops.Length - 1; i++)
                        {
                            totalDistance += costs[i].GetDistance(units);
                            // This time might not actually be correct as the penalties are being taken on the initial time of departure
                            var departureTime = CurrentTime;
                            // Departure time is moved into the first stop's time zone when reverse
                            // geocoding found one.
                            if (geoCodeResult.TimeZone.HasValue)
                            {
                                departureTime = geoCodeResult.TimeZone.Value.ConvertTime(CurrentTime);
                            }
                            // The factor is floored at 1.0, so penalties can lengthen but never
                            // shorten a leg: 600 s at factor 1.25 becomes 750 s, and at 0.8 stays
                            // 600 s.
                            double penaltyFactor = Math.Max(1.0, penaltyTranscoder.GetPenaltyFactor(departureTime, costs[i].Penalty));
                            totalTime = totalTime + TimeSpan.FromMilliseconds(costs[i].Time.TotalMilliseconds * penaltyFactor);
                        }
                    },
                    delegate(RoutingStrategy strat, VehicleSpec spec)
                    {
                        Strategy = strat;
                        VehicleSpec = spec;
                    },
                    new[] { CostType.Distance, CostType.Time, CostType.Penalty }) { AccessKeys = CustomRoutingAccessKeys };

                client.CalculateRoute(matrixRequest, cancelToken);
                // Totals hold what the callback summed; if it never ran they stay zero.
                distance = totalDistance;
                time = totalTime;
            }
            catch (Exception e)
            {
                if (_allowsFallback)
                {
                    GetTimeAndDistanceDijkstra(units, out distance, out time, maxCost, cancelToken);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Same HCH swap for the base matrix computation; exceptions propagate after behavior is
        /// reapplied.
        /// </summary>
        private void CalculateMatrixDijkstra(out double[][] costMatrix, out double[][] timeMatrix, LocalRoute.CalculationMode mode, int rowIndex, CancellationToken cancelToken)
        {
            try
            {
                using (var hch = new HCH())
                {
                    GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, hch.Handle);
                    base.CalculateMatrix(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, behavior.Handle);
            }
        }

        protected override void CalculateMatrix(out double[][] costMatrix, out double[][] timeMatrix, LocalRoute.CalculationMode mode, int rowIndex, CancellationToken cancelToken)
        {
            if (!UseContractionHierarchies)
            {
                CalculateMatrixDijkstra(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
                return;
            }
            try
            {
                if (FullStops.Length > 1)
                {
                    // SingleRow computes only rowIndex and stores it at index 0; other modes
                    // compute every row. With 4 stops, SingleRow and rowIndex 2 give one-row
                    // matrices for stop 2.
                    var rowsToCalc = mode == CalculationMode.SingleRow ? rowIndex : 0;
                    var rows = mode == CalculationMode.SingleRow ? 1 : FullStops.Length;

                    double[][] costs = new double[rows][];
                    double[][] times = new double[rows][];

                    for (int j = rowsToCalc; j < rowsToCalc + rows; j++)
                    {
                        TryCalculateMatrixRow(j);

                        // The returned rows are the stop's own arrays, not copies: costs come from
                        // FinalTimeMatrix (abstract cost), times from originalTimeMatrix
                        // (seconds).
                        costs[j - rowsToCalc] = FullStops[j].FinalTimeMatrix;
                        times[j - rowsToCalc] = FullStops[j].originalTimeMatrix;
                    }
                    timeMatrix = times;
                    costMatrix = costs;
                }
                else
                {
                    // With fewer than two stops both matrices are null.
                    timeMatrix = null;
                    costMatrix = null;
                }
            }
            catch (Exception e)
            {
                // Same fallback rule as the other hierarchy entry points.
                if (_allowsFallback)
                {
                    CalculateMatrixDijkstra(out costMatrix, out timeMatrix, mode, rowIndex, cancelToken);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Dictionary key for a start/end location pair; two keys are equal when both components
        /// are equal by Equals.
        /// </summary>
        private class LocationPairKey<TFirst, TSecond> : Pair<TFirst, TSecond>
        {
            public LocationPairKey(TFirst first, TSecond second)
                : base(first, second)
            {
            }

            public static bool operator ==(LocationPairKey<TFirst, TSecond> left, LocationPairKey<TFirst, TSecond> right)
            {
                // Both operands must be non-null; Equals checks the type first, so it returns
                // false for null or other types.
                return left.first.Equals(right.first) && left.second.Equals(right.second);
            }

            public static bool operator !=(LocationPairKey<TFirst, TSecond> left, LocationPairKey<TFirst, TSecond> right)
            {
                return !(left == right);
            }

            public override bool Equals(object obj)
            {
                return obj is LocationPairKey<TFirst, TSecond> && this == (obj as LocationPairKey<TFirst, TSecond>);
            }

            public override int GetHashCode()
            {
                // hash = (13*7 + h1)*7 + h2, that is 637 + 7*h1 + h2, so swapped components
                // usually hash differently.
                int hash = 13;
                hash = hash * 7 + first.GetHashCode();
                hash = hash * 7 + second.GetHashCode();
                return hash;
            }
        }
    }
}
