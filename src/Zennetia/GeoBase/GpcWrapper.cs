namespace Zennetia.GeoBase
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The records of the General Polygon Clipper that the engine clips polygons with.
    /// </summary>
    internal static class GpcWrapper
    {
        /// <summary>The set operation a polygon clip performs.</summary>
        internal enum GpcOperation
        {
            Difference,
            Intersection,
            Xor,
            Union
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gpc_vertex
        {
            public double x;
            public double y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct gpc_vertex_list
        {
            public int num_vertices;
            public gpc_vertex* vertex;
        }

        /// <summary>A polygon: contours, each flagged as hole or not.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct gpc_polygon
        {
            public int num_contours;
            public int* hole;
            public gpc_vertex_list* contour;
        }
    }
}
