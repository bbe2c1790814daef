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
    }
}
