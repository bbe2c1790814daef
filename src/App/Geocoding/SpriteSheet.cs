using System.Collections.Generic;
using System.Drawing;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    class SpriteSheet
    {
        /// <summary>
        /// Creates a texture packed sprite sheet from several different bitmaps given the filenames, and the sizes of the bitmaps
        /// </summary>
        public SpriteSheet(List<KeyValuePair<string, Size>> bitmapsToBePacked)
        {
            resourcePaths = bitmapsToBePacked.ConvertAll(entry => entry.Key);
            Offsets = new List<SpriteOffset>();
            Json = new JSONObject();

            var width = MathUtil.Max(bitmapsToBePacked.ConvertAll(entry => entry.Value.Width).ToArray());
            var x = 0;
            var y = 0;
            var rowHeight = 0;

            foreach (var pair in bitmapsToBePacked)
            {
                // For each texture calculate the location within the new image and the JSON offsets
                var bitmap = pair.Key;
                var size = pair.Value;
                var bitmapWidth = size.Width;
                var bitmapHeight = size.Height;

                if (x + bitmapWidth > width)
                {
                    // Go to a new row
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }

                Offsets.Add(new SpriteOffset(bitmap, x, y));

                var bitmapJson = new JSONObject(System.IO.File.ReadAllText(bitmap + ".json"));

                foreach (var sprite in bitmapJson.Keys)
                {
                    var package = bitmapJson.get<JSONObject>(sprite);
                    package.put("x", package.get<int>("x") + x);
                    package.put("y", package.get<int>("y") + y);
                    Json.put(sprite, package);
                }

                rowHeight = MathUtil.Max(new[] { rowHeight, bitmapHeight });
                x += bitmapWidth;
            }

            // Store the calculated width and height from calling this method
            Dimensions = new Size(width, y + rowHeight);
        }


        public Size Dimensions { get; private set; }
        public List<SpriteOffset> Offsets { get; private set; }
        public JSONObject Json { get; private set; }
        private readonly List<string> resourcePaths;

        /// <summary>
        /// Creates a texture atlas bitmap from this object so the JSON can sit atop of it
        /// </summary>
        public Bitmap Image
        {
            get
            {
                var bitmap = new Bitmap(Dimensions.Width, Dimensions.Height);

                using (var graphics = Graphics.FromImage(bitmap))
                {
                    for (var i = 0; i < Offsets.Count; i++)
                    {
                        using (var bitmapToPaint = new Bitmap(resourcePaths[i] + ".png"))
                        {
                            graphics.DrawImage(bitmapToPaint, Offsets[i].X, Offsets[i].Y, bitmapToPaint.Width, bitmapToPaint.Height);
                        }
                    }
                }

                return bitmap;
            }
        }
    }
}
