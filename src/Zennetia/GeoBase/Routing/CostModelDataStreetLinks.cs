namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Extra cost a routing strategy gives to kinds of street link, in hundredths of a second.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CostModelDataStreetLinks
    {
        public int tollPenaltyCentiseconds;
        public int ferryPenaltyCentiseconds;
    }
}
