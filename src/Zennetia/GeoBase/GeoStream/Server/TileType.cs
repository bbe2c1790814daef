namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The kind of image a tile request asks for.
    /// </summary>
    public enum TileType
    {
        Raster,
        Vector
    }
}
