namespace Zennetia.GeoBase.Routing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Custom routing access: keys that open links closed to general traffic.
    /// </summary>
    internal static class CustomRoutingAccess
    {
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct CustomRoutingAccessKeyList
        {
            public int count;
            public uint* keys;
        }
    }
}
