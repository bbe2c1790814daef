/*
 * Abstract tile request that holds the tile's column and row as a Point, its zoom level and the
 * stitch parameters passed to the base; subclasses turn these into RequestUrl.
 */
using System.Drawing;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal abstract class TileRequest2 : ImagePartRequest
    {
        private Point tileIndex;
        private int zoom;

        protected TileRequest2(Point tileIndex,
                                             int zoom,
                                             StitchParams stitchParams)
        {
            TileIndex = tileIndex;
            Zoom = zoom;
            StitcherParams = stitchParams;
        }

        public Point TileIndex
        {
            get { return tileIndex; }
            set { tileIndex = value; }
        }

        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }
    }
}
