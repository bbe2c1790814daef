namespace Zennetia.GeoBase.Traffic
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A link whose traffic speed is asked for, and the speed in miles per hour written back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LinkInfo
    {
        public ulong linkId;
        public int speedMph;
    }
}
