namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// How a strategy loads the routing network around the stops.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NetworkLoadingParamsData
    {
        public double radiusKm;
        public int quick;
        public int removeDuplicates;
    }
}
