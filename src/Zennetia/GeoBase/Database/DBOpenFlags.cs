namespace Zennetia.GeoBase.Database
{
    using System;

    /// <summary>
    /// Flags for opening a gbdb database; the values are SQLite's open flags.
    /// </summary>
    [Flags]
    public enum DBOpenFlags
    {
        OPEN_READONLY = 0x1,
        OPEN_READWRITE = 0x2,
        OPEN_CREATE = 0x4
    }
}
