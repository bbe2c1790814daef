namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The recorder of tile work that has no client request (seeding).
    /// </summary>
    internal static class TileStatisticsProvider
    {
        public static readonly StatsRecorder2 Default = new StatsRecorder2(TileType.Raster);
    }
}
