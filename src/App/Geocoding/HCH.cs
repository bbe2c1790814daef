using System;

namespace App.Geocoding
{
    /// <summary>
    /// The engine's own (Dijkstra) routing behavior; the native handle is created on first access
    /// and released at most once.
    /// </summary>
    internal class HCH : NativeHandleBase
    {
        private IntPtr handle = IntPtr.Zero;

        internal override IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    handle = GeoBaseNativeMethods.CreateRouter2();
                }
                return handle;
            }
        }

        private void ReleaseHandle()
        {
            if (handle != IntPtr.Zero)
            {
                GeoBaseNativeMethods.ReleaseRouter(handle);
                handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        public override void Dispose()
        {
            ReleaseHandle();
        }

        ~HCH()
        {
            ReleaseHandle();
        }
    }
}
