using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The routing facts of one country of a data file, filled by the native layer
    /// (Repository_InitRoutingManifest): driving side, speed unit, 48 road speeds (6 speed
    /// categories by 8 functional classes, metres per second), 8 speed limits by road class, and
    /// the native routing profile.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RepositoryRoutingManifest
    {
        public DrivingSide Side;
        public SpeedUnit SpeedUnit;
        public SpeedTable Speeds;
        public SpeedLimitValues SpeedLimits;
        public IntPtr UnmanagedProfile;

        /// <summary>
        /// 48 speeds in a row; the others follow First in memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct SpeedTable
        {
            public double First;
            private fixed double rest[47];
        }

        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct SpeedLimitValues
        {
            public double First;
            private fixed double rest[7];
        }
    }
}
