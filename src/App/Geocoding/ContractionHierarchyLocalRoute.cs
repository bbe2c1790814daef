/*
 * Wraps a fixed list of points as a local route so the native routing engine takes its segment
 * geometry from those points instead of computing a path. The constructor registers a managed path
 * callback with a native route handle, and the native side then calls CalculateSegment. Each call
 * copies the points into a newly allocated unmanaged buffer and records it. The recorded buffers
 * are released when calculation finishes or when the route is disposed or finalized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    internal class ContractionHierarchyLocalRoute : LocalRoute
    {
        /// <summary>
        /// Kept in a field so the delegate stays reachable for as long as this object is, while
        /// native code may still invoke it through the route handle.
        /// </summary>
        private readonly ContractionHierarchyRoute.PathCallback callback;
        private readonly NativeHandleBase routeHandle;
        private bool isDisposed;
        private LatLon[] routePoints;
        /// <summary>
        /// Every buffer handed to native code, kept until FreeAllocations releases it; it is not
        /// returned to native code for freeing.
        /// </summary>
        private readonly List<IntPtr> allocations = new List<IntPtr>();

        internal ContractionHierarchyLocalRoute(LatLon[] points)
        {
            RoutePoints = points;
            callback = new ContractionHierarchyRoute.PathCallback(CalculateSegment);
            routeHandle = new RouteHandle(callback);
            GeoBaseNativeMethods.ApplyStrategyOverride(routing.RoutingPtr, routeHandle.Handle);
            GeoBaseNativeMethods.SetRoutingOptions(routeHandle.Handle, false, false);
        }

        private static readonly ILogger logger = Log.WithCategory("NoRoutingRoute");

        private LatLon[] RoutePoints
        {
            get
            {
                return routePoints;
            }
            set
            {
                // Fewer than two points cannot give distinct start and end stops.
                if (value.Length < 2)
                {
                    throw new ArgumentException("There must be at least 2 points");
                }
                Start = new RouteStop(value[0]);
                End = new RouteStop(value[value.Length - 1]);
                routePoints = value;
            }
        }

        /// <summary>
        /// The start, end, reverse, distance and context arguments are not used, and every call
        /// returns the whole point list. Each point becomes one Int64, followed by a 0 terminator.
        /// For 3 points the buffer is 4 longs (32 bytes) and pointCount is 3. Any exception is
        /// logged and reported as NoRoutesFound with a null pointer.
        /// </summary>
        private IntPtr CalculateSegment(LatLon start, LatLon end, bool reverse, double distance, IntPtr context, out int pointCount, out RunResult result, IntPtr userData)
        {
            pointCount = 0;
            result = RunResult.FoundRoute;
            try
            {
                Directions directions = new LatLonDirections(RoutePoints);
                long[] positions = new long[directions.Points.Length + 1];
                for (int i = 0; i < directions.Points.Length; i++)
                {
                    positions[i] = directions.Points[i].AsInt64;
                }
                positions[positions.Length - 1] = 0L;
                IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)) * positions.Length);
                Marshal.Copy(positions, 0, buffer, positions.Length);
                // Recorded right after allocation so FreeAllocations can release the buffer later.
                allocations.Add(buffer);
                pointCount = positions.Length - 1;
                return buffer;
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
                result = RunResult.NoRoutesFound;
                return IntPtr.Zero;
            }
        }

        private void FreeAllocations()
        {
            foreach (IntPtr buffer in allocations)
            {
                Marshal.FreeHGlobal(buffer);
            }
            // Clearing stops a later call from freeing the same pointers again.
            allocations.Clear();
        }

        protected override void FinishCalculating()
        {
            FreeAllocations();
            base.FinishCalculating();
        }

        ~ContractionHierarchyLocalRoute()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                // The managed handle is disposed only on the explicit path; a finalizer must not
                // touch other managed objects.
                routeHandle.Dispose();
            }
            // Unmanaged buffers are freed on both paths, since the garbage collector never
            // reclaims them.
            FreeAllocations();
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
