namespace Zennetia.GeoBase.Database
{
    /// <summary>
    /// Storage class of a result column; the values are SQLite's.
    /// </summary>
    public enum SL_DataType
    {
        INTEGER = 1,
        FLOAT = 2,
        TEXT = 3,
        BLOB = 4,
        NULL = 5
    }
}
