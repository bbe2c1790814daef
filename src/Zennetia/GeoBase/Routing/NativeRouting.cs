using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Owns one native router (its loaded network and stops); Dispose deletes it.
    /// </summary>
    internal class NativeRouting : IDisposable
    {
        /// <summary>
        /// Called by the engine while it searches, with the share of the work done in percent.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void RoutingProfile2(int percentDone);

        internal NativeRouting()
        {
            RoutingPtr = GeoBaseNativeMethods.CreateSession();
        }

        internal IntPtr RoutingPtr { get; private set; }

        internal List<RememberedUTurn> RememberedIllegalUTurns
        {
            get { return rememberedIllegalUTurns; }
        }

        private readonly List<RememberedUTurn> rememberedIllegalUTurns = new List<RememberedUTurn>();

        internal void ResetNetwork(RouteResetType reset)
        {
            GeoBaseNativeMethods.ResetRoute(RoutingPtr, reset);
        }

        /// <summary>
        /// The intersection of the loaded network at location; null when there is none.
        /// </summary>
        internal IntersectionUnmanaged? QueryIntersection(LatLon location)
        {
            IntPtr handle = GeoBaseNativeMethods.FindNearestLink(RoutingPtr, location);
            if (handle == IntPtr.Zero)
                return null;
            var intersection = new IntersectionUnmanaged();
            GeoBaseNativeMethods.UpdateIntersection(RoutingPtr, handle, ref intersection);
            return intersection;
        }

        /// <summary>
        /// Remembers the U-turn and closes the violated passages that start where it starts.
        /// </summary>
        internal void RememberIllegalUturn(RememberedUTurn uTurn, ConstraintLinks[] violations)
        {
            if (!rememberedIllegalUTurns.Exists(known => known.StartLocation == uTurn.StartLocation))
                rememberedIllegalUTurns.Add(uTurn);
            foreach (ConstraintLinks violation in violations)
            {
                if (violation.startLocation == uTurn.StartLocation)
                    GeoBaseNativeMethods.AddRestrictedArea(RoutingPtr, violation.fromLinkId, violation.links, violation.links.Length, uTurn.StartLocation, violation.startLocation, violation.endLocation, 0);
            }
        }

        /// <summary>
        /// Reads the engine's null-terminated list of LinkConstraintData pointers.
        /// </summary>
        internal static ConstraintLinks[] MarshalConstraints(IntPtr constraints)
        {
            return ConstraintLinks.FromNative(constraints);
        }

        public void Dispose()
        {
            if (RoutingPtr != IntPtr.Zero)
            {
                GeoBaseNativeMethods.CloseSession(RoutingPtr);
                RoutingPtr = IntPtr.Zero;
            }
        }
    }
}
