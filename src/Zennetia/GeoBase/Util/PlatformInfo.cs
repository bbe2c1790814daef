using System;

namespace Zennetia.GeoBase.Util
{
    /// <summary>
    /// Facts about the operating system the library runs on.
    /// </summary>
    internal static class PlatformInfo
    {
        public static bool IsWindows
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                return platform == PlatformID.Win32NT || platform == PlatformID.Win32Windows || platform == PlatformID.Win32S || platform == PlatformID.WinCE;
            }
        }
    }
}
