namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The map styles tiles may be rendered with, by style id; the default style is "tileserve".
    /// </summary>
    internal static class MapStyleResolver
    {
        /// <summary>
        /// The server's styles: the default style and the style vector tiles ask for.
        /// </summary>
        static MapStyleResolver()
        {
            foreach (string styleId in new[] { TileBase.DEFAULT_STYLE_FILENAME, "vector" })
                TileBase.StyleCache[styleId] = new MapStyle(styleId, styleId, null);
        }

        public static MapStyle GetDefaultStyle()
        {
            return GetStyle(TileBase.DEFAULT_STYLE_FILENAME);
        }

        /// <summary>
        /// The style registered under the id; null when there is none.
        /// </summary>
        public static MapStyle GetStyle(string styleId)
        {
            MapStyle style;
            lock (TileBase.StyleCache)
            {
                return TileBase.StyleCache.TryGetValue(styleId, out style) ? style : null;
            }
        }
    }
}
