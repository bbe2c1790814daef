namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The vehicle a route is planned for: its type and size, with 0 meaning not restricted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VehicleSpec
    {
        public VehicleType Type;
        public float HeightMeters;
        public float WidthMeters;
        public float LengthMeters;
        public float WeightTonnes;
    }
}
