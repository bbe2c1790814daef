namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A map object that renders one image per basemap layer.
    /// </summary>
    public interface ImageProvider
    {
        ImageTile[] GetTiles();
    }
}
