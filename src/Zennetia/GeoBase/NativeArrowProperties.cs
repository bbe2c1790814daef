namespace Zennetia.GeoBase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// How the renderer draws the head and outline of an arrow polyline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeArrowProperties
    {
        public float headLength;
        public float headWidth;
        public int outlineArgb;
        public float outlineWidth;
    }
}
