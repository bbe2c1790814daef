using System.Runtime.InteropServices;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The native rectangle, in LatLon fixed point units: left/right are x (longitude),
    /// bottom/top are y (latitude).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangle
    {
        public int left;
        public int bottom;
        public int right;
        public int top;
    }
}
