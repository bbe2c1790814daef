namespace Zennetia.GeoBase.Indexes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The state of a string B-tree search, kept by the engine between reads of its rows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct StringBTreeSearchMeta
    {
        public uint nodeOffset;
        public int entryIndex;
        public int rowCount;
        public int finished;
    }
}
