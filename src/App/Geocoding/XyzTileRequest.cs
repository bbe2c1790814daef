/*
 * Builds a tile URL from the layer's {z}, {x} and {y} template, counting the row from the opposite
 * edge of the grid before appending the layer parameters.
 */
using System;
using System.Drawing;
using System.Text;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class XyzTileRequest : TileRequest2
    {
        public XyzTileRequest(Point tileIndex, int zoom, StitchParams stitchParams)
            : base(tileIndex, zoom, stitchParams)
        {
        }

        public override string RequestUrl
        {
            get
            {
                var builder = new StringBuilder();
                // A zoom level has 2^zoom rows, so row Y maps to 2^zoom - 1 - Y: at zoom 3, row 2
                // becomes 5 and row 0 becomes 7.
                var flippedY = (int) Math.Pow(2, Zoom) - 1 - TileIndex.Y;
                builder.Append(LayerInfo.Url.OriginalString);
                builder = builder.Replace("{z}", Zoom.ToString()).Replace("{x}", TileIndex.X.ToString()).Replace(
                    "{y}",
                    flippedY.ToString());
                AppendLayerParameters(builder);
                return builder.ToString();
            }
        }
    }
}
