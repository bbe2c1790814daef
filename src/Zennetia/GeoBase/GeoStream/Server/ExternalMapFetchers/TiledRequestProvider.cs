/*
 * Turns a rectangular map area at a given zoom into per-tile fetch requests for a tiled layer and
 * places each tile inside a padded output image. The constructor builds a TileGrid from the
 * corners, tile size and zoom, then derives scale ratios from the output size minus padding to the
 * grid's pixel size. GetImagePartRequests walks the grid column by column, row by row, scaling
 * each tile's bounds by those ratios into a destination rectangle.
 */
using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;

namespace Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers
{
    using System.Drawing;

    using Zennetia.GeoBase.Internal;

    [Unobfuscated]
    class TiledRequestProvider : IImagePartRequestSource
    {
        private readonly int _padding;
        private readonly TiledLayer _layerConfig;
        private readonly TileGrid _segment;
        private readonly double _baseToTileLayerHeightRatio;
        private readonly double _baseToTileLayerWidthRatio;
        private readonly Size _outputSize;

        public TiledRequestProvider(TiledLayer layerConfig, LatLon topLeft, LatLon bottomRight, int zoom, Size outputSize, int padding)
        {
            _padding = padding;
            _layerConfig = layerConfig;

            this._segment = new TileGrid(topLeft, bottomRight, _layerConfig.TileSize, zoom);
            // Scale from grid pixels to usable output pixels, with padding removed from both
            // sides; e.g. output width 540, padding 20, grid width 1000 gives 0.5.
            this._baseToTileLayerWidthRatio = ((outputSize.Width - 2d * padding) / this._segment.Size.Width);
            this._baseToTileLayerHeightRatio = ((outputSize.Height - 2d * padding) / _segment.Size.Height);

            _outputSize = outputSize;
        }

        public List<ImagePartRequest> GetImagePartRequests()
        {
            // The first row starts lower by the grid's vertical out-of-bounds distance, converted
            // to output pixels.
            var topOverhangHeight = BaseMapHeightForTiledLayerHeight(_segment.VerticalOutOfBoundsDistanceInPixels);
            var destX = _padding;

            var requests = new List<ImagePartRequest>();
            for(var col = 0; col < _segment.ColumnCount; col ++)
            {
                var destWidth = 0;
                var destY = _padding;
                for(var row = 0; row < _segment.RowCount; row ++)
                {
                    if(row == 0)
                        destY += topOverhangHeight;
                    var tile = _segment[row, col];

                    // The last row takes whatever height is left before the bottom padding instead
                    // of a scaled height, absorbing earlier rounding so tiles end exactly at the
                    // padding edge.
                    var destHeight = row == (_segment.RowCount - 1)
                                         ? _outputSize.Height - _padding - destY
                                         : BaseMapHeightForTiledLayerHeight(tile.Bounds.Height);

                    // The last column likewise fills to the right padding; the width from the
                    // column's final row is what advances destX.
                    destWidth = col == _segment.ColumnCount - 1
                                    ? this._outputSize.Width - _padding - destX
                                    : BaseMapWidthForTiledLayerWidth(tile.Bounds.Width);

                    var fetcherArgs = new StitchParams
                    {
                        DestinationRect = new Rectangle(destX, destY, destWidth, destHeight),
                        SourceRect = new Rectangle(tile.Bounds.X, tile.Bounds.Y, tile.Bounds.Width, tile.Bounds.Height),
                    };

                    // The tile position is passed with the column as X and the row as Y.
                    requests.Add(_layerConfig.GetLayerRequest(new Point(tile.Column, tile.Row), _segment.Zoom, fetcherArgs));
                    destY += destHeight;
                }

                destX += destWidth;
            }

            return requests;
        }

        public bool ShouldForceBlankResponse
        {
            get
            {
                // This source never asks for a blank response.
                return false;
            }
        }

        private int BaseMapWidthForTiledLayerWidth(int tiledLayerWidth)
        {
            // Math.Round defaults to rounding halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return (int) Math.Round(tiledLayerWidth * _baseToTileLayerWidthRatio);
        }

        private int BaseMapHeightForTiledLayerHeight(int tiledLayerHeight)
        {
            return (int) Math.Round(tiledLayerHeight * _baseToTileLayerHeightRatio);
        }
    }
}
