/*
 * Computes a point-to-point route over a local repository and hands out its turn-by-turn
 * directions through a generator. RecalculateRoute sets the local repository as the current
 * thread's repository for the duration of the call and rebuilds the route. It carries over
 * constraint violations and remembered illegal U-turns from the previous result, then replaces the
 * generator that Directions, DescribeNext, Completed and IsRouteLegal read from. Each calculation
 * gets a fresh cancellation token, which CancelPendingCalculation cancels. Dispose and the
 * finalizer release the route once.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Concurrency;

namespace App.Geocoding
{
	internal class LocalRouteCalculator : ILazyRouteCalculator, IRouteCalculator, IDisposable
	{
		#region Static methods
		private static readonly ILogger logger = Log.WithCategory("nav");
		#endregion

		#region Instance variables
		/// <summary>
		/// Generator from the last successful calculation; it is null before the first one, while a
		/// new one runs and after disposal, and every query treats null as "no route".
		/// </summary>
		private RouteGenerator state;
		private MessagesBundle messagesBundle;
		private LocalRoute route;
		/// <summary>
		/// Result of the last IsRouteLegal check. It starts false, so each recalculation does a
		/// full network reset until a legality check passes.
		/// </summary>
		private bool isRouteLegal;
		private readonly LocalRepository repository;
		private bool disposed;
		/// <summary>
		/// Replaced at the start of every RecalculateRoute, so a cancel issued before a calculation
		/// begins never reaches that calculation.
		/// </summary>
		private CancellationToken cancellationToken = new CancellationToken();

		public LocalRouteCalculator(LocalRepository repository) : this(repository, null)
		{
		}

		public LocalRouteCalculator(LocalRepository repository, MessagesBundle messagesBundle)
		{
			this.messagesBundle = messagesBundle;
			route = new LocalRoute();

			// With no repository given, the current thread's repository is used, but only if it is
			// a LocalRepository; otherwise construction fails with NoLocalDataException.
			if(repository == null)
			{
				if(Repository.CurrentThreadRepository is LocalRepository)
					repository = Repository.CurrentThreadRepository as LocalRepository;
				else
					throw new NoLocalDataException();
			}

			this.repository = repository;
		}

		#region Properties

		#region Directions

		/// <seealso cref="IRouteCalculator.Directions"/>
		public Directions Directions
		{
			get
			{
				if(state == null)
					return null;

				return state.Directions;
			}
		}

		#endregion Property Directions
		/// <seealso cref="IRouteCalculator.DescribeNext"/>
		public bool DescribeNext()
		{
			if(state == null)
				return false;

			// The generator reads map data from the thread's current repository, so this
			// instance's repository is installed for the call and the previous one is put back
			// afterwards.
			Repository oldRepository = Repository.CurrentThreadRepository;
            Repository.CurrentThreadRepository = repository;
			bool result = state.DescribeNext();
            Repository.CurrentThreadRepository = oldRepository;
			return result;
		}

		/// <seealso cref="IRouteCalculator.Completed"/>
		public bool Completed
		{
			get
			{
				if(state == null)
					return true;

				return state.DescriptionCompleted;
			}
		}

		#region Property VehicleSpec

		/// <seealso cref="IRouteCalculator.VehicleSpec"/>
		public VehicleSpec VehicleSpec
		{
			get
			{
				return route.VehicleSpec;
			}

			set
			{
				route.VehicleSpec = value;
			}
		}

		#endregion Property VehicleSpec
		#region Property MessagesBundle

		/// <seealso cref="IRouteCalculator.MessagesBundle"/>
		public MessagesBundle MessagesBundle
		{
			get
			{
				return messagesBundle;
			}

			set
			{
				messagesBundle = value;
			}
		}

		#endregion Property MessagesBundle
		#endregion Property associated code

		#region Method IsRouteLegal

		/// <seealso cref="IRouteCalculator.IsRouteLegal"/>
		public bool IsRouteLegal()
		{
			if(state == null)
				return false;

			isRouteLegal = state.RouteIsLegal();

			// Only a legal route whose descriptions are already complete gets its descriptions
			// generated again, using the current calculation's token.
			if(isRouteLegal && state.DescriptionCompleted)
				state.GenerateDescriptions(cancellationToken);

			return isRouteLegal;
		}

		#endregion Method IsRouteLegal
        #region Method UpdatePosition
        /// <seealso cref="IRouteCalculator.UpdatePosition"/>
        public void UpdatePosition(Position pos)
        {

        }
        #endregion Method UpdatePosition
        #region method RecalculateRoute

        /// <seealso cref="IRouteCalculator.RecalculateRoute"/>
        public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
		{
			Repository oldRepository = Repository.CurrentThreadRepository;
            Repository.CurrentThreadRepository = repository;
			cancellationToken = new CancellationToken();

			try
			{
				logger.Info("Routing from {0} to {1}",
					start.Location,
					dest.Location);

				ConstraintLinks [] constraintLinks;
				// Violations found in the previous directions are kept and passed along with
				// remembered U-turns below; with no previous directions an empty array is used.
				if(state != null && state.Directions != null && state.Directions.m_allViolations != null)
					constraintLinks = state.Directions.m_allViolations;
				else
					constraintLinks = new ConstraintLinks[0];

				// Clearing the generator before calculating means that, if the calculation throws,
				// Directions returns null and Completed returns true.
				state = null;
				route.ForceRecalculate();

				route.Strategy = strategy;

				route.Start = start;
				if(route.End != dest)
					route.End = dest;

                System.Collections.Generic.List<RememberedUTurn> illegalUTurns = null;
                // The remembered U-turns are read before LoadNetwork and any full reset, and only
                // when the network is invalid or the last route was not legal.
                if (!route.NetworkValid || !isRouteLegal)
                {
                    illegalUTurns = route.routing.RememberedIllegalUTurns;
                }

                route.RouteProgress = routeProgress;

                route.LoadNetwork(true, true, RouteTypes.PointToPoint, cancellationToken);
                if (!isRouteLegal)
                    route.routing.ResetNetwork(RouteResetType.Full);

                // A remembered U-turn is registered again only if its start intersection is found
                // in the newly loaded network.
                if (illegalUTurns != null)
                {
                    foreach (var uTurn in illegalUTurns)
                    {
                        if (route.routing.QueryIntersection(uTurn.StartLocation) != null)
                            route.routing.RememberIllegalUturn(uTurn, constraintLinks);
                    }
                }


                route.Calculate(LocalRoute.RouteStates.Navigation, RouteTypes.PointToPoint, null, messagesBundle, cancellationToken);

                state = route.BeginGenerator();

                logger.Info("Route found");

                // Success always returns true; failures and cancellation reach the caller as
                // exceptions.
                return true;
			}
			finally
			{
                Repository.CurrentThreadRepository = oldRepository;
			}
		}

		#endregion Method RecalculateRoute
		#region Method Dispose

		/// <seealso cref="System.IDisposable.Dispose"/>
		public void Dispose()
		{
			Dispose4(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose4(bool disposing)
		{
			// Repeated calls do nothing after the first one.
			if(disposed)
				return;

			disposed = true;

			// The route is disposed only on an explicit Dispose; the finalizer just drops the
			// references.
			if(disposing)
				route.Dispose();

			route = null;
			state = null;
		}

		~LocalRouteCalculator()
		{
			Dispose4(false);
		}

		#endregion Method Dispose
		#region Method CancelRouteCalculation

		internal void CancelPendingCalculation()
		{
			// This cancels the token passed to the current calculation of this instance, including
			// one running on another thread.
			cancellationToken.Cancel();
		}

		/// <seealso cref="IRouteCalculator.CancelRouteCalculation"/>
		public void CancelRouteCalculation()
		{
			CancelPendingCalculation();
		}

		#endregion Method CancelRouteCalculation
		#endregion Instance variables
	}
}
