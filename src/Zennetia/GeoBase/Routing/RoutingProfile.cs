using System;
using App.Geocoding;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Road speeds by speed category (1 to 6) and functional class (1 to 8), kept here in one
    /// unit and in the native routing profile in kilometres per hour.
    /// </summary>
    public class RoutingProfile : IDisposable
    {
        private const int ClassCount = 8;

        private readonly double[] speeds;
        private readonly SpeedUnit unit;
        private IntPtr profile;

        /// <summary>
        /// An empty profile with a native profile of its own.
        /// </summary>
        public RoutingProfile()
            : this(new double[6 * ClassCount], SpeedUnit.MilesPerHour, GeoBaseNativeMethods.CreateContext(true))
        {
        }

        /// <summary>
        /// Wraps a native profile; speeds holds the 48 speeds in the given unit, category by category.
        /// </summary>
        internal RoutingProfile(double[] speeds, SpeedUnit unit, IntPtr profile)
        {
            this.speeds = speeds;
            this.unit = unit;
            this.profile = profile;
        }

        internal IntPtr Handle
        {
            get { return profile; }
        }

        public void SetSpeed(int functionalClass, int speedCategory, double speed, SpeedUnit speedUnit)
        {
            speeds[(speedCategory - 1) * ClassCount + functionalClass - 1] = MathUtil.ConvertUnits(speed, speedUnit, unit);
            if (profile != IntPtr.Zero)
                GeoBaseNativeMethods.SetCoordinate(profile, (uint)speedCategory, (uint)functionalClass, MathUtil.ConvertUnits(speed, speedUnit, SpeedUnit.KilometersPerHour));
        }

        public void Dispose()
        {
            if (profile != IntPtr.Zero)
            {
                GeoBaseNativeMethods.ReleaseHandle(profile);
                profile = IntPtr.Zero;
            }
        }
    }
}
