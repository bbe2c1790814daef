using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Reads a tile request's "satellite" parameter.
    /// </summary>
    internal static class SatelliteResolver
    {
        public enum SatelliteKind
        {
            /// <summary>No satellite imagery.</summary>
            None,
            /// <summary>The server's satellite layer under the map ("true", "1" or "always").</summary>
            Always,
            /// <summary>The named imagery layer under the map (any other value).</summary>
            WithBase
        }

        public static SatelliteKind ParseSatParam(string value)
        {
            if (String.IsNullOrEmpty(value) || value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase)
                || value.Equals("none", StringComparison.OrdinalIgnoreCase))
                return SatelliteKind.None;
            if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("always", StringComparison.OrdinalIgnoreCase))
                return SatelliteKind.Always;
            return SatelliteKind.WithBase;
        }
    }
}
