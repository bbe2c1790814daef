namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// General cost settings of a routing strategy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CostModelDataGeneral
    {
        public int crossingTurnPenaltyCentiseconds;
        public int roadCrossingBehavior;
    }
}
