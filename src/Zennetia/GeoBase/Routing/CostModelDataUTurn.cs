namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Whether a routing strategy allows U-turns, and their cost in hundredths of a second.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CostModelDataUTurn
    {
        public int allowUTurns;
        public int uTurnPenaltyCentiseconds;
    }
}
