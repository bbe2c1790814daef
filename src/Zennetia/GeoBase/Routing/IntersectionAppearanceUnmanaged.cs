namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// How a route passes an intersection: where, at which turn angle in degrees, and the movement.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IntersectionAppearanceUnmanaged
    {
        public LatLon location;
        public int angle;
        public int movementType;
    }
}
