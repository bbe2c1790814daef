namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// How a strategy loads network tiles on demand while routing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LazyNetworkLoadingParamsData
    {
        public int enabled;
        public int maxTiles;
        public double tileSizeKm;
    }
}
