using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The image underlays of the GeoStream settings file: each an image file drawn under the road
    /// map, in super tiles of a given size, except for the styles it is disabled for.
    /// </summary>
    internal static class ImageUnderlayResolver
    {
        private class Underlay
        {
            public string Path;
            public HashSet<string> DisabledStyles;
            public int SuperTileSize;
        }

        private static volatile Underlay[] underlays = new Underlay[0];
        private static volatile int[] scales = new int[0];

        /// <summary>
        /// Replaces the underlays; the three lists are parallel, one entry per underlay.
        /// </summary>
        public static void ConfigureUnderlays(List<string> paths, List<List<string>> disabledStyles, List<int> superTileSizes, int[] allowedScales)
        {
            var configured = new Underlay[paths.Count];
            for (int i = 0; i < configured.Length; i++)
            {
                configured[i] = new Underlay
                {
                    Path = paths[i],
                    DisabledStyles = new HashSet<string>(disabledStyles[i]),
                    SuperTileSize = superTileSizes[i]
                };
            }
            scales = (int[])allowedScales.Clone();
            underlays = configured;
        }

        /// <summary>
        /// Whether road tiles of this super tile size (mapScale, in pixels), display scale and style
        /// are drawn over an image underlay.
        /// </summary>
        public static bool IsImageUnderlayRoad(int mapScale, int displayScale, string styleId)
        {
            return System.Array.IndexOf(scales, displayScale) >= 0 && GetUnderlayPath(mapScale, styleId) != null;
        }

        /// <summary>
        /// The image file of the underlay for super tiles of this size and style; null for none.
        /// </summary>
        public static string GetUnderlayPath(int superTileSize, string styleId)
        {
            foreach (Underlay underlay in underlays)
            {
                if (underlay.SuperTileSize == superTileSize && (styleId == null || !underlay.DisabledStyles.Contains(styleId)))
                    return underlay.Path;
            }
            return null;
        }
    }
}
