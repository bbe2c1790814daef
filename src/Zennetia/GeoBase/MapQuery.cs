namespace Zennetia.GeoBase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The view a mapper renders: the area covered and the image size in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MapQuery
    {
        public Rectangle bounds;
        public int width;
        public int height;
    }
}
