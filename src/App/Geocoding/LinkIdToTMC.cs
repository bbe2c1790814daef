using System;

namespace App.Geocoding
{
    /// <summary>
    /// Packs a TMC location into the 32-bit key the traffic engine takes: country code (4 bits),
    /// table number (6 bits), direction (1 bit, set for '-') and location code (16 bits).
    /// </summary>
    internal static class LinkIdToTMC
    {
        internal static uint PackTMC(string tmc)
        {
            TmcLocation location;
            if (!TmcLocation.TryParse(tmc, out location))
                throw new FormatException("Not a TMC location: " + tmc);
            return ((uint)Convert.ToInt32(location.CountryCode.ToString(), 16) << 23) | ((uint)location.TableNumber << 17)
                | ((location.Direction == '-' ? 1u : 0u) << 16) | (uint)location.LocationCode;
        }
    }
}
