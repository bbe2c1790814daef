using System;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// The engine's cancel flag (a const int*) seen from a path callback; a null handle never
    /// cancels.
    /// </summary>
    internal class ContractionHierarchyCancellationToken : RouteCallback
    {
        private readonly IntPtr cancelHandle;

        public ContractionHierarchyCancellationToken(IntPtr cancelHandle)
        {
            this.cancelHandle = cancelHandle;
        }

        public override bool IsCancellationRequested
        {
            get { return cancelHandle != IntPtr.Zero && Marshal.ReadInt32(cancelHandle) != 0; }
        }
    }
}
