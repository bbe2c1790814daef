namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Spatial reference system of a WMS layer, named by its EPSG code.
    /// </summary>
    public enum SRS
    {
        Unknown,
        EPSG4326,
        EPSG3857,
        EPSG3395
    }
}
