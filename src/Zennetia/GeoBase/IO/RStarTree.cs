namespace Zennetia.GeoBase.IO
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The records and callbacks of the engine's disk R*-tree.
    /// </summary>
    internal static class RStarTree
    {
        /// <summary>A rectangle as an interval per dimension, in fixed-point coordinates.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct typrect
        {
            public int lowX;
            public int highX;
            public int lowY;
            public int highY;
        }

        /// <summary>The data stored with a rectangle.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct typinfo
        {
            public int tag;
        }

        /// <summary>Whether to descend into a directory rectangle; non-zero means yes.</summary>
        internal delegate int DirQueryProc(IntPtr tree, ref typrect rect, ref typrect query1, ref typrect query2);

        /// <summary>Whether a data rectangle matches; non-zero means yes.</summary>
        internal delegate int DataQueryProc(IntPtr tree, ref typrect rect, ref typrect query1, ref typrect query2);

        /// <summary>Receives a matching record; may ask to modify it or to stop the query.</summary>
        internal delegate void QueryManageProc(IntPtr tree, ref typrect rect, ref typinfo info, IntPtr buffer, ref int modify, ref int finish);

        /// <summary>Receives a matching rectangle; may ask to stop the query.</summary>
        internal delegate void RectQueryManageProc(IntPtr tree, ref typrect rect, IntPtr buffer, ref int finish);
    }
}
