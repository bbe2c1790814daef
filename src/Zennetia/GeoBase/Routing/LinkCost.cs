namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The cost of a route or link: time in hundredths of a second and distance in metres.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LinkCost
    {
        /// <summary>No limit: the largest time and distance.</summary>
        public static readonly LinkCost Infinite = new LinkCost { Time = uint.MaxValue, Meters = uint.MaxValue };

        public uint Time;
        public uint Meters;
    }
}
