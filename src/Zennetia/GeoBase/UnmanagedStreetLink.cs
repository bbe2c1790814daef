namespace Zennetia.GeoBase
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// One link of a street as the engine builds it; points is engine memory released with the link.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct UnmanagedStreetLink
    {
        public FeatureInfo street;
        public uint linkNo;
        public uint flags;
        public int numPoints;
        public IntPtr points;
    }
}
