using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A road map super tile drawn over the configured image underlay.
    /// </summary>
    public class ImageUnderlaySuperTile : RasterSuperTile
    {
        public ImageUnderlaySuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
            : base(superParams, mapType, renderer, cacheSettings)
        {
        }

        protected override void DoRender(MapStyle style)
        {
            JobScheduler.TimeIt(delegate
            {
                Map.SatelliteLayerName = ImageUnderlayResolver.GetUnderlayPath(_superTileSize, style == null ? null : style.Name);
                Map.Satellite = Map.SatelliteLayerName != null;
                PrepareForTileMapping(_renderer);
                CreateImages(style);
            }, time => StatsRecorder.SuperTileGenerationTimer(time));
        }
    }
}
