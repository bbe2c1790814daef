using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A super tile whose tiles are those of several rendered super tiles drawn over one another,
    /// the first at the bottom. It expires with the first of them.
    /// </summary>
    public class MultiSuperTile : SuperTile
    {
        private readonly SuperTile[] layers;
        private DateTime expiry;

        public MultiSuperTile(TileCacheSettings cacheSettings, params SuperTile[] superTiles)
            : base(superTiles.Length > 0 ? superTiles[0].Params : null, cacheSettings)
        {
            layers = superTiles;
            expiry = cacheSettings.Expiry;
        }

        internal override DateTime ExpiryTime
        {
            get { return expiry; }
        }

        protected override void DoRender(MapStyle style)
        {
            foreach (var layer in layers)
            {
                if (!layer.IsRendered)
                    layer.Render(style);
                if (layer.ExpiryTime < expiry)
                    expiry = layer.ExpiryTime;
                HadFallback |= layer.HadFallback;
            }
        }

        protected override SubTile[,,] GenerateSubTiles()
        {
            var pieces = new SubTile[numSubTilesX, numSubTilesX, 1];
            for (int x = 0; x < numSubTilesX; x++)
            {
                for (int y = 0; y < numSubTilesX; y++)
                {
                    pieces[x, y, 0] = new SubTile(x, y, BasemapLayer.GetLayer(0), MergeTiles);
                }
            }
            return pieces;
        }

        private ITileImage MergeTiles(int x, int y, BasemapLayer layer)
        {
            var images = new List<RasterImage>();
            foreach (var superTile in layers)
            {
                bool generated;
                var image = superTile.GetTile(x, y, layer, out generated) as RasterImage;
                if (image != null)
                    images.Add(image);
            }
            if (images.Count == 0)
                return GetBlankTile();
            lock (images[0])
            {
                return RasterImage.MergeImages(images);
            }
        }

        protected override ITileImage GetBlankTile()
        {
            return new RasterImage(_tileSize, _tileSize);
        }

        public override int GetBasemapLayerCount()
        {
            return 1;
        }
    }
}
