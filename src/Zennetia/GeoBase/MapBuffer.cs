namespace Zennetia.GeoBase
{
    /// <summary>
    /// Margins in pixels kept free around a box the map zooms to, one per side.
    /// </summary>
    public struct MapBuffer
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public MapBuffer(int all)
            : this(all, all, all, all)
        {
        }

        public MapBuffer(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
