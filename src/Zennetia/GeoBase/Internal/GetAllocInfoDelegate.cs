namespace Zennetia.GeoBase.Internal
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// Called back by the engine once per allocator with its name and usage.
    /// </summary>
    internal delegate void GetAllocInfoDelegate([NativeType("const char*")] IntPtr name, ulong bytesInUse, uint allocationCount);
}
