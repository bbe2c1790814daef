namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The type of the values of a custom data column, as its table stores them.
    /// </summary>
    public enum ColumnType
    {
        Integer,
        Float,
        Text,
        Blob
    }
}
