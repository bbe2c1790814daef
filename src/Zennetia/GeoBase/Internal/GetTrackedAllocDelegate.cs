namespace Zennetia.GeoBase.Internal
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// Called back by the engine once per tracked allocation still alive.
    /// </summary>
    internal delegate void GetTrackedAllocDelegate(IntPtr address, ulong size, [NativeType("const char*")] IntPtr file, int line);
}
