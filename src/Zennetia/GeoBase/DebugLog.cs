namespace Zennetia.GeoBase
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// The engine's debug log.
    /// </summary>
    internal static class DebugLog
    {
        /// <summary>
        /// Receives each engine log line with its category.
        /// </summary>
        internal delegate void DebugLogCallback(DebugLogSet category, [NativeType("const char*")] IntPtr message);
    }
}
