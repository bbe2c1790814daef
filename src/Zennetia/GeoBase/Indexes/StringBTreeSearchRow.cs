namespace Zennetia.GeoBase.Indexes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One row the engine reads out of a string B-tree: the offset of the feature it names.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct StringBTreeSearchRow
    {
        public uint Offset;
    }
}
