namespace Zennetia.GeoBase.Routing
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// An intersection of the routing network with the links that meet there (engine memory).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IntersectionUnmanaged
    {
        public LatLon location;
        public int numLinks;
        public IntPtr links;
    }
}
