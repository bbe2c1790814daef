namespace Zennetia.GeoBase
{
    using System;
    using System.Runtime.InteropServices;
    using Zennetia.GeoBase.Navigation;

    /// <summary>
    /// The routing part of a repository's manifest for one country, filled by the engine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RepositoryRoutingManifest
    {
        public DrivingSide Side;
        public SpeedUnit SpeedUnit;
        /// <summary>48 speeds in metres per second: 8 road classes by 6 speed categories.</summary>
        public SpeedArray Speeds;
        /// <summary>Speed limit of each of the 8 road classes, in SpeedUnit.</summary>
        public LimitArray SpeedLimits;
        public IntPtr UnmanagedProfile;

        [StructLayout(LayoutKind.Sequential, Size = 48 * sizeof(double))]
        internal struct SpeedArray
        {
            public double First;
        }

        [StructLayout(LayoutKind.Sequential, Size = 8 * sizeof(int))]
        internal struct LimitArray
        {
            public int First;
        }
    }
}
