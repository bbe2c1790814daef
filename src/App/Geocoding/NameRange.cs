namespace App.Geocoding
{
    /// <summary>
    /// The entries of a run of name components and the component indexes they span.
    /// </summary>
    internal class NameRange
    {
        public SegmentEntry[] Entries;

        public ushort MinIndex;

        public ushort MaxIndex;
    }
}
