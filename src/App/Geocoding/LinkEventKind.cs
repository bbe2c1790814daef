/*
 * Link lifecycle events numbered 0 to 6, with Unknown as the default.
 */
namespace App.Geocoding
{
    internal enum LinkEventKind : int
    {
        Unknown = 0,
        Started = 1,
        Paused = 2,
        Resumed = 3,
        Finished = 4,
        Cancelled = 5,
        Failed = 6
    }
}
