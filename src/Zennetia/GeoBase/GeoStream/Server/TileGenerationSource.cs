namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Why a cached tile was generated; stored as the tile's "GenerationSource" tag.
    /// </summary>
    public enum TileGenerationSource
    {
        ClientRequest,
        InitialSeeding,
        OngoingSeeding
    }
}
