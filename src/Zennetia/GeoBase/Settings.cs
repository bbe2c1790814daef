using System;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Library-wide settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Set by GbInit.Initialize when the native library cannot be loaded; every native wrapper rethrows it.
        /// </summary>
        internal static Exception LoadError;

        public static bool WatermarksEnabled = true;

#if DEBUG
        internal static bool IsRelease { get { return false; } }
#else
        internal static bool IsRelease { get { return true; } }
#endif

        internal static bool IsDefaultOffsetUrl { get { return true; } }

        /// <summary>
        /// Sets the size in bytes of the native cache of decompressed map data pages.
        /// </summary>
        public static void SetDecompressionCacheSize(uint size)
        {
            NativeMethods.SetLogLevel(size);
        }
    }
}
