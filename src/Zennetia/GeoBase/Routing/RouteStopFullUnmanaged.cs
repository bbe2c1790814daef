namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A route stop as the native router reads it: where it is, the street link it snapped to, and
    /// the cost to reach it once calculated.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RouteStopFullUnmanaged
    {
        public LatLon location;
        public FeatureInfo street;
        public uint linkNo;
        public int calcTimeAndDist;
        public LinkCost cost;
    }
}
