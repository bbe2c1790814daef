using System.Drawing;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// The view settings a map renderer or tile view works from. Zooms holds, per zoom level,
    /// the number of super tiles across the world.
    /// </summary>
    internal class MapOptions
    {
        internal MapOptions()
        {
            Size = new Size(256, 256);
            TileSize = 256;
            TilesPerSuperTile = 1;
            Zooms = new int[19];
            for (int i = 0; i < Zooms.Length; i++)
                Zooms[i] = 1 << i;
            MapQuality = MapQuality.Good;
            DisplayScale = 1;
        }

        internal MapOptions(MapOptions other)
        {
            Center = other.Center;
            Heading = other.Heading;
            Size = other.Size;
            TileSize = other.TileSize;
            TilesPerSuperTile = other.TilesPerSuperTile;
            ZoomLevel = other.ZoomLevel;
            Zooms = (int[])other.Zooms.Clone();
            MapQuality = other.MapQuality;
            DisplayScale = other.DisplayScale;
        }

        public LatLon Center { get; set; }

        public double Heading { get; set; }

        public Size Size { get; set; }

        public int TileSize { get; set; }

        public int TilesPerSuperTile { get; set; }

        public int ZoomLevel { get; set; }

        public int[] Zooms { get; set; }

        public MapQuality MapQuality { get; set; }

        public int DisplayScale { get; set; }
    }
}
