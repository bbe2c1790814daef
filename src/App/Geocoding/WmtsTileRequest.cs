/*
 * Builds a WMTS tile URL by substituting zoom, column and row into the layer's URL template, then
 * appending the layer parameters.
 */
using System.Drawing;
using System.Text;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class WmtsTileRequest : TileRequest2
    {
        public WmtsTileRequest(Point tileIndex, int zoom, StitchParams stitchParams)
            : base(tileIndex, zoom, stitchParams)
        {
        }

        public override string RequestUrl
        {
            get
            {
                var builder = new StringBuilder();
                builder.Append(LayerInfo.Url.OriginalString);
                // Zoom 3 and tile (5, 2) turn {TileMatrix}, {TileCol} and {TileRow} into 3, 5 and
                // 2; OriginalString keeps the braces as written so the placeholders match.
                builder.Replace("{TileMatrix}", Zoom.ToString()).Replace("{TileCol}", TileIndex.X.ToString()).Replace("{TileRow}", TileIndex.Y.ToString());
                AppendLayerParameters(builder);
                return builder.ToString();
            }
        }
    }
}
