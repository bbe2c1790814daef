namespace Zennetia.GeoBase
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A time zone as the engine stores it per region: the offset from UTC in minutes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TimeZone
    {
        public int utcOffsetMinutes;

        /// <summary>
        /// The local time in this zone at the given instant.
        /// </summary>
        public DateTime ConvertTime(DateTime time)
        {
            return DateTime.SpecifyKind(time.ToUniversalTime().AddMinutes(utcOffsetMinutes), DateTimeKind.Unspecified);
        }
    }
}
