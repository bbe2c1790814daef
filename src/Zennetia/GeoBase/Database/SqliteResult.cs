namespace Zennetia.GeoBase.Database
{
    /// <summary>
    /// Result codes of the gbdb (SQLite) calls; the values are SQLite's.
    /// </summary>
    public enum SqliteResult
    {
        OK = 0,
        ERROR = 1,
        ROW = 100,
        DONE = 101
    }
}
