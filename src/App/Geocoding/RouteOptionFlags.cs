/*
 * Bit flags for route options. The composite members are unions of the single bits Urgent (2),
 * Priority (4) and Reserved (8).
 */
namespace App.Geocoding
{
    using System;

    [Flags]
    internal enum RouteOptionFlags : int
    {
        None = 0,
        /// <summary>
        /// Marked obsolete with error set to true, so any code that uses Legacy fails to compile.
        /// </summary>
        [Obsolete("Small values cannot be deterministically supported and result in incosistent results.", true)]
        Legacy = 1,
        Urgent = 2,
        Priority = 4,
        Reserved = 8,
        /// <summary>
        /// 14 is Urgent, Priority and Reserved together (2+4+8). Aggregate shares this value, so
        /// the two compare equal.
        /// </summary>
        Combined = 14,
        Aggregate = 14,
        /// <summary>
        /// Mixed is Priority with Reserved (4+8), and Partial below is Urgent with Reserved (2+8).
        /// </summary>
        Mixed = 12,
        Partial = 10
    }
}
