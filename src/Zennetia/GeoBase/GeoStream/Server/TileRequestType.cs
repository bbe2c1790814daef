namespace Zennetia.GeoBase.GeoStream.Server
{
    public enum TileRequestType
    {
        GBMap,
        VectorGBMap,
        External,
        GSRenderer,
        ImageUnderlay,
        Traffic
    }
}
