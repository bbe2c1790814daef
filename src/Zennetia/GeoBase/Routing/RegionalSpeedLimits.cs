namespace Zennetia.GeoBase.Routing
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// Speed limits by region that replace those of the map data in a speed limit query.
    /// </summary>
    public static class RegionalSpeedLimits
    {
        /// <summary>
        /// A regional speed limit profile parsed by the engine from its JSON form; dispose it to
        /// free the engine's copy.
        /// </summary>
        public sealed class RegionalSpeedLimitProfile : IDisposable
        {
            private IntPtr native;
            private bool disposed;

            public RegionalSpeedLimitProfile(string json)
            {
                native = NativeMethods.OpenDatabase(json);
            }

            internal IntPtr Native
            {
                get
                {
                    if (disposed)
                        throw new ObjectDisposedException("RegionalSpeedLimitProfile");
                    return native;
                }
            }

            public void Dispose()
            {
                if (!disposed)
                    NativeMethods.CloseDatabase(native);
                disposed = true;
            }
        }
    }
}
