/*
 * Runs route calculations of an inner LocalRouteCalculator on one background worker thread and
 * gives callers either a blocking call (RecalculateRoute) or a polling call
 * (RecalculateRouteAsync). Three fields guarded by lock(this) form the hand-off: calculateRequest
 * holds the newest request, readyNavigator marks that request as finished, and calculateException
 * holds a worker failure that is rethrown to the next caller. Newer requests replace pending ones,
 * and the worker keeps looping until the result it produced matches the newest request. Query
 * members forward to the inner calculator only when no request, result or error is outstanding.
 */
using System;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internationalization;

namespace App.Geocoding
{
	internal class ThreadSafeRouteCalculator : ILazyRouteCalculator, IRouteCalculator, IDisposable, IAsyncRouteCalculator
	{
		#region Instance variables
		private readonly LocalRepository repository;
		private readonly LocalRouteCalculator navigator;
		private VehicleSpec vehicleSpec;
		private Thread calculateThread;
		/// <summary>
		/// Newest request posted by a caller. The worker compares it by reference to decide whether
		/// its result is still wanted.
		/// </summary>
		private RouteRequest calculateRequest;
		/// <summary>
		/// Set to the same object as calculateRequest once the worker has finished that request. It
		/// is cleared when a caller consumes the result.
		/// </summary>
		private RouteRequest readyNavigator;
		/// <summary>
		/// Failure of the current request, kept until one caller rethrows and clears it.
		/// </summary>
		private Exception calculateException;
		/// <summary>
		/// Starts signalled so that Dispose does not block when no worker was ever started.
		/// </summary>
		private ManualResetEvent threadFinishedEvent = new ManualResetEvent(true);

		public ThreadSafeRouteCalculator(LocalRepository repository) : this(repository, null)
		{
		}

		public ThreadSafeRouteCalculator(LocalRepository repository, MessagesBundle messagesBundle)
		{
			this.repository = repository;
			navigator = new LocalRouteCalculator(repository, messagesBundle);
		}

		#region Properties

		#region Directions

		/// <seealso cref="ILazyRouteCalculator.Directions"/>
		public Directions Directions
		{
			get
			{
				lock(this)
				{
					return IsReady ? navigator.Directions : null;
				}
			}
		}

		#endregion Property Directions
		#region Property VehicleSpec

		/// <seealso cref="ILazyRouteCalculator.VehicleSpec"/>
		public VehicleSpec VehicleSpec
		{
			get
			{
				lock(this)
				{
					return vehicleSpec;
				}
			}

			set
			{
				lock(this)
				{
					vehicleSpec = value;
				}
			}
		}

		#endregion Property VehicleSpec
		#region Property MessagesBundle

		/// <seealso cref="ILazyRouteCalculator.MessagesBundle"/>
		public MessagesBundle MessagesBundle
		{
			get
			{
				return navigator.MessagesBundle;
			}

			set
			{
				navigator.MessagesBundle = value;
			}
		}

		#endregion Property MessagesBundle
		#endregion Property associated code
        #region Method UpdatePosition
        /// <seealso cref="ILazyRouteCalculator.UpdatePosition"/>
        public void UpdatePosition(Position pos)
        {
            lock(this)
            {
                if(IsReady)
                {
                    navigator.UpdatePosition(pos);
                }
            }
        }
        #endregion Method UpdatePosition
        #region Method IsReady

		/// <seealso cref="ILazyRouteCalculator.IsReady"/>
		public bool IsReady
		{
			get
			{
				lock(this)
				{
					// Ready means no calculation is pending, no result is waiting to be consumed
					// and no error is waiting to be rethrown.
					return calculateException == null
						&& readyNavigator == null
						&& calculateRequest == null;
				}
			}
		}

		#endregion Method IsReady
		#region Method RecalculateRoute

        /// <seealso cref="ILazyRouteCalculator.RecalculateRoute"/>
		public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
		{
			Thread thread = null;

            lock (this)
            {
                // A stored worker error is thrown exactly once, to whichever caller gets here
                // first, and is then cleared.
                if (calculateException != null)
                {
                    Exception e = calculateException;
                    calculateException = null;
                    throw e;
                }

                // A pending request counts as the same request when destination, strategy,
                // progress and vehicle spec match; the start stop is not compared, so a moved
                // start reuses it.
                if (calculateRequest != null
                    && calculateRequest.Destination == dest
                    && calculateRequest.Strategy == strategy
                    && calculateRequest.Progress == routeProgress
                    && calculateRequest.VehicleSpec2.Equals(VehicleSpec))
                {

                    // The matching request is already finished, so its result is consumed without
                    // waiting.
                    if (readyNavigator == calculateRequest)
                    {
                        readyNavigator = calculateRequest = null;
                        return true;
                    }
                    else
                        thread = calculateThread;
                }
            }

			// The join runs outside the lock because the worker has to take the same lock to
			// publish its result.
			if(thread != null)
			{
				thread.Join();

                lock (this)
                {
                    if (calculateException != null)
                    {
                        Exception e = calculateException;
                        calculateException = null;
                        throw e;
                    }

                    readyNavigator = calculateRequest = null;

                    // Directions goes through IsReady, which holds now that both fields are
                    // cleared, so this reports whether the inner calculator produced any
                    // directions.
                    return Directions != null;
                }
			}
			else
			{
                lock (this)
                {
                    readyNavigator = null;

                    // The new request replaces any pending one. For example, a worker still busy
                    // with destination A finishes A, sees that the newest request is B, and
                    // calculates B before exiting.
                    calculateRequest = new RouteRequest
                    {
                        Start = start,
                        Destination = dest,
                        Strategy = strategy,
                        Progress = routeProgress,
                        VehicleSpec2 = VehicleSpec
                    };

                    // Only one worker thread exists at a time; when one is running, it picks up
                    // the new request on its next loop.
                    if (calculateThread == null)
                    {
                        calculateThread = GBThread.CreateThread(CalculateThreadMethod, repository,
                            "Route Calculation Thread", ThreadPriority.Normal);
                        threadFinishedEvent.Reset();
                        calculateThread.Start();
                    }

                    thread = calculateThread;
                }

				// The caller blocks until the worker has handled the newest request, which may be
				// a later request than this caller's.
				thread.Join();

                lock (this)
                {
                    if (calculateException != null)
                    {
                        Exception e = calculateException;
                        calculateException = null;
                        throw e;
                    }

                    readyNavigator = calculateRequest = null;

                    return Directions != null;
                }
			}
		}

		private void CalculateThreadMethod()
		{
			threadFinishedEvent.Reset();
			try
			{
				while(true)
				{
					RouteRequest request;

					lock(this)
					{
						// Only the newest request is read; intermediate requests posted during a
						// calculation are skipped.
						request = calculateRequest;
					}

					try
					{
						VehicleSpec vehicleSpec = navigator.VehicleSpec;

						// The worker copies the current outer vehicle spec into the inner
						// calculator, not the spec saved in the request.
						if(!vehicleSpec.Equals(VehicleSpec))
							navigator.VehicleSpec = VehicleSpec;

						navigator.RecalculateRoute(request.Start, request.Destination, request.Strategy, request.Progress);

                        lock (this)
                        {
                            // Publishing happens only if no newer request arrived while
                            // calculating; otherwise the loop runs again with the newer request.
                            if (calculateRequest == request)
                            {
                                readyNavigator = request;
                                calculateThread = null;
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        lock (this)
                        {
                            // An error from a request that has since been replaced is dropped, and
                            // the loop retries with the newer request.
                            if (calculateRequest == request)
                            {
                                calculateException = e;
                                calculateRequest = null;
                                readyNavigator = null;

                                calculateThread = null;

                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Signalled on every exit of the worker, including errors, so Dispose can wait for
                // the thread to finish.
                threadFinishedEvent.Set();
            }
        }

        /// <summary>
        /// Snapshot of one caller's routing parameters, compared by reference to detect
        /// replacement.
        /// </summary>
        internal class RouteRequest
        {
            public RouteStop Start;
            public RouteStop Destination;
            public RoutingStrategy Strategy;
            public RouteProgress Progress;
            public VehicleSpec VehicleSpec2;
        }



		#endregion Method RecalculateRoute
        #region Method RecalculateRouteAsync

        /// <seealso cref="ILazyRouteCalculator.RecalculateRoute"/>
        public bool RecalculateRouteAsync(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
        {
            // Non-blocking form of RecalculateRoute. It returns true only once, when a matching
            // finished result is consumed, and callers call again with the same arguments to poll.
            lock (this)
            {
                if (calculateException != null)
                {
                    Exception e = calculateException;
                    calculateException = null;
                    throw e;
                }

                if (calculateRequest != null
                    && calculateRequest.Destination == dest
                    && calculateRequest.Strategy == strategy
                    && calculateRequest.Progress == routeProgress
                    && calculateRequest.VehicleSpec2.Equals(VehicleSpec))
                {
                    if (readyNavigator == calculateRequest)
                    {
                        readyNavigator = calculateRequest = null;
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    readyNavigator = null;

                    calculateRequest = new RouteRequest
                    {
                        Start = start,
                        Destination = dest,
                        Strategy = strategy,
                        Progress = routeProgress,
                        VehicleSpec2 = VehicleSpec
                    };

                    if (calculateThread == null)
                    {
                        calculateThread = GBThread.CreateThread(CalculateThreadMethod, repository,
                            "Route Calculation Thread", ThreadPriority.Normal);
                        threadFinishedEvent.Reset();
                        calculateThread.Start();
                    }
                    // A new request was just posted, so no result is available yet.
                    return false;
                }
            }
        }
        #endregion Method RecalculateRouteAsync
		#region Method Dispose

		/// <seealso cref="System.IDisposable.Dispose"/>
		public void Dispose()
		{
			// Cancelling first lets a running calculation end early, and waiting on the event
			// keeps the inner calculator from being disposed while the worker still uses it.
			navigator.CancelPendingCalculation();

			threadFinishedEvent.WaitOne();
			navigator.Dispose();
		}

		#endregion Method Dispose
		#region Method DescribeNext

		/// <seealso cref="ILazyRouteCalculator.DescribeNext"/>
		public bool DescribeNext()
		{
			lock(this)
			{
				// While a calculation or an unconsumed result is outstanding, the inner generator
				// is not touched and false is returned.
				return IsReady && navigator.DescribeNext();
			}
		}

		/// <seealso cref="ILazyRouteCalculator.Completed"/>
		public bool Completed
		{
			get
			{
				lock(this)
				{
					return IsReady && navigator.Completed;
				}
			}
		}

		#endregion Method DescribeNext
		#region Method IsRouteLegal

		/// <seealso cref="ILazyRouteCalculator.IsRouteLegal"/>
		public bool IsRouteLegal()
		{
			lock(this)
			{
				return IsReady && navigator.IsRouteLegal();
			}
		}

		#endregion Method IsRouteLegal
        #region Method CancelRouteCalculation

        /// <seealso cref="ILazyRouteCalculator.CancelRouteCalculation"/>
        public void CancelRouteCalculation()
        {
            // Runs without the lock so it can reach a calculation that is in progress on the
            // worker thread.
            navigator.CancelPendingCalculation();
        }

        #endregion Method CancelRouteCalculation
        #endregion Instance variables
    }
}
