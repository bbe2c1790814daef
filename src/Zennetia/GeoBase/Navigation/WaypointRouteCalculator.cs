using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internationalization;
using App.Geocoding;

namespace Zennetia.GeoBase.Navigation
{
    public class WaypointRouteCalculator: ILazyRouteCalculator
    {
        #region Fields

        private RouteGenerator generator;
        private bool routeLegal;
        private List<Waypoint> waypoints;
        private RouteStop tempStart;
        private Route localRoute;
        private MessagesBundle messagesBundle;
        private bool disposed;
        private CancellationToken cancelRouteCalcToken = new CancellationToken();
        #endregion

        #region Constructor

        public WaypointRouteCalculator(Route route) : this(route, null) { }

        public WaypointRouteCalculator( Route route, MessagesBundle messagesBundle)
        {
            string noStopsMessage = "Must have two or more different stops to route";

            // Both ends are required before any stops are examined; every stop must then be a
            // Waypoint, since later loops cast each stop to Waypoint.
            if (route.Start == null || route.End == null)
                throw new Zennetia.GeoBase.Exceptions.NotEnoughStopsException(noStopsMessage);

            // Only local routing data is supported; the LocalRoute property casts InternalRoute
            // without checking again.
            if(!(route.InternalRoute is LocalRoute))
                throw new NoLocalDataException();

            this.waypoints = new List<Waypoint>();
            foreach (RouteStop stop in route.Stops)
            {
                if (!(stop is Waypoint))
                    throw new InvalidRouteStopTypeException();

                this.waypoints.Add((Waypoint)stop);
            }

            if (this.waypoints.Count == 0)
                throw new Zennetia.GeoBase.Exceptions.NotEnoughStopsException(noStopsMessage);

            //Set the start temp to the route start, if its changes it changes.
            this.tempStart = new RouteStop(route.Start.Location);
            
            this.messagesBundle = messagesBundle;

            this.localRoute = route;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Safe to cast because the constructor rejects routes whose InternalRoute is not a
        /// LocalRoute.
        /// </summary>
        private LocalRoute LocalRoute { get { return localRoute.InternalRoute; } }
        internal RouteStop EndStop { get { return localRoute.End; } }
        #endregion

        #region ILazyRouteCalculator Members

        private bool forceWaypointOrder = true;
        /// <summary>
        /// Gets or sets a value indicating whether the waypoints are always routed in the order the were
        /// added.
        /// </summary>
        /// <value>
        /// <c>true</c> if waypooints are always routed in order; otherwise, <c>false</c>.
        /// </value>
        public bool ForceWaypointOrder
        {
            get { return forceWaypointOrder; }
            set { forceWaypointOrder = value; }
        }

        private double visitedThreshold = 300;
        private DistanceUnit visitedThresholdUnit = DistanceUnit.FEET;
        /// <summary>
        /// Sets how close (In units passed in) you have to be to the
        /// waypoint for it to be counted as visited.
        /// </summary>
        public void SetVisitedThreshold(double distance, DistanceUnit units)
        {
            // Zero is accepted, which makes a waypoint count as visited only at distance strictly
            // below 0, i.e. never.
            if(distance < 0)
                throw new ArgumentException("Distance must be greater than 0.");

            visitedThreshold = distance;
            visitedThresholdUnit = units;
        }

        /// <summary>
        /// Get the next instruction for the current route, if there is one
        /// LazyRoutes use a DescribeNext() which describes one part of the route at a time.
        /// </summary>
        /// <returns>True if a new instruction has been generated, otherwise false.</returns>
        public bool DescribeNext()
        {
            if (generator == null)
                return false;

            bool changed = generator.DescribeNext();

            return changed;
        }

        /// <summary>
        /// Gets a value indicating whether the route has been completed.
        /// </summary>
        /// <value><c>true</c> if the route has finished generation; otherwise, <c>false</c>.</value>
        public bool Completed
        {
            get
            {
                if (generator == null)
                    return true;

                return generator.DescriptionCompleted;
            }
        }

        /// <summary>
        /// Checks if the current route is legal after using generated instructions
        /// Since LazyRoutes computate the route as the route is followed it checks 
        /// whether the route has been changed after the generation of a instruction 
        /// </summary>
        /// <returns>True if route is legal, False if there has been a change within the current route </returns>
        public bool IsRouteLegal()
        {
            if (generator == null)
                return false;

            routeLegal = generator.RouteIsLegal();

            return routeLegal;
        }

        public Directions Directions
		{
			get
			{
				if(generator == null)
					return null;
					
				return generator.Directions;
			}
		}

        /// <summary>
        /// Sets the vehicle spec to use during routing
        /// </summary>
        public VehicleSpec VehicleSpec
        {
            get { return localRoute.VehicleSpec; }
            set { localRoute.VehicleSpec = value; }
        }

        /// <summary>
        /// Gets or sets the messages bundle.
        /// </summary>
        /// <value>The messages bundle.</value>
        public MessagesBundle MessagesBundle
        {
            get { return messagesBundle; }
            set { messagesBundle = value; }
        }

        /// <summary>
        /// Updates the position of the current route position and makes sure the route stays up to date
        /// </summary>
        public void UpdatePosition(Position pos)
        {
            bool routeChanged = false;

            //Mark all the waypoints that are less than visitedThreshold as visited
            foreach (Waypoint waypoint in this.localRoute.Stops)
            {
                if (waypoint.Visited)
                    continue;

                // Strictly less than the threshold; the default is 300 feet.
                if (waypoint.Location.DistanceTo(pos.location, visitedThresholdUnit) < visitedThreshold)
                {
                    waypoint.Visited = true;
                    routeChanged = true;//Visited waypoint, need to recalculate
                }

                // In forced order only the first unvisited waypoint may be marked, so the loop
                // stops after checking it whether or not it was reached.
                if (forceWaypointOrder)
                    break; //only the current waypoint is valid
            }

            //Since we are doing implicit ordering, if a waypoint in the order is marked as visited, we need to force
            //all waypoints after it to also be visited.
            if (!forceWaypointOrder)
            {
                bool isVisited = false;
                // Walks from the last stop backwards; once a visited stop is found, every earlier
                // stop is marked visited too. E.g. stops A,B,C with only C visited end up all
                // visited.
                for (int i = localRoute.StopCount - 1; i > -1; i--)
                {
                    Waypoint waypoint = (Waypoint)localRoute.GetStop(i);
                    if(!isVisited)
                        isVisited = waypoint.Visited;
                    else
                        waypoint.Visited = isVisited;
                }
            }

            //if we are not forcing the waypoint order, drop the generator once a waypoint
            //has been visited so the route gets recalculated
            if (!ForceWaypointOrder & routeChanged)
                this.generator = null;
        }
        /// <summary>
        /// Creates the the temporary route, which is actually just a route from the start to the first waypoint not visited
        /// </summary>
        /// <returns>A route to the fist unvisited waypoint</returns>
        private Route MakeTemporaryRoute()
        {
            // we're going from start to first non-visited waypoint
            Waypoint firstNonVisitedWaypoint = null;
            // The start of the temporary route is the last visited waypoint before the first
            // unvisited one, or tempStart if none has been visited yet.
            RouteStop last = tempStart;
            foreach (Waypoint waypoint in waypoints)
            {
                if (!waypoint.Visited)
                {
                    firstNonVisitedWaypoint = waypoint;
                    break;
                }
                else
                    last = waypoint;
            }

            Route route = new Route();
            route.Start = new RouteStop(last.Location);
            //if we didn't find any non-visited waypoints, we should go to the local route's end
            if (firstNonVisitedWaypoint == null)
                route.End = new RouteStop(localRoute.End.Location);
            else
                route.End = new RouteStop(firstNonVisitedWaypoint.Location);

            route.Strategy = localRoute.Strategy;
            return route;
        }

        /// <summary>
        /// Removes the visited waypoints and recalculates the route, starting from the given stop.
        /// </summary>
        /// <param name="start">The stop to start routing from</param>
        /// <returns>Always true</returns>
        public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
        {
            // Recalculating after the route is disposed is refused, because the network and stops
            // are no longer usable.
            if (localRoute.Disposed)
                throw new ObjectDisposedException("Route");

            //remove all stops that have been visited
            List<Waypoint> removeList = new List<Waypoint>();
            // Visited stops are collected first and deleted afterwards, so the stop collection is
            // not changed while being enumerated.
            foreach (Waypoint waypoint in localRoute.Stops)
            {
                if (waypoint.Visited)
                    removeList.Add(waypoint);
            }
            foreach (Waypoint waypoint in removeList)
                localRoute.DeleteStop(waypoint);

            ConstraintLinks[] allViolations;
            // Constraint violations from the previous directions are kept before the generator is
            // discarded, so remembered U-turns can be replayed against them; with none, an empty
            // array is passed.
            if (generator != null && generator.Directions != null && generator.Directions.m_allViolations != null)
                allViolations = generator.Directions.m_allViolations;
            else
                allViolations = new ConstraintLinks[0];

            //remove the old generator, will be created again below
            generator = null;

            //force the route to recalculate
            localRoute.ForceRecalculate();

            //load a new network - just create a new route here with our stop and original end
            LocalRoute.Start = start;

            List<RememberedUTurn> illegalUTurns = null;
            // Remembered illegal U-turns are read before LoadNetwork, which may rebuild the
            // routing network and lose them; they are only carried over when the network was
            // invalid or the last route was found illegal.
            if (LocalRoute.NetworkValid==false || routeLegal==false)
                illegalUTurns = LocalRoute.routing.RememberedIllegalUTurns;
            
            LocalRoute.LoadNetwork(true, true, RouteTypes.PointToPoint, cancelRouteCalcToken);

            // The full reset runs both before and after restoring U-turns when the route was
            // illegal.
            if(!routeLegal)
                LocalRoute.routing.ResetNetwork(RouteResetType.Full);

            // Each U-turn is restored only if its intersection still exists in the newly loaded
            // network.
            if (illegalUTurns != null)
                foreach (RememberedUTurn ill_uturn in illegalUTurns)
                    if (LocalRoute.routing.QueryIntersection(ill_uturn.StartLocation) != null)
                        LocalRoute.routing.RememberIllegalUturn(ill_uturn, allViolations);

            if (!routeLegal) 
                LocalRoute.routing.ResetNetwork(RouteResetType.Full);

            LocalRoute.Calculate(0, RouteTypes.PointToPoint, null, messagesBundle, cancelRouteCalcToken);
         
            //reset generator
            generator = LocalRoute.BeginGenerator();

            return true;
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes the specified is disposing.
        /// </summary>
        /// <param name="isDisposing">if set to <c>true</c> [is disposing].</param>
        private void Dispose(bool isDisposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (disposed)
                return;

            // Managed objects are released only on an explicit Dispose; the finalizer path only
            // sets the flag.
            if (isDisposing)
            {
                localRoute.Dispose();
                generator = null;
            }

            disposed = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor of the RouteCalculator
        /// </summary>
        ~WaypointRouteCalculator()
        {
            Dispose(false);
        }
        #endregion

        #endregion

        #region ICancellable Members

        /// <summary>
        /// Does nothing; the waypoint route calculation cannot be cancelled.
        /// </summary>
        public void CancelRouteCalculation()
        {
        }
        #endregion
    }
}
