namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Source of tile seeding requests (the TileRequestProviderPlugin); each is a tile query string.
    /// </summary>
    public interface ISeedingRequestProvider
    {
        string GetNextRequest();
    }
}
