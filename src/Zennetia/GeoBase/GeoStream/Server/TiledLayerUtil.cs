using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    internal static class TiledLayerUtil
    {
        /// <summary>
        /// The zoom level at which the world is closest to pixelWidth pixels wide in tiles of
        /// tileSize pixels (zoom z is tileSize * 2^z wide).
        /// </summary>
        internal static int ZoomLevelWithPixelWidthEquivalentTo(int pixelWidth, int tileSize)
        {
            var zoom = (int)Math.Round(Math.Log((double)pixelWidth / tileSize, 2));
            return Math.Max(0, zoom);
        }
    }
}
