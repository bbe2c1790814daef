using System;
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
