/*
 * Owns one native route, created lazily from a path callback and released by Dispose or by the
 * finalizer.
 */
using System;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace App.Geocoding
{
    internal class RouteHandle : NativeHandleBase
    {
        private ContractionHierarchyRoute.PathCallback callback;
        private IntPtr handle = IntPtr.Zero;

        private RouteHandle()
        {
        }

        internal RouteHandle(ContractionHierarchyRoute.PathCallback callback)
        {
            this.callback = callback;
        }

        internal override IntPtr Handle
        {
            get
            {
                // The first read creates the native route; later reads return the same handle.
                if (handle == IntPtr.Zero)
                {
                    handle = GeoBaseNativeMethods.CreateRouteFromHierarchy(callback);
                }
                return handle;
            }
        }

        private void ReleaseHandle(bool disposing)
        {
            if (handle != IntPtr.Zero)
            {
                GeoBaseNativeMethods.ReleaseRouter(handle);
                // Zeroing the field makes a second release a no-op, and a later Handle read
                // creates a fresh route.
                handle = IntPtr.Zero;
            }
            // Stops the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        public override void Dispose()
        {
            ReleaseHandle(true);
        }

        ~RouteHandle()
        {
            ReleaseHandle(false);
        }
    }
}
